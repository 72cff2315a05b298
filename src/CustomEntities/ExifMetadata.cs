using System;
using System.Windows.Media.Imaging;

namespace ZALRIVIO.CustomEntities
{
    /// <summary>
    /// The EXIF details of a photo that the program works with.
    /// </summary>
    public class ExifMetadata
    {
        /// <summary>
        /// "yes" when the EXIF Flash tag says the flash fired, "no" when it did not, empty when
        /// the photo has no such tag.
        /// </summary>
        public string FlashUsed { get; protected set; }

        public ExifMetadata(BitmapMetadata metadata, string fileSize)
        {
            FlashUsed = string.Empty;
            object flash = null;
            try
            {
                flash = metadata != null ? metadata.GetQuery("System.Photo.Flash") : null;
            }
            catch (NotSupportedException)
            {
                // The format keeps no EXIF data.
            }
            if (flash != null)
            {
                // Bit 0 of the Flash tag tells whether the flash fired.
                FlashUsed = (Convert.ToInt32(flash) & 1) == 1 ? "yes" : "no";
            }
        }
    }
}
