/*
 * FixAll is 1 and FixSelected is 2, so a default of 0 matches neither.
 */
namespace ZALRIVIO.CustomEntities
{
    public enum WizardFixOption
    {
        FixAll = 1,
        FixSelected
    }
}
