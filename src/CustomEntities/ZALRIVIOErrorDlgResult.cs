/*
 * Values 1 to 4 differ from DialogResult's, so casting between the two enums mismatches members.
 */
using System.Windows.Forms;

namespace ZALRIVIO.CustomEntities
{
    public enum ZALRIVIOErrorDlgResult
    {
        Yes = 1,
        No = 2,
        OK = 3,
        Cancel = 4
    }
}
