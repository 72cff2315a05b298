using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ZALRIVIO.CustomEntities;
using ZALRIVIO.Utilities;

namespace ZALRIVIO
{
    /// <summary>
    /// Shows its content zoomed from 1, the whole picture, to 10, and panned by dragging with the
    /// left button. Zooms and pans made here are raised so that a paired viewer can follow them.
    /// </summary>
    public class PanAndZoomViewer : ContentControl
    {
        private const double MinimumZoom = 1;
        private const double MaximumZoom = 10;
        private const double ZoomStep = 0.5;

        private readonly ScaleTransform _scaleTransform = new ScaleTransform();
        private readonly TranslateTransform _translateTransform = new TranslateTransform();
        private Point _screenStartPoint;
        private Point _startOffset;

        /// <summary>
        /// True while a zoom made with the mouse wheel is being handed on through ZoomChanged.
        /// </summary>
        public bool isZoomInProcess;

        public event EventHandler<ZoomEventArgs> ZoomChanged;
        public event EventHandler<PanningSyncEventArgs> PanChanged;

        /// <summary>
        /// The zoom factor the content is shown at.
        /// </summary>
        public double ZoomLevel { get; set; }

        public PanAndZoomViewer()
        {
            ZoomLevel = MinimumZoom;
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            UIElement content = newContent as UIElement;
            if (content != null)
            {
                TransformGroup transformGroup = new TransformGroup();
                transformGroup.Children.Add(_scaleTransform);
                transformGroup.Children.Add(_translateTransform);
                content.RenderTransform = transformGroup;
            }
        }

        /// <summary>
        /// Zooms to the given factor, keeping the point of the picture under mousePosition where it
        /// is.
        /// </summary>
        public void DoZoomPercent(double zoom, Point mousePosition, Point physicalPosition)
        {
            double pictureX = (mousePosition.X - _translateTransform.X) / _scaleTransform.ScaleX;
            double pictureY = (mousePosition.Y - _translateTransform.Y) / _scaleTransform.ScaleY;
            _scaleTransform.ScaleX = _scaleTransform.ScaleY = zoom;
            _translateTransform.X = mousePosition.X - pictureX * zoom;
            _translateTransform.Y = mousePosition.Y - pictureY * zoom;
            ZoomLevel = zoom;
        }

        /// <summary>
        /// Shows the whole picture again, unzoomed and unpanned.
        /// </summary>
        public void Reset()
        {
            _scaleTransform.ScaleX = _scaleTransform.ScaleY = MinimumZoom;
            _translateTransform.X = _translateTransform.Y = 0;
            ZoomLevel = MinimumZoom;
        }

        /// <summary>
        /// Pans the content by the drag from screenStartPoint to physicalPoint, starting from
        /// startOffset.
        /// </summary>
        public void SyncPanning(Point screenStartPoint, Point startOffset, Point physicalPoint)
        {
            _translateTransform.X = startOffset.X + physicalPoint.X - screenStartPoint.X;
            _translateTransform.Y = startOffset.Y + physicalPoint.Y - screenStartPoint.Y;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            double newZoom = Math.Max(MinimumZoom, Math.Min(MaximumZoom, ZoomLevel + (e.Delta > 0 ? ZoomStep : -ZoomStep)));
            Point mousePosition = e.GetPosition(this);
            isZoomInProcess = true;
            DoZoomPercent(newZoom, mousePosition, mousePosition);
            if (ZoomChanged != null)
            {
                ZoomChanged(this, new ZoomEventArgs(newZoom, mousePosition, mousePosition));
            }
            isZoomInProcess = false;
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            _screenStartPoint = e.GetPosition(this);
            _startOffset = new Point(_translateTransform.X, _translateTransform.Y);
            CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (IsMouseCaptured)
            {
                Point physicalPoint = e.GetPosition(this);
                SyncPanning(_screenStartPoint, _startOffset, physicalPoint);
                if (PanChanged != null)
                {
                    PanChanged(this, new PanningSyncEventArgs(_screenStartPoint, _startOffset, physicalPoint));
                }
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            ReleaseMouseCapture();
        }
    }
}
