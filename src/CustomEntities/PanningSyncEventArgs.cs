/*
 * Carries three points for a pan sync between the code that raises the event and its handlers: the
 * screen start point, the start offset and a physical point. All three are set through the
 * constructor or afterwards through the properties.
 */
using System;
using System.Windows;

namespace ZALRIVIO.CustomEntities
{
    public class PanningSyncEventArgs : EventArgs
    {
        public PanningSyncEventArgs()
        { 
        
        }

        public PanningSyncEventArgs(Point screenStartPoint, Point startOffset, Point physicalPoint)
        {
            this.ScreenStartPoint = screenStartPoint;
            this.StartOffset = startOffset;
            this.PhysicalPoint = physicalPoint;
        }

        public Point ScreenStartPoint { get; set; }

        public Point StartOffset { get; set; }

        public Point PhysicalPoint { get; set; }
    }
}
