/*
 * Two toggle enums, both numbered from 1, so a default of 0 matches no member of either.
 */
namespace ZALRIVIO.CustomEntities
{
    public enum ToggleCurrentBeforeAfter
    {
        Before = 1,
        After
    }

    public enum ToggleEnableMode
    {
        DisableBeforeAfterSideMode = 1,
        EnableBeforeAfterSideMode
    }
}
