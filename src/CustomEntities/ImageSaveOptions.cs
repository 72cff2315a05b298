/*
 * Save scopes numbered from 1, so a default value of 0 matches no member.
 */
namespace ZALRIVIO.CustomEntities
{
    public enum ImageSaveOptions
    {
        AllModifiedPictures = 1,
        SelectedModifiedPictures,
        AllPictures
    }
}
