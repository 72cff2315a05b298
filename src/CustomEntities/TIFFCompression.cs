/*
 * Values follow the TIFF Compression tag codes, so 0 matches no member.
 */
namespace ZALRIVIO.CustomEntities
{
    public enum TIFFCompression
    {
        CompressionCCITT3 = 3,
        CompressionCCITT4 = 4,
        CompressionLZW = 5,
        CompressionNone = 1
    }
}
