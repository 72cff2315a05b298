/*
 * Horizontal reveal directions. None is 0, so an unset field means None.
 */
namespace ZALRIVIO.CustomEntities
{
    public enum HorizontalRevealMode
    {
        None,
        FromLeftToRight,
        FromRightToLeft,
        FromCenterToEdge
    }
}
