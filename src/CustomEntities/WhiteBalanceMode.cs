/*
 * White balance sources numbered from Daylight at 0. Other and Unknown come last, at 10 and 11.
 */
namespace ZALRIVIO.CustomEntities
{
    public enum WhiteBalanceMode
    {
        Daylight,
        Fluorescent,
        Tungsten,
        Flash,
        StandardLightA,
        StandardLightB,
        StandardLightC,
        D55,
        D65,
        D75,
        Other,
        Unknown
    }
}
