/*
 * Two colour representations, numbered from 0: sRGB is 0 and Uncalibrated is 1.
 */
namespace ZALRIVIO.CustomEntities
{
    public enum ColorRepresentation
    {
        sRGB,
        Uncalibrated
    }
}
