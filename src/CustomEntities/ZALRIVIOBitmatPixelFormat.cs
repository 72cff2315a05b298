/*
 * Two pixel layouts. BGR8 is 0 and therefore the default value.
 */
namespace ZALRIVIO.CustomEntities
{
    public enum ZALRIVIOBitmatPixelFormat
    {
        ZALRIVIO_BGR8,
        ZALRIVIO_XBGR8
    }
}
