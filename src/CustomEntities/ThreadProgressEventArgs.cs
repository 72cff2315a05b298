/*
 * Carries a progress flag and message for PhotoListUpdated; both values are fixed by the
 * constructor, as the setters are protected.
 */
using System;
using System.Windows;

namespace ZALRIVIO.CustomEntities
{
    public class ThreadProgressEventArgs : EventArgs
    {
        public Boolean InProgress { get; protected set; }
        public String ProgressMsg { get; protected set; }

        public ThreadProgressEventArgs(bool isInProgress, string progressMsg)
        {
            InProgress = isInProgress;
            ProgressMsg = progressMsg;
        }
    }
}
