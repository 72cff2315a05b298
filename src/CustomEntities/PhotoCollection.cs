/*
 * Holds the loaded photo snapshots as an observable list, filled from one folder by a background
 * scan and from single files passed in command-line jobs. The scan runs in DoWork off the UI
 * thread, checks and adds items through the application dispatcher, and reports counts through
 * PhotoListUpdated, which also gets a final message when the worker completes. IsLoaded is shared
 * by the scan and the command-line path. Each added snapshot's ImageStackModified is forwarded as
 * the collection's own event, and the handler is detached before a snapshot is disposed and
 * removed. Dirtiness and saving are delegated to each snapshot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using ZALRIVIO.Properties;
using ZALRIVIO.SingleInstanceCommandArgs;
using ZALRIVIO.Utilities;
using RalnoNia;


namespace ZALRIVIO.CustomEntities
{
    public class PhotoCollection : ObservableCollection<PhotoSnapShot>
    {
        #region Private Members

        /// <summary>
        /// Stays null when the path did not exist at construction, so every later scan loads
        /// nothing.
        /// </summary>
        private DirectoryInfo _imgDirInfo;
        /// <summary>
        /// InProgress is true for per-image counts and false for the single completion or error
        /// message.
        /// </summary>
        public event EventHandler<ThreadProgressEventArgs> PhotoListUpdated;
        private bool IsLoaded;
        #endregion

        #region Events

        /// <summary>
        /// Raised with this collection as sender and null args whenever any contained snapshot
        /// raises its own event.
        /// </summary>
        public event EventHandler ImageStackModified;

        #endregion

        #region Public Methods

        /// <summary>
        /// The job's file is added at once on the calling thread; no scan starts here, so
        /// ScanDirectoryForImagesAsyn must be called separately.
        /// </summary>
        public PhotoCollection(string directoryPath, CommandLineArgJob job)
        {
            if (Directory.Exists(directoryPath))
            {
                _imgDirInfo = new DirectoryInfo(directoryPath);
            }

            if (job != null)
                AddCommandLineJobImages(job);
        }

        /// <summary>
        /// Returns false only for a null job; it returns true even when the file was already
        /// present or was skipped.
        /// </summary>
        public bool LoadSelectedImage(CommandLineArgJob job)
        {
            if (job != null)
            {
                AddCommandLineJobImages(job);
                return true;
            }

            return false;
        }

        /// <summary>
        /// A new worker is made on each call, and the call returns immediately; results arrive
        /// through PhotoListUpdated and the dispatcher-queued Adds.
        /// </summary>
        public void ScanDirectoryForImagesAsyn()
        {
            BackgroundWorker backgroundWorker = new BackgroundWorker();

            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.WorkerSupportsCancellation = true;

            backgroundWorker.DoWork += new DoWorkEventHandler(workerProcess_DoWork);
            backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(workerProcess_ProgressChanged);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerProcess_RunWorkerCompleted);

            backgroundWorker.RunWorkerAsync();
        }

        private void workerProcess_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A scan that failed did not reach its own hiding of the dialog, and reports its error.
            if (e.Error != null)
                ((App)Application.Current).GlobalZalrivioProgressDialog.HideProgressDialogCrossThread();
            // Message is "Image Loading Completed." on success, or the exception's message when
            // DoWork threw.
            if (PhotoListUpdated != null)
                PhotoListUpdated(this, new ThreadProgressEventArgs(false, e.Error == null ? "Image Loading Completed." : e.Error.Message));
        }

        private void workerProcess_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressPercentage carries the running file count, not a percentage: the third file
            // in sorted order gives "Loading Image Count : 3".
            if (PhotoListUpdated != null)
                PhotoListUpdated(this, new ThreadProgressEventArgs(true, "Loading Image Count : " + e.ProgressPercentage.ToString()));
        }

        private void workerProcess_DoWork(object sender, DoWorkEventArgs e)
        {
            // The folder is scanned only while IsLoaded is false and the folder existed when the
            // collection was made. Adding a command-line image also sets IsLoaded, so a later scan
            // loads nothing and just hides the progress dialog.
            if (!IsLoaded && _imgDirInfo != null)
            {
                ((App)Application.Current).GlobalZalrivioProgressDialog.ShowProgressDialogCrossThread("Loading...");
                ((App)Application.Current).GlobalZalrivioProgressDialog.UpdateStatusCrossThread(Resources.Progressbar_LoadImagesStart);

                BackgroundWorker worker = sender as BackgroundWorker;

                string supportedFileTypes = "*.jpg,*.jpeg,*.tif,*.tiff,*.png,*.bmp";

                string[] fileTypes = supportedFileTypes.Split(',');

                // Snapshots whose files have vanished are disposed and removed before the new
                // listing, so they are not kept beside it.
                DisposeDeletedImages();

                int totalFilesCnt = 0;
                int loadedImagesCnt = 0;

                // This total is only the denominator for the "n of total" status text; the files
                // are listed again below. A three-letter pattern such as *.tif also matches .tiff
                // files on Windows, so each pattern keeps only the files of its own extension.
                foreach (string fileType in fileTypes)
                {
                    // Example: for photo.TIFF, pattern *.tif lists it but "*.TIFF" differs from
                    // "*.tif" and it is dropped; pattern *.tiff lists it and it is counted once.
                    totalFilesCnt += _imgDirInfo.GetFiles(fileType).Count(f => string.Compare("*" + f.Extension, fileType, true) == 0);
                }

                List<FileInfo> allFileinfoList = new List<FileInfo>();

                foreach (string fileType in fileTypes)
                {
                    allFileinfoList.AddRange(_imgDirInfo.GetFiles(fileType).Where(f => string.Compare("*" + f.Extension, fileType, true) == 0).ToList());
                }

                List<FileInfo> sortOrderedImages = new List<FileInfo>();
                // All extensions are sorted together by name with NaturalSortComparer, so items
                // are not grouped by file type.
                sortOrderedImages.AddRange(allFileinfoList.AsEnumerable().OrderBy(item => item.Name, new NaturalSortComparer<string>()).ToList());

                foreach (FileInfo image in sortOrderedImages)
                {
                    // Counts every file in sorted order, including ones later skipped, so the
                    // status shows the position "n of total".
                    ++loadedImagesCnt;
                    ((App)Application.Current).GlobalZalrivioProgressDialog.UpdateStatusCrossThread(string.Format(Resources.Progressbar_LoadingImages, loadedImagesCnt.ToString(), totalFilesCnt.ToString()));
                    // Paths already in the collection are skipped, and progress is reported only
                    // for newly considered files. The collection is read on the UI thread, after
                    // the Adds queued before it.
                    if (!((App)Application.Current).Dispatcher.Invoke(new Func<bool>(() => this.Any(d => d.OriginalImagePath == image.FullName))))
                    {
                        int compressionLevel = 1;

                        // IsIgnoreTiff also supplies, through its out parameter, the TIFF
                        // compression, replacing the default of 1.
                        if (!ImageUtility.IsIgnoreTiff(image.FullName, out compressionLevel))
                        {
                            // A null result leaves the file out but still reports progress for it
                            // below.
                            PhotoSnapShot selPic = PhotoSnapShotGenerator.GeneratePhotoSnapShot(image.FullName, compressionLevel);

                            if (selPic != null)
                            {
                                // The handler is attached before the Add is queued, so no stack
                                // change after adding is missed.
                                selPic.ImageStackModified += selPic_ImageStackModified;
                                // add in UI thread with send priority
                                ((App)Application.Current).Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    Add(selPic);
                                }), System.Windows.Threading.DispatcherPriority.Send);

                            }
                        }
                        worker.ReportProgress(loadedImagesCnt);
                    }
                }
            }
            ((App)Application.Current).GlobalZalrivioProgressDialog.HideProgressDialogCrossThread();
            // Set even when nothing was scanned, so only the first call can load the folder.
            IsLoaded = true;
        }

        /// <summary>
        /// Runs on the caller's thread and adds directly; a path already present is not added
        /// twice.
        /// </summary>
        private void AddCommandLineJobImages(CommandLineArgJob job)
        {
            if (!this.Any(d => d.OriginalImagePath == job.Filepath))
            {
                int compressionLevel = 1;
                if (!ImageUtility.IsIgnoreTiff(job.Filepath, out compressionLevel))
                {
                    PhotoSnapShot imgObj = PhotoSnapShotGenerator.GeneratePhotoSnapShot(job.Filepath, compressionLevel);

                    if (imgObj != null)
                    {
                        imgObj.ImageStackModified += selPic_ImageStackModified;
                        this.Add(imgObj);
                    }
                }
            }

            IsLoaded = true;
        }

        /// <summary>
        /// The snapshot sender is replaced by the collection, so subscribers cannot tell which
        /// image changed.
        /// </summary>
        void selPic_ImageStackModified(object sender, EventArgs e)
        {
            if (ImageStackModified != null)
                ImageStackModified(this, null);
        }

        /// <summary>
        /// Walks backwards so RemoveAt never shifts an index that is still to be visited.
        /// </summary>
        private void DisposeDeletedImages()
        {
            if (this.Count > 0)
            {
                for (int i = this.Count - 1; i >= 0; i--)
                {
                    if (!File.Exists(this[i].OriginalImagePath))
                    {
                        DisposeSingleImageThumbNail(i);
                    }
                }
            }
        }

        /// <summary>
        /// Disposes and removes every snapshot; IsLoaded stays true, so a later scan does not
        /// reload the folder.
        /// </summary>
        public void DisposeAllImagesModifications()
        {
            if (this.Count > 0)
            {
                for (int i = this.Count - 1; i >= 0; i--)
                {
                    DisposeSingleImageThumbNail(i);
                }
            }
        }

        /// <summary>
        /// Detaching first keeps the collection from forwarding events from a disposed snapshot.
        /// </summary>
        private void DisposeSingleImageThumbNail(int index)
        {
            this[index].ImageStackModified -= selPic_ImageStackModified;
            this[index].Dispose();
            this.RemoveAt(index);
        }

        /// <summary>
        /// True if any snapshot reports changes; false for an empty collection.
        /// </summary>
        public bool IsDirty()
        {
            if (this.Any(d => d.IsDirty()))
                return true;

            return false;
        }

        /// <summary>
        /// Iterates a copied list so the loop is not disturbed if the collection changes meanwhile;
        /// a failure does not stop later saves, all error messages are gathered, and an empty
        /// collection returns true.
        /// </summary>
        public bool SaveAllImages(out List<string> errMsgsToSend)
        {
            bool allImagesSavedSuccessfully = true;
            errMsgsToSend = new List<string>();
            int count = 0;
            foreach (PhotoSnapShot image in this.ToList())
            {
                ++count;
                List<string> errMsgs = null;
                ((App)Application.Current).GlobalZalrivioProgressDialog.UpdateStatusCrossThread(string.Format(Resources.Progressbar_SavingImages, count.ToString(), this.Count().ToString()));
                if (!image.StackManagerImageStateEntity.OverrideOriginalImageWithCurrentChangedImage(ImageSaveOptions.AllModifiedPictures, out errMsgs))
                {
                    allImagesSavedSuccessfully = false;
                    errMsgsToSend.AddRange(errMsgs);
                }
            }
            return allImagesSavedSuccessfully;
        }

        #endregion

    }
}
