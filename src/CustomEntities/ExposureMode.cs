/*
 * Lists exposure modes from 0. Manual is 0, so an unset value reads as Manual.
 */
namespace ZALRIVIO.CustomEntities
{
    public enum ExposureMode
    {
        Manual,
        NormalProgram,
        AperturePriority,
        ShutterPriority,
        LowSpeedMode,
        HighSpeedMode,
        PortraitMode,
        LandscapeMode,
        Unknown
    }
}
