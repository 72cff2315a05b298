/*
 * Wraps one error message string, which the constructor sets and the Error property can later
 * change.
 */
using ZALRIVIO.CustomEntities;

namespace ZALRIVIO.CustomEntities
{
    public class ZALRIVIOErrorEntity
    {
        public string Error { get; set; }

        public ZALRIVIOErrorEntity(string s)
        {
            this.Error = s;
        }
    }
}
