/*
 * Builds a PhotoSnapShot for one image file. It reads the whole file into memory and decodes a
 * frozen thumbnail 150 pixels wide from it. It then decodes the same bytes again as a frame to
 * read the metadata. Finally it wraps the thumbnail and metadata with the file size and the
 * caller's compression level. It returns null when the file is missing or any step throws.
 */
using System;

using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using System.Windows;

using ZALRIVIO.CustomEntities;

namespace ZALRIVIO.Utilities
{
    public class PhotoSnapShotGenerator
    {
        /// <summary>
        /// These static fields are shared by every call, and each call empties them again in its
        /// `finally` block.
        /// </summary>
        private static MemoryStream _memStream;
        private static BitmapImage _bitmapImage;
        private static BitmapFrame _bitmapFrame;
        private static BitmapMetadata _metadata;
        
        /// <summary>
        /// Method used to create photo snapshot
        /// </summary>
        /// <param name="imageFullPath">
        /// Image full path
        /// </param>
        /// <param name="compressionLevel">
        /// Integer to define photot compressionLevel
        /// </param>
        /// <returns>
        /// Returns Photo SnapShot object containing the image and the relavant metadata
        /// </returns>
        public static PhotoSnapShot GeneratePhotoSnapShot(string imageFullPath, int compressionLevel)
        {
            PhotoSnapShot photoSnapShot = null;

              if (File.Exists(imageFullPath))
              {
                
                  byte[] fileBytes;
                  if (_memStream != null)
                  {
                      _memStream.Dispose();
                      _memStream = null;
                  }

                  try
                  {

                    // Reading all bytes first means the decoders work on a memory copy and never
                    // hold the file open.
                    fileBytes = File.ReadAllBytes(imageFullPath);

                    _memStream = new MemoryStream(fileBytes);
                                     
                    _memStream.Seek(0, System.IO.SeekOrigin.Begin);

                    _bitmapImage = new BitmapImage();

                    _bitmapImage.BeginInit();
                    // Only the width is set, so the decode scales the height to keep the aspect
                    // ratio.
                    _bitmapImage.DecodePixelWidth = 150;
                    // OnLoad decodes fully during `EndInit`, so the stream can be rewound and
                    // later closed without losing the thumbnail.
                    _bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    _bitmapImage.StreamSource = _memStream;
                    _bitmapImage.EndInit();
                    _bitmapImage.Freeze();

                    // The thumbnail decode moved the stream position, so it must return to 0
                    // before the second decode.
                    _memStream.Seek(0, System.IO.SeekOrigin.Begin);
                    _bitmapFrame = BitmapFrame.Create(_memStream);
                    // The explicit cast throws if the metadata is not BitmapMetadata; the catch
                    // then leaves the result null.
                    _metadata = (BitmapMetadata)_bitmapFrame.Metadata;
                    
                    ExifMetadata metadataObj = new ExifMetadata(_metadata, FileUtility.GetFileSizeInMB(imageFullPath));

                    // Assigned only after every step succeeded, so a partial failure never yields
                    // a half-built snapshot.
                    photoSnapShot = new PhotoSnapShot(imageFullPath, _bitmapImage, metadataObj, compressionLevel);
                  }
                  catch (Exception) { }
                  finally
                  {
                      // Clearing the fields leaves the frozen thumbnail reachable only through the
                      // returned snapshot.
                      if (_memStream != null)
                      {
                          _memStream.Close();
                          _memStream.Dispose();
                          _bitmapImage = null;
                          _bitmapFrame = null;
                          _metadata = null;
                      }
                  }
            }
            else
            {
                          return photoSnapShot;
            }
            return photoSnapShot;
        }
    }
}
