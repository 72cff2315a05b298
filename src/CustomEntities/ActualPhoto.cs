using System.Windows.Media.Imaging;
using System.ComponentModel;
using System;
using System.IO;
using ZALRIVIO.Utilities;
namespace ZALRIVIO.CustomEntities
{
    /// <summary>
    /// Holds the Actual Photo's info and loads up the data as and when required.
    /// It is not responsible for saving it. Responsible for refreshing the screen so the corrections made
    /// can be seen on the screen
    /// The Code is written to be independent of all names of controls on the screen
    /// so as to make the code severable at a later date and be reused to make a new screen or window
    /// </summary>
    public class ActualPhoto : INotifyPropertyChanged
    {
        private string _caption = string.Empty;
        private string _imageFilePath = string.Empty;

        bool isInitialise;

        public event EventHandler IsMadeDirty;
        public bool HasImage
        {
            get
            {
                return (_image != null);
            }
        }

        public bool IsDirty { get; set; }
        public bool IsSideBySideMode
        {
            get
            {
                return _isSideBySideMode;
            }
            set
            {
                _isSideBySideMode = value;
                // Caption depends on this mode, so bindings must be told to re-read it.
                OnPropertyChanged("Caption");
                OnPropertyChanged("IsSideBySideMode");
            }
        }
        private bool _isSideBySideMode;
        public string Caption
        {
            get
            {
                // Empty unless a picture is loaded and side-by-side mode is on.
                if (_image != null && IsSideBySideMode)
                {
                    return _caption;
                }
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets or sets the path of the image file
        /// </summary>
        public string Path
        {
            get
            {
                return _imageFilePath;
            }
            set
            {
                _imageFilePath = value;
                OnPropertyChanged("Path");
            }
        }


        private BitmapSource _image;

        public BitmapSource Image
        {
            get
            {
                return _image;
            }
            set
            {
                _image = value;
                OnPropertyChanged("Image");
                // Caption and HasImage depend on the image, so bindings must re-read them.
                OnPropertyChanged("Caption");
                OnPropertyChanged("HasImage");
            }
        }


 


        /// <summary>
        /// Constructor that loads the image from the given file path
        /// </summary>
        public ActualPhoto(string imageFilePath,string caption)
        {
            _caption = caption;
            // While this flag is true, OnPropertyChanged does not raise IsMadeDirty, so loading
            // never counts as an edit.
            isInitialise = true;


            _imageFilePath = imageFilePath;
            // A missing file leaves the image null, so HasImage is false and no exception is
            // thrown.
            if (File.Exists(imageFilePath))
            {
                // The stream stays open because BitmapCacheOption.None makes the frame read from
                // it on demand.
                MemoryStream memStream = new MemoryStream(FileUtility.LoadImageData(imageFilePath));
                _image = BitmapFrame.Create(memStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                // Freezing makes the bitmap read-only and usable from other threads.
                _image.Freeze();
            }
          
            isInitialise = false;

        }

        /// <summary>
        /// Releases the image and the dirty handlers
        /// </summary>
        public void Dispose()
        {
            _imageFilePath = string.Empty;
            // Fields are cleared directly so no change notice or dirty flag is raised.
            _image = null;
           
            if (IsMadeDirty != null)
            {
                IsMadeDirty = null;
            }
        }



        public override string ToString()
        {
            return _imageFilePath;
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// On each change of the property, raise Propertychanged to reflect the change to the view.
        /// </summary>
        /// <param name="info"></param>
        protected void OnPropertyChanged(string info)
        {
            // The local copy keeps an unsubscribe between the check and the call from causing a
            // null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
            // Every property change after construction raises IsMadeDirty, including Path and the
            // side-by-side toggle, which raises it twice.
            if (IsMadeDirty != null && !isInitialise)
            {
                IsMadeDirty(this, null);
            }

        }
       

        #endregion

     
    }

}
