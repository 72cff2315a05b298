using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.ComponentModel;

namespace ZALRIVIO.CustomEntities
{
    public class ImageDirectory : INotifyPropertyChanged
    {
        public DirectoryInfo DirInfo { get; protected set; }
        /// <summary>
        /// Last part of the Directory Path
        /// </summary>
        public string DirectoryName { get; protected set; }
        /// <summary>
        /// Absolute Directory Path
        /// </summary>
        public string DirectoryFullPath { get; protected set; }
        /// <summary>
        /// Subdirectories of this directory
        /// </summary>
        public List<ImageDirectory> SubDirectories { get; set; }

        /// <summary>
        /// Thumbnails of all photos of this folder 
        /// </summary>
        public PhotoCollection ThumbNailImages { get; set; }
       
        /// <summary>
        /// When image colelction is reloaded this property controls whether to fix red eye for all images or not
        /// </summary>
        public bool CorrectAllImagesWhenLoaded
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor for this class
        /// </summary>
        /// <param name="directoryFullPath">Directory path</param>
        /// <param name="correctAllImagesWhenLoaded">Boolean property to control running RemoveRedEye library when directory is loaded</param>
        /// <param name="job"></param>
        public ImageDirectory(string directoryFullPath, bool correctAllImagesWhenLoaded, SingleInstanceCommandArgs.CommandLineArgJob job)
        {
            // A missing directory throws a plain Exception, so callers must catch it.
            if (Directory.Exists(directoryFullPath))
            {
                DirInfo = new DirectoryInfo(directoryFullPath);
                DirectoryFullPath = directoryFullPath;
                DirectoryName = DirInfo.Name;
                SubDirectories = new List<ImageDirectory>();
                CorrectAllImagesWhenLoaded = correctAllImagesWhenLoaded;
                // The handlers are attached after the collection is built, so anything it raises
                // inside its own constructor is not seen here.
                ThumbNailImages = new PhotoCollection(directoryFullPath, job);
                ThumbNailImages.ImageStackModified += new EventHandler(ThumbNailImages_ImageStackModified);
                ThumbNailImages.PhotoListUpdated += new EventHandler<ThreadProgressEventArgs>(ThumbNailImages_PhotoListUpdated);
            }
            else
            {
                throw new Exception("No directory exists.");
            }
        }

        /// <summary>
        /// The image we are opening in this directory didn't exist previously, which means the directory needs to be reloaded.
        /// </summary>
        /// <param name="job">The job which contains the new image we are trying to open.</param>
        /// <returns>
        /// Returns true if thumbnail photo collection did not exist previously and was added during this call.
        /// Returns false if the thumbnail photo collection already existed.
        /// </returns>
        public bool LoadSelectedImage(SingleInstanceCommandArgs.CommandLineArgJob job)
        {
            // A null job returns false without touching the collection.
            if(job!=null)
                return ThumbNailImages.LoadSelectedImage(job);
            return false;
        }

        /// <summary>
        /// This event fires when a thumbnail of a photo is processed. If the progress tells us that all the photos have been processed it 
        /// will trigger the run of a correction on all pictures.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ThumbNailImages_PhotoListUpdated(object sender, ThreadProgressEventArgs e)
        {
            // Progress is forwarded before any correction starts, so listeners get the final
            // update first.
            if (PhotoListUpdated != null)
                PhotoListUpdated(this, e);
            // Correction runs synchronously on whichever thread raised this event, which is why
            // the dialog is driven through its CrossThread methods.
            if (!e.InProgress)
            {
                // Fix red eye for all images
                CorrectAllImages();
            }
        }

        /// <summary>
        /// This will trigger the run of remove red eye on all photos inside this directory
        /// </summary>
        public void CorrectAllImages()
        {
            // After the first full pass this flag is false, so repeated calls do nothing.
            if (CorrectAllImagesWhenLoaded)
            {
                // Show progress window
                // From now on undo/redo action should be disabled to prevent confilicting in reading the same file
                ((App)Application.Current).GlobalZalrivioProgressDialog.ShowProgressDialogCrossThread("Processing...");
                // These receive each image's out values, and every iteration overwrites the
                // previous ones.
                int noOfRedEyeRegionsFixed = 0;
                string correctionErrMsg = string.Empty;
                int noOfImageWentThrough = 0; 
                foreach (PhotoSnapShot eachPhotoSnapShot in ThumbNailImages)
                {
                    noOfImageWentThrough++;
                    ((App)Application.Current).GlobalZalrivioProgressDialog.UpdateStatusCrossThread(string.Format(Properties.Resources.Progressbar_ProcessingImages, noOfImageWentThrough.ToString(), ThumbNailImages.Count().ToString()));
                    eachPhotoSnapShot.StackManagerImageStateEntity.RemoveRedEye(out correctionErrMsg, out noOfRedEyeRegionsFixed, ThumbNailImages.Count);
                }

                // If RemoveRedEye throws, neither this reset nor hiding the dialog happens.
                CorrectAllImagesWhenLoaded = false;//This ensures, if images are already corrected they will not try to be corrected again.
                ((App)Application.Current).GlobalZalrivioProgressDialog.HideProgressDialogCrossThread();
            }
        }

        public bool IsDirty()
        {
            return ThumbNailImages.IsDirty();
        }

        /// <summary>
        /// Save images changes of this directory
        /// </summary>
        /// <param name="errMsgsToSend">Error messages</param>
        /// <returns>Returns true if all files were saved to disk on time.</returns>
        public bool SaveDirectoryImageChanges(out List<string> errMsgsToSend)
        {
            // SaveAllImages assigns errMsgsToSend itself, so this list is replaced.
            errMsgsToSend = new List<string>();
            return ThumbNailImages.SaveAllImages(out errMsgsToSend);
        }
        /// <summary>
        /// This re-raises the event with the directory as sender, so listeners see the directory
        /// rather than the collection.
        /// </summary>
        void ThumbNailImages_ImageStackModified(object sender, EventArgs e)
        {
            if (ImageStackModified != null)
                ImageStackModified(this, null);
        }
        public event EventHandler ImageStackModified;
        public event EventHandler<ThreadProgressEventArgs> PhotoListUpdated;

        /// <summary>
        /// Overriding the default ToString
        /// </summary>
        /// <returns>Returns DirectoryName</returns>
        public override string ToString()
        {
            // DirectoryName is DirInfo.Name, so "C:\Pics\Trip" shows as "Trip".
            return DirectoryName;
        }

        /// <summary>
        /// The handlers are removed before the modifications are discarded, so any event raised
        /// during that cleanup does not reach this directory. Clearing both events then releases
        /// its subscribers.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribe from events that cause memory leak
            ThumbNailImages.PhotoListUpdated -= new EventHandler<ThreadProgressEventArgs>(ThumbNailImages_PhotoListUpdated);
            ThumbNailImages.ImageStackModified -= new EventHandler(ThumbNailImages_ImageStackModified);
            ThumbNailImages.DisposeAllImagesModifications();
            ImageStackModified = null;
            PhotoListUpdated = null;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string info)
        {
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
