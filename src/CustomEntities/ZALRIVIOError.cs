namespace ZALRIVIO.CustomEntities
{
    /// <summary>
    /// ZALRIVIO_OK is 0, so an unset value reads as success. Inserting a member shifts all later
    /// codes.
    /// </summary>
    public enum ZALRIVIOError
    {
        ZALRIVIO_OK,
        ZALRIVIO_UNEXPECTED_ERROR,
        ZALRIVIO_NO_REDEYE_FOUND,
        ZALRIVIO_UNSUPPORTED_BITMAP_FORMAT,
        ZALRIVIO_NO_BITMAP,
        ZALRIVIO_NULL_POINTER,
        ZALRIVIO_INVALID_ALIGNMENT,
        ZALRIVIO_NOT_SUPPORTED,
        ZALRIVIO_INVALID_SESSION
    }
}
