using System;
using System.Windows;

namespace ZALRIVIO.Utilities
{
    /// <summary>
    /// A zoom made in one viewer, for the other viewer and the slider to follow.
    /// </summary>
    public class ZoomEventArgs : EventArgs
    {
        public double NewZoom { get; protected set; }
        public Point MousePosition { get; protected set; }
        public Point PhysicalPosition { get; protected set; }

        public ZoomEventArgs(double newZoom, Point mousePosition, Point physicalPosition)
        {
            NewZoom = newZoom;
            MousePosition = mousePosition;
            PhysicalPosition = physicalPosition;
        }
    }
}
