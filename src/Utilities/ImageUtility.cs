/*
 * Rotates photos and saves the edited copies, and inspects TIFF files. RotateByAngle ties the
 * pieces together. RotateImage turns the changed photo into a rotated frame,
 * GetNewImagePathForCorrection picks the output path, and SaveChangedImage writes the frame as
 * JPEG. On success, the entity's ChangedPhoto is replaced by the saved file. IsIgnoreTiff reports
 * a TIFF's page count outcome and its compression tag, and Build77Correction uses
 * GetImageCodecInfo to find the TIFF encoder.
 */
using System;
using System.IO;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Media.Imaging;
using ZALRIVIO.CustomEntities;
using System.Windows.Media;
using System.Windows;

namespace ZALRIVIO.Utilities
{
    public class ImageUtility
    {
        // Utility Method
        public static BitmapFrame RotateImage(ActualPhoto photoToRotate, double angle)
        {
            if (File.Exists(photoToRotate.Path))
            {
                // The whole file is read into a byte array and decoded from memory. The source
                // file is therefore not kept open, and the rotated image can later be saved over
                // the same path.
                var fileStream = new MemoryStream(FileUtility.LoadImageData(photoToRotate.Path));


                var decoder = BitmapFrame.Create(fileStream);

                decoder.Freeze();
                var bitMapSource = new CachedBitmap(decoder, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                return BitmapFrame.Create(new TransformedBitmap(bitMapSource, new RotateTransform(angle)));

            }
            return null;
        }

        public static bool SaveChangedImage(string newImagePathToSave, BitmapFrame src)
        {
            // A photo whose file is missing gives no frame, and nothing is written.
            if (src == null)
            {
                return false;
            }
            // The encoder is always JPEG, so a rotated TIFF or PNG is written as JPEG data under
            // whatever name the path has.
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(src));

            // 260 and 248 are the .NET Framework limits for a full file path and a directory path.
            // An empty or longer path, or one with no directory, returns false without writing
            // anything.
            if (!string.IsNullOrEmpty(newImagePathToSave) && newImagePathToSave.Length < 260)
            {
                var dir = Path.GetDirectoryName(newImagePathToSave);
                if (!string.IsNullOrEmpty(dir) && dir.Length < 248)
                {
                    var directoryInfo = new DirectoryInfo(dir);

                    if (!directoryInfo.Exists)
                        directoryInfo.Create();

                    using (FileStream fs = File.Create(newImagePathToSave))
                    {
                        encoder.Save(fs);
                    }
                    return true;
                }
                return false;
            }
            return false;
        }

        public static string GetNewImagePathForCorrection(ImageViewEntity imageViewEntity)
        {
            if (imageViewEntity != null && imageViewEntity.OriginalPhoto != null && imageViewEntity.ChangedPhoto != null)
            {
                // A changed photo that still points at the original file is redirected to a file
                // of the same name in the corrected-image folder, so the original is not
                // overwritten. For example, C:\Photos\a.jpg gives that folder plus a.jpg.
                if (string.Compare(imageViewEntity.OriginalPhoto.Path, imageViewEntity.ChangedPhoto.Path, true) == 0)
                {
                    var dirPath = FileUtility.BuildCorrectedImageDirPath(imageViewEntity.OriginalPhoto.Path);
                    return Path.Combine(dirPath, Path.GetFileName(imageViewEntity.OriginalPhoto.Path));
                }
                else if (string.IsNullOrEmpty(imageViewEntity.ChangedPhoto.Path))
                {
                    var dirPath = FileUtility.BuildCorrectedImageDirPath(imageViewEntity.OriginalPhoto.Path);
                    imageViewEntity.ChangedPhoto.Path = Path.Combine(dirPath, Path.GetFileName(imageViewEntity.OriginalPhoto.Path));
                    return imageViewEntity.ChangedPhoto.Path;
                }
                // A changed path that already differs from the original is reused, so each further
                // edit overwrites the previous corrected file.
                return imageViewEntity.ChangedPhoto.Path;
            }
            return string.Empty;

        }

        public static bool IsIgnoreTiff(string imagePath, out int  compressionValueId)
        {
            compressionValueId = 0;
            if (string.Compare(System.IO.Path.GetExtension(imagePath), ".tif", true) == 0 || string.Compare(System.IO.Path.GetExtension(imagePath), ".tiff", true) == 0)
            {
                try
                {
                    // Disposing the bitmap closes the file, so it can be saved over or deleted.
                    using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(imagePath))
                    {
                        // True is returned for a TIFF with more than one page, and for any read
                        // failure. That includes a missing or repeated compression tag 259, which
                        // makes Single throw. False is returned for a single-page TIFF and for any
                        // other extension.
                        int count = bitmap.GetFrameCount(System.Drawing.Imaging.FrameDimension.Page);

                        if (count > 1)
                        {
                            return true;
                        }
                        else
                        {
                            PropertyItem[] pi = bitmap.PropertyItems;

                            byte[] compressionArray = pi.Single(i => i.Id == 259).Value;

                            // The tag is a little-endian SHORT. For example, PackBits is stored as
                            // {5, 128}, which is 32773.
                            compressionValueId = BitConverter.ToUInt16(compressionArray, 0);

                            // A tag value of 0 is replaced by CompressionNone; any non-zero value
                            // passes through unchanged.
                            if (compressionValueId == 0)
                            {
                                compressionValueId = (int)TIFFCompression.CompressionNone;
                            }
                            return false;
                        }
                    }
                }
                catch
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        public static ImageCodecInfo GetImageCodecInfo(string mimeType)
        {
            ImageCodecInfo imageCodecInfoToReturn = null;

            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();

            foreach (ImageCodecInfo encoder in encoders)
            {
                // The MIME match ignores case and the first matching encoder wins. Null means no
                // installed GDI+ encoder matches.
                if (string.Compare(encoder.MimeType, mimeType, true) == 0)
                {
                    imageCodecInfoToReturn = encoder;
                    break;
                }
            }
            return imageCodecInfoToReturn;
        }

        public static void RotateByAngle(ImageViewEntity imageViewEntity, double angle)
        {
            var changedPhoto = imageViewEntity.ChangedPhoto;
            if (changedPhoto != null)
            {
                // The changed photo is rotated, not the original, so calls add up: two calls with
                // 90 leave the image at 180 degrees from the original.
                var bitMapFrame = ImageUtility.RotateImage(changedPhoto, angle);
                var filePath = GetNewImagePathForCorrection(imageViewEntity);
                if (ImageUtility.SaveChangedImage(filePath, bitMapFrame))
                {
                    // ChangedPhoto points at the new file only after a successful save, and it
                    // keeps its caption. Otherwise it is left as it was.
                    imageViewEntity.ChangedPhoto = new ActualPhoto(filePath, changedPhoto.Caption);
                }
            }

        }
    }
}
