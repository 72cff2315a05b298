namespace ZALRIVIO.CustomEntities
{
    /// <summary>
    /// ZALRIVIO_BOTTOM_Row_First is 0 and is the default.
    /// </summary>
    public enum ZALRIVIOBitmapRowOrder
    {
        ZALRIVIO_BOTTOM_Row_First,
        ZALRIVIO_TOP_Row_First
    }
}
