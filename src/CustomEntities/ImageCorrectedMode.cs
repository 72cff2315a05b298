/*
 * Numbering starts at 1, so a default value of 0 matches no member.
 */
namespace ZALRIVIO.CustomEntities
{
    public enum ImageCorrectedMode
    {
        None = 1,
        eZALRIVIO,
        Build77,
        Manual,
        PreviouslyCorrected,
        Rotated
    }
}
