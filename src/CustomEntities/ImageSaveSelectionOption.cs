/*
 * Two save targets numbered from 1, so a default of 0 matches neither.
 */
namespace ZALRIVIO.CustomEntities
{
    public enum ImageSaveSelectionOption
    {
        SaveToDiffFolder = 1,
        Overwrite
    }
}
