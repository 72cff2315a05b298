/*
 * Keeps an undo/redo history of edited versions of one image. Each rotation or red-eye correction
 * writes a new temporary image file and pushes an ImageStateEntity onto the inherited stack.
 * RotateByAngle and RemoveRedEye start from the selected state, or from the original state when
 * nothing is selected, and push their result so it becomes the new selection. RemoveRedEye hands
 * the correction itself to one of two private helpers and picks which one from the steps already
 * applied. SaveImageInFolder copies the selected state's file either into another folder or over
 * the original file, then empties the stack.
 */
using ZALRIVIO.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using ZALRIVIORsdkTools;

namespace ZALRIVIO.CustomEntities
{
    public class ImageStackManagerEntity : StackManagerEntity<ImageStateEntity>, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only by SaveImageInFolder, with null event arguments, after the selected image
        /// has been copied over the original file.
        /// </summary>
        public event EventHandler OriginalImageOverrided;
        public bool IsFlashUsed { get; private set; }
        public int CompressionLevel { get; private set; }
        /// <summary>
        /// Set by the constructor. Its ImageFilePath is the base for every temporary file name and
        /// the target when the original is overridden. It is also the image used when no stack
        /// entry is selected.
        /// </summary>
        public ImageStateEntity OriginalImageStateEntity { get; protected set; }
        /// <summary>
        /// True when an eZALRIVIO step sits at or below the selected index, so an undone step no
        /// longer counts. With nothing selected (index -1) the result is false. The two properties
        /// below use the same test for their own modes.
        /// </summary>
        public bool IseZALRIVIOCorrected
        {
            get
            {
                if (_stack.Any(d => d.CorrectedMode == ImageCorrectedMode.eZALRIVIO && _stack.IndexOf(d) <= SelectedEntityIndex))
                {
                    return true;
                }
                return false;
            }
        }
        public bool IsBuild77Corrected
        {
            get
            {
                if (_stack.Any(d => d.CorrectedMode == ImageCorrectedMode.Build77 && _stack.IndexOf(d) <= SelectedEntityIndex))
                {
                    return true;
                }
                return false;
            }
        }
        public bool IsManualCorrected
        {
            get
            {
                if (_stack.Any(d => d.CorrectedMode == ImageCorrectedMode.Manual && _stack.IndexOf(d) <= SelectedEntityIndex))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The stack starts empty with no selection, so until the first push every operation reads
        /// OriginalImageStateEntity.
        /// </summary>
        public ImageStackManagerEntity(ImageStateEntity oriImageStateEntity, bool isFlashUsed, int compressionLevel)
            :base()
        {
            OriginalImageStateEntity = oriImageStateEntity;
            IsFlashUsed = isFlashUsed;
            CompressionLevel = compressionLevel;
        }

        /// <summary>
        /// Rotates both the changed and the original photo of imageViewEntity by the same angle and
        /// saves each to its own new temporary file. It then pushes one Rotated state that pairs
        /// the two paths. A null photo is skipped, and its path stays empty in the pushed state. If
        /// either save fails, nothing is pushed, errMsg holds the first error and false is
        /// returned. False is also returned when Push rejects the state.
        /// </summary>
        public bool RotateByAngle(ImageViewEntity imageViewEntity, double angle, out string errMsg)
        {
            bool retVal = true;
            bool isChangedImageRotated = true;
            bool isOriImageRotated = true;
            errMsg = string.Empty;
            string rotatedChImage = string.Empty;
            ActualPhoto tmpChActualPhoto = imageViewEntity.ChangedPhoto;
            if (tmpChActualPhoto != null)
            {
                var changedImage = ImageUtility.RotateImage(tmpChActualPhoto, angle);

                //Get unique file name 
                rotatedChImage = FileUtility.GetNewTempDirPathToSaveImage(OriginalImageStateEntity.ImageFilePath, "_Rotated_");

                if (!ImageUtility.SaveChangedImage(rotatedChImage, changedImage))
                {
                    isChangedImageRotated = false;
                    errMsg = ZALRIVIO.Properties.Resources.Error_Rotate_Image;
                }
            }
            string rotatedOriImage = string.Empty;
            ActualPhoto tmpOriActualPhoto = imageViewEntity.OriginalPhoto;
            if (tmpOriActualPhoto != null)
            {
                var changedOriImage = ImageUtility.RotateImage(tmpOriActualPhoto, angle);

                //Get unique file name 
                rotatedOriImage = FileUtility.GetNewTempDirPathToSaveImage(OriginalImageStateEntity.ImageFilePath, "_Rotated_");

                if (!ImageUtility.SaveChangedImage(rotatedOriImage, changedOriImage))
                {
                    isOriImageRotated = false;
                    if (string.IsNullOrEmpty(errMsg))
                        errMsg = ZALRIVIO.Properties.Resources.Error_Rotate_Image;
                }
            }

            if (isOriImageRotated && isChangedImageRotated)
            {
                var newRotatedImage = new ImageStateEntity(rotatedOriImage, rotatedChImage, ImageCorrectedMode.Rotated, isCorrected: true);
                List<string> pushErr = null;
                if (!Push(newRotatedImage, out pushErr))
                {
                    retVal = false;
                }
            }
            else
            {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Runs only for photos taken with flash; otherwise it returns false with an empty error
        /// message. It picks an engine, runs it on the selected image or the original, and pushes a
        /// state pairing the selected original path with the engine's output. noOfRedEyeCorrected
        /// is set only on the eZALRIVIO path; the Build77 path leaves it 0.
        /// </summary>
        public bool RemoveRedEye(out string errorMessage, out int noOfRedEyeCorrected, int batchImagesSelected)
        {
            errorMessage = string.Empty;
            noOfRedEyeCorrected = 0;
            if (this.IsFlashUsed)
            {
                bool isCorrected = false;
                string newPathToSave = string.Empty,
                       contextString = IsBuild77Corrected || IseZALRIVIOCorrected ? "_I" : "_C";
                var noOfConcurrentBatchImagesToCorrect = Properties.Settings.Default.ImagesBatchMaxSize;
                // A setting of 0 falls back to 10. With that limit, 12 selected images pick
                // eZALRIVIO and 10 pick Build77.
                noOfConcurrentBatchImagesToCorrect = noOfConcurrentBatchImagesToCorrect == 0 ? 10 : noOfConcurrentBatchImagesToCorrect;
                ImageCorrectedMode imgCorrMode = ImageCorrectedMode.None;
                // With neither engine applied, the batch size decides. With exactly one applied,
                // the other is chosen, so eZALRIVIO follows Build77 and the reverse. With both
                // applied the mode stays None, the default case runs, and false is returned with
                // an empty message.
                if (!IsBuild77Corrected && !IseZALRIVIOCorrected)
                    imgCorrMode = batchImagesSelected > noOfConcurrentBatchImagesToCorrect ? ImageCorrectedMode.eZALRIVIO : ImageCorrectedMode.Build77;
                else if (!IsBuild77Corrected || !IseZALRIVIOCorrected)
                    imgCorrMode = IseZALRIVIOCorrected ? ImageCorrectedMode.Build77 : ImageCorrectedMode.eZALRIVIO;
                // Both paths fall back to the original file when nothing is selected, so the first
                // correction starts from the original image.
                var originalImageFilePath = SelectedEntity != null ? SelectedEntity.OriginalImageFilePath : OriginalImageStateEntity.ImageFilePath;
                var changedImageFilePath = SelectedEntity != null ? SelectedEntity.ImageFilePath : OriginalImageStateEntity.ImageFilePath;

                // When the App refuses, no engine runs and the TrialUsageExceeded message is
                // returned with false.
                if (((App)(Application.Current)).CanRedEyeBeCorrected())
                {
                    switch (imgCorrMode)
                    {
                        case ImageCorrectedMode.eZALRIVIO:
                            if (this.RemoveRedEyeUsingZALRIVIO(contextString + "_e", out newPathToSave, out errorMessage, out noOfRedEyeCorrected))
                            {
                                // When no red eye was found, the engine's output is replaced by a
                                // copy of the current changed image. A step is still pushed, so
                                // eZALRIVIO counts as applied for the next call; a failed copy
                                // pushes nothing and gives its error.
                                if (noOfRedEyeCorrected < 1)
                                {

                                    var delErr = string.Empty;
                                    var isOutputDeleted = FileUtility.DeleteFile(newPathToSave, out delErr);
                                    if (!isOutputDeleted)
                                    {
                                        // If the engine's output file could not be deleted, the
                                        // copy goes to a fresh temporary path instead.
                                        newPathToSave = FileUtility.GetNewTempDirPathToSaveImage(OriginalImageStateEntity.ImageFilePath, contextString);
                                    }
                                    if (!FileUtility.CopyFile(changedImageFilePath, newPathToSave, true, out errorMessage))
                                    {
                                        break;
                                    }
                                }
                                // Push drops any redo entries above the selection before adding
                                // this state.
                                var correctedImageState = new ImageStateEntity(originalImageFilePath, newPathToSave, imgCorrMode, true);
                                List<string> pushErr = null;
                                if (Push(correctedImageState, out pushErr))
                                {
                                    isCorrected = true;
                                }
                            }
                            System.Threading.Thread.Sleep(5);
                            break;
                        case ImageCorrectedMode.Build77:
                            // The Build77 engine reports no count, so this branch pushes its
                            // output whenever the engine succeeds.
                            if (this.RemoveRedEyeUsingBuild77(contextString + "_b", out newPathToSave, out errorMessage))
                            {
                                var correctedImageState = new ImageStateEntity(originalImageFilePath, newPathToSave, imgCorrMode, true);
                                List<string> pushErr = null;
                                if (Push(correctedImageState, out pushErr))
                                {
                                    isCorrected = true;
                                }
                            }
                            System.Threading.Thread.Sleep(5);
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    errorMessage = Properties.Resources.TrialUsageExceeded;
                    return false;
                }
                return isCorrected;
            }
            return false;
        }

        /// <summary>
        /// Writes the corrected image to a new temporary file named from contextString and reports
        /// how many red eyes the engine fixed. Returns false with the RedEyeCorrectionFailed
        /// message when the engine reports failure, or with the exception text when anything
        /// throws. In either case newImagePathToSave may already hold the generated path.
        /// </summary>
        private bool RemoveRedEyeUsingZALRIVIO(string contextString, out string newImagePathToSave, out string errorMessage, out int noOfRedEyeCorrected)
        {
            bool isZALRIVIOCorrected = false;
            noOfRedEyeCorrected = 0;
            newImagePathToSave = errorMessage = string.Empty;
            try
            {
                newImagePathToSave = FileUtility.GetNewTempDirPathToSaveImage(OriginalImageStateEntity.ImageFilePath, contextString);
                var imagePathToCorrect = SelectedEntity != null ? SelectedEntity.ImageFilePath : OriginalImageStateEntity.ImageFilePath;
                if (CorrecteZALRIVIORedEye.processRedEyeCorrection(imagePathToCorrect, newImagePathToSave, out noOfRedEyeCorrected, this.CompressionLevel))
                {
                    isZALRIVIOCorrected = true;
                }
                else
                {
                    errorMessage = ZALRIVIO.Properties.Resources.RedEyeCorrectionFailed;
                }

            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }

            return isZALRIVIOCorrected;
        }

        /// <summary>
        /// Same contract as the eZALRIVIO helper but gives no count. It uses a Build77Correction
        /// built with the App's window handle, which the using block disposes after the single
        /// call.
        /// </summary>
        private bool RemoveRedEyeUsingBuild77(string contextString, out string newImagePathToSave, out string errorMessage)
        {
            bool isBuild77Corrected = false;
            newImagePathToSave = errorMessage = string.Empty;
            try
            {
                newImagePathToSave = FileUtility.GetNewTempDirPathToSaveImage(OriginalImageStateEntity.ImageFilePath, contextString);
                var imagePathToCorrect = SelectedEntity != null ? SelectedEntity.ImageFilePath : OriginalImageStateEntity.ImageFilePath;
                using (var build77CorrectionService = new Build77Correction(((App)Application.Current).WindHandleForZALRIVIO))
                {
                    if (build77CorrectionService.AutoCorrectBitmap(imagePathToCorrect, newImagePathToSave, CompressionLevel))
                    {
                        isBuild77Corrected = true;
                    }
                    else
                    {
                        isBuild77Corrected = false;
                        errorMessage = ZALRIVIO.Properties.Resources.RedEyeCorrectionFailed;
                    }
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }

            return isBuild77Corrected;
        }

        /// <summary>
        /// Keeps the original file name inside dirFullPath. The wrapper below writes over the
        /// original file itself.
        /// </summary>
        public bool SaveImageInDiffFolder(string dirFullPath, ImageSaveOptions saveOption, out List<string> errMsgs)
        {
            errMsgs = new List<string>();
            return SaveImageInFolder(false, dirFullPath, out errMsgs);
        }
        public bool OverrideOriginalImageWithCurrentChangedImage(ImageSaveOptions saveOption, out List<string> errMsgs)
        {
            errMsgs = new List<string>();
            return SaveImageInFolder(true, string.Empty, out errMsgs);
        }
        /// <summary>
        /// Save image in folder and Override it or save in new file name...
        /// delete stack after saving
        /// </summary>
        public bool SaveImageInFolder(bool IsOverride, string dirFullPath, out List<string> errMsgs)
        {
            bool retVal = true;

            errMsgs = new List<string>();

            // The directory check is skipped when dirFullPath is empty. A missing directory
            // returns false before any copy and leaves the stack untouched.
            var newFilePath = IsOverride ? OriginalImageStateEntity.ImageFilePath : System.IO.Path.Combine(dirFullPath, System.IO.Path.GetFileName(OriginalImageStateEntity.ImageFilePath));
            if (!IsOverride && !string.IsNullOrEmpty(dirFullPath) && !System.IO.Directory.Exists(dirFullPath))
            {
                errMsgs.Add(ZALRIVIO.Properties.Resources.Error_Directory_NoExists + OriginalImageStateEntity.ImageFilePath);
                return false;
            }

            string modFilePath = string.Empty;
            if (SelectedEntity != null)
            {
                modFilePath = SelectedEntity.ImageFilePath;
            }
            else
            {
                modFilePath = OriginalImageStateEntity.ImageFilePath;
            }

            if (!string.IsNullOrEmpty(modFilePath))
            {
                bool isValueSaved = false;
                // Overriding needs no copy when nothing is selected or when the selected file is
                // the original itself, compared ignoring case. This still counts as saved, so the
                // stack is cleared.
                if (IsOverride &&
                    (SelectedEntity == null || (
                    string.Compare(OriginalImageStateEntity.ImageFilePath, modFilePath, true) == 0))
                    )
                {
                    isValueSaved = true;
                }
                else
                {
                    // An existing file of the same name in the target folder is not overwritten,
                    // because FileUtility picks another name there. Copying over the original, by
                    // contrast, overwrites it.
                    if (!IsOverride && System.IO.File.Exists(newFilePath))
                    {
                        newFilePath = FileUtility.GetNewPathToSaveImage(dirFullPath, newFilePath, string.Empty);
                    }

                    var copyErr = string.Empty;

                    if (ZALRIVIO.Utilities.FileUtility.CopyFile(modFilePath, newFilePath, true, out copyErr))
                    {
                        isValueSaved = true;
                        if (IsOverride && OriginalImageOverrided != null)
                        {
                            OriginalImageOverrided(this, null);
                        }
                    }
                    else
                    {
                        retVal = false;
                        errMsgs.Add(copyErr + " : " + OriginalImageStateEntity.OriginalImageFilePath);
                    }
                }

                // The stack is cleared only after a successful save. Dispose failures are ignored,
                // so every entry is removed. Their messages go into errMsgs but do not change the
                // return value, which is false only for a missing directory or a failed copy.
                if (isValueSaved)
                {
                    List<string> errorMsgs = null;
                    //Remove all elements.
                    if (!this.DisposeStack(out errorMsgs, true))
                    {
                        errMsgs.AddRange(errorMsgs);
                    }
                }
            }
            // Raised on every path past the directory check, even when the copy failed and the
            // stack was kept.
            RaiseStackContentChanged();

            return retVal;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string info)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
