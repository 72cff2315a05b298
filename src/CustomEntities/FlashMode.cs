/*
 * Two flash states. FlashFired is 0, so it is the default value.
 */
namespace ZALRIVIO.CustomEntities
{
    public enum FlashMode
    {
        FlashFired,
        FlashDidNotFire
    }
}
