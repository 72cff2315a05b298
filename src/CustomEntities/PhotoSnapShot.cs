using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.IO;
using System.Windows;

namespace ZALRIVIO.CustomEntities
{
    /// <summary>
    /// Represents an image to be read from image file
    /// </summary>
    public class PhotoSnapShot : INotifyPropertyChanged
    {
        public event EventHandler ImageStackModified;
        public event EventHandler OriginalImageOverrided;
        
        /// <summary>
        /// Indicates if an image received red eye related changes
        /// Needed when collecting dirty images for SaveAll and SaveAllAndQuit
        /// </summary>
        public bool IsChanged { 
            get
            { 
                return _isChanged; 
            } 
            set 
            { 
                _isChanged = value;
                OnPropertyChanged("IsChanged");
            }
        }
        bool _isChanged;

        /// <summary>
        /// Processed image that corresponds to ImageDetails.
        /// This is a thumbnail view for this object
        /// </summary>
        public ImageSource ImageThumbNail { 
            get
            { 
                return _image; 
            }
            set
            {
                _image = value;
                OnPropertyChanged("ImageThumbNail");
            }
        }
        ImageSource _image;

        public string ImageFullPath
        {
            get;
            protected set;
        }
        public string FileName
        {
            get;
            protected set;
        }

        /// <summary>
        /// Needed for TempImageManager
        /// </summary>
        public int CompressionLevel { get; set; }

        public ImageStackManagerEntity StackManagerImageStateEntity
        {
            get
            {
                return _stackManagerImageStateEntity;
            }
        }
        ImageStackManagerEntity _stackManagerImageStateEntity;
         
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="imageFilePath"></param>
        /// <param name="bitmapImage"></param>
        /// <param name="exifMetadata">If no metadata exists, then pass a new instance of ExifMetadata to this property</param>
        /// <param name="compressionLevel">low, medium, high - used to calculate temp file paths from their counterpart - needed by TempImageManager</param>
        public PhotoSnapShot(string imageFilePath, BitmapImage bitmapImage, ExifMetadata exifMetadata, int compressionLevel)
        {
            ImageFullPath = imageFilePath;
            FileName = Path.GetFileName(imageFilePath);
            _image = bitmapImage;
            _exifMetadata = exifMetadata;

            CompressionLevel = compressionLevel;
            // FlashUsed is compared to "no" ignoring case, so any other value, including empty or
            // null, counts as flashed. _exifMetadata must not be null here, or this line throws.
            bool originalImageIsFlashed = string.Compare(_exifMetadata.FlashUsed, "no", true) != 0;

            // The stack starts with the original file as its first entry, which is what
            // OriginalImagePath reads back.
            _stackManagerImageStateEntity = new ImageStackManagerEntity(new ImageStateEntity(imageFilePath, imageFilePath, ImageCorrectedMode.None, true), originalImageIsFlashed, compressionLevel);
            _stackManagerImageStateEntity.StackContentChanged += new EventHandler(_stackManagerImageStateEntity_StackContentChanged);
            _stackManagerImageStateEntity.OriginalImageOverrided += new EventHandler(_stackManagerImageStateEntity_OriginalImageOverrided);
        }

        /// <summary>
        /// The original file on disk was rewritten, so the thumbnail is rebuilt from ImageFullPath
        /// rather than kept.
        /// </summary>
        private void _stackManagerImageStateEntity_OriginalImageOverrided(object sender, EventArgs e)
        {
            // The original image has changed, so we need to take a new snapshot
            PhotoSnapShot psnap = Utilities.PhotoSnapShotGenerator.GeneratePhotoSnapShot(ImageFullPath, CompressionLevel);
            // The thumbnail is replaced before OriginalImageOverrided is raised, so listeners
            // already see the new image.
            ImageThumbNail = psnap.ImageThumbNail;

            if (OriginalImageOverrided != null)
                OriginalImageOverrided(this, null);
        }

        private void _stackManagerImageStateEntity_StackContentChanged(object sender, EventArgs e)
        {
            // Any entry on the stack marks the photo changed, and an empty stack clears the flag.
            // IsChanged is set before ImageStackModified fires, so listeners read the updated
            // value.
            IsChanged = _stackManagerImageStateEntity.StackCount > 0;
            if (ImageStackModified != null)
                ImageStackModified(this, null);
        }

        /// <summary>
        /// Whether or not the photo is changed and can be saved
        /// </summary>
        /// <returns></returns>
        public bool IsDirty()
        {
            // This reads the stack directly, so it can differ from IsChanged, which LookForChange
            // may also set.
            if (_stackManagerImageStateEntity.StackCount > 0)
                return true;
            return false;
        }

        /// <summary>
        /// The handlers are removed before the stack is disposed, so any event the stack raises
        /// while being disposed no longer reaches this object. A new delegate to the same method
        /// removes the earlier subscription.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribe from events that cause memory leak
            _stackManagerImageStateEntity.OriginalImageOverrided -= new EventHandler(_stackManagerImageStateEntity_OriginalImageOverrided);
            _stackManagerImageStateEntity.StackContentChanged -= new EventHandler(_stackManagerImageStateEntity_StackContentChanged);
            _image = null;
            _exifMetadata = null;
            List<string> errorMsgs = null;
            // Error messages from disposing the stack are discarded.
            _stackManagerImageStateEntity.DisposeStack(out errorMsgs, true);
            // Clearing both events releases every subscriber held by this photo.
            ImageStackModified = null;
            OriginalImageOverrided = null;
        }

        /// <summary>
        /// Overriding the default ToString
        /// </summary>
        /// <returns>Returns current Original Image File Path</returns>
        public override string ToString()
        {
            // This returns an empty string when the stack has no original entry.
            return OriginalImagePath;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string info)
        {
            // The handler is copied first, so an unsubscribe between the null check and the call
            // cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Original Image Path, the first file which is added to the ImageStackManagerEntity on the creation of the PhotoSnapShot object.
        /// </summary>
        public string OriginalImagePath
        {
            get
            {
                if (_stackManagerImageStateEntity.OriginalImageStateEntity != null)
                    return _stackManagerImageStateEntity.OriginalImageStateEntity.ImageFilePath;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Latest Image Path, the last file which is added to the ImageStackManagerEntity
        /// </summary>
        public string NewImagePath
        {
            get
            {
                // This returns an empty string when no stack entry is selected.
                if (_stackManagerImageStateEntity.SelectedEntity != null)
                    return _stackManagerImageStateEntity.SelectedEntity.ImageFilePath;
                else
                    return string.Empty;
            }
        }

        public ExifMetadata Metadata
        {
            get { return _exifMetadata; }
            set
            {
                _exifMetadata = value;
                OnPropertyChanged("Metadata");
            }
        }
        ExifMetadata _exifMetadata;

        /// <summary>
        /// This is needed to specify whether correction sets IsChanged to true for dirty checking later on or not
        /// </summary>
        public void LookForChange()
        {
            // The sole reason that the stack has 2 items in it is because of auto version is added AFTER this newly 
            // created ISE is added to the stack. the below rule does not need to be changed to ">= 1" because
            // original image is added first, auto image gets added later on in the last case. 
            // This scenario, changes the IsNotchanged to false, simply because StackCount is incremented to 2;
            if (_stackManagerImageStateEntity.StackCount > 1)
            {
                IsChanged = true;
            }
        }
    }
}
