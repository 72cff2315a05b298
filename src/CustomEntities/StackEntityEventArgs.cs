using System;

namespace ZALRIVIO.CustomEntities
{
    /// <summary>
    /// Carries the stack entry that became selected, or null when none is.
    /// </summary>
    public class StackEntityEventArgs : EventArgs
    {
        public StackEntity Value { get; protected set; }

        public StackEntityEventArgs(StackEntity value)
        {
            Value = value;
        }
    }
}
