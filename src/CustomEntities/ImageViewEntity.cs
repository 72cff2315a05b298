/*
 * Pairs an original photo with its changed version for display and notifies bindings when either
 * photo reference is replaced. The constructor records the original's path once and applies
 * side-by-side mode to both photos together.
 */
using ZALRIVIO;

namespace ZALRIVIO.CustomEntities {
    using System.ComponentModel;

    public class ImageViewEntity : INotifyPropertyChanged {
        private ActualPhoto _actualPhoto;
        private ActualPhoto _changedPhoto;

        public ActualPhoto OriginalPhoto {
            get {
                return _actualPhoto;
            }
            set {
                _actualPhoto = value;
                OnPropertyChanged("OriginalPhoto");
            }
        }

        public ActualPhoto ChangedPhoto {
            get {
                return _changedPhoto;
            }
            set {
                _changedPhoto = value;
                OnPropertyChanged("ChangedPhoto");
            }
        }

        public string OriginalImagePath { get; protected set; }

        public ExifMetadata ExifData { get; protected set; }

        /// <summary>
        /// Fields are assigned directly, so construction raises no PropertyChanged.
        /// OriginalImagePath is taken only here, so setting OriginalPhoto later does not change it.
        /// A null original gives an empty path.
        /// </summary>
        public ImageViewEntity(ActualPhoto actualPhoto, ActualPhoto changedPhoto) {
            _actualPhoto = actualPhoto;
            _changedPhoto = changedPhoto;
            OriginalImagePath = actualPhoto != null ? actualPhoto.Path : string.Empty;
        }

        /// <summary>
        /// Either photo may be null; only the non-null ones receive the flag.
        /// </summary>
        public void SetIsSideBySideMode(bool isSideBySideMode) {
            if (_changedPhoto != null) {
                _changedPhoto.IsSideBySideMode = isSideBySideMode;
            }
            if (_actualPhoto != null) {
                _actualPhoto.IsSideBySideMode = isSideBySideMode;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string info) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
