/*
 * A StackEntity that records one image state: the original and current file paths, a correction
 * mode and a corrected flag. The flag can only be set from this class or a subclass. Disposing the
 * entity removes the current file from disk.
 */
using ZALRIVIO.CustomEntities;
using ZALRIVIO.Utilities;
using System;
using System.ComponentModel;
using System.IO;

namespace ZALRIVIO.CustomEntities
{
    public class ImageStateEntity : StackEntity
    {
        public string OriginalImageFilePath { get; set; }

        public string ImageFilePath { get; set; }

        /// <summary>
        /// DefaultValue only informs designers and serializers; it does not set the property, so
        /// the constructor assigns it.
        /// </summary>
        [DefaultValue(ImageCorrectedMode.None)]
        public ImageCorrectedMode CorrectedMode { get; set; }

        public bool IsCorrected { get; protected set; }

        public ImageStateEntity(string originalImageFilePath, string imageFilePath,
            ImageCorrectedMode correctedMode, bool isCorrected)
        {
            OriginalImageFilePath = originalImageFilePath;
            ImageFilePath = imageFilePath;
            CorrectedMode = correctedMode;
            IsCorrected = isCorrected;
        }

        /// <summary>
        /// Deletes ImageFilePath only if the file exists, and returns true even when the delete
        /// fails; any failure text is left in errMsg.
        /// </summary>
        public override bool EntityDispose(out string errMsg)
        {
            errMsg = String.Empty;

            //Delete the image file.
            if (File.Exists(ImageFilePath))
            {
                FileUtility.DeleteFile(ImageFilePath, out errMsg);
            }

            return true;
        }
    }
}
