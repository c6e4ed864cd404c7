/*
 * Maps between physical space (the image's own units, spanned by PhysicalRect) and screen space
 * (the canvas's local units, origin at its top-left) with one scale and a translate, Y pointing
 * down: screen = physical * scale + translate. Every change of the mapping or of the areas raises
 * Changed, so each canvas that shares this coordinate redraws.
 */
using DrawingTool.Share;
using System;
using System.Windows;

namespace DrawingTool
{
    public class Coordinate : ICloneable
    {
        /// <summary>
        /// One zoom step multiplies or divides the scale by this factor.
        /// </summary>
        private const double ZoomStep = 1.2;

        /// <summary>
        /// At the largest zoom one image pixel spans this many screen units.
        /// </summary>
        private const double MaxPixelSpan = 32;

        private Rect _physicalRect;
        private Size _pixelSize;
        private Size _sizeOnScreen;
        private double _scale = 1;
        private Vector _translate;

        /// <summary>
        /// Raised after any change of the mapping, PhysicalRect, PixelSize or SizeOnScreen.
        /// </summary>
        public event EventHandler Changed;

        public Rect PhysicalRect
        {
            get => _physicalRect;
            set { _physicalRect = value; OnChanged(); }
        }

        public Size PixelSize
        {
            get => _pixelSize;
            set { _pixelSize = value; OnChanged(); }
        }

        /// <summary>
        /// The size of the canvas showing this coordinate; the canvas sets it.
        /// </summary>
        public Size SizeOnScreen
        {
            get => _sizeOnScreen;
            internal set { _sizeOnScreen = value; OnChanged(); }
        }

        /// <summary>
        /// The physical area the viewport shows; it may reach past PhysicalRect.
        /// </summary>
        public Rect DisplayPhysicalArea => GetPhysicalRectFromScreen(new Rect(SizeOnScreen));

        /// <summary>
        /// The largest scale zooming reaches; infinite while nothing can be drawn yet.
        /// </summary>
        public double MaxScale => CanDraw ? MaxPixelSpan * PixelSize.Width / PhysicalRect.Width : double.PositiveInfinity;

        private bool CanDraw => PhysicalRect.Width > 0 && PhysicalRect.Height > 0
            && PixelSize.Width > 0 && PixelSize.Height > 0
            && SizeOnScreen.Width > 0 && SizeOnScreen.Height > 0;

        /// <summary>
        /// The scale at which the whole PhysicalRect just fits on the screen.
        /// </summary>
        private double FitScale => Math.Min(SizeOnScreen.Width / PhysicalRect.Width, SizeOnScreen.Height / PhysicalRect.Height);

        public Point GetScreenPointFromPhysical(Point physical)
        {
            return new Point(physical.X * _scale + _translate.X, physical.Y * _scale + _translate.Y);
        }

        public Point GetPhysicalPointFromScreen(Point screen)
        {
            return new Point((screen.X - _translate.X) / _scale, (screen.Y - _translate.Y) / _scale);
        }

        public Rect GetScreenRectFromPhysical(Rect physical)
        {
            return new Rect(GetScreenPointFromPhysical(physical.TopLeft), GetScreenPointFromPhysical(physical.BottomRight));
        }

        public Rect GetPhysicalRectFromScreen(Rect screen)
        {
            return new Rect(GetPhysicalPointFromScreen(screen.TopLeft), GetPhysicalPointFromScreen(screen.BottomRight));
        }

        /// <summary>
        /// A point inside PhysicalRect comes back unchanged; one outside is clamped to its edge.
        /// </summary>
        public Point CoercePointInPhysicalRect(Point physical) => physical.CoercePointInRect(PhysicalRect);

        /// <summary>
        /// Shrinks the rect to fit PhysicalRect, then shifts it inside.
        /// </summary>
        public Rect CoerceRectInPhysicalArea(Rect physical) => physical.CoerceRectInArea(PhysicalRect);

        /// <summary>
        /// One step closer, keeping the physical point under screenPoint in place.
        /// </summary>
        public void ZoomIn(Point screenPoint)
        {
            ZoomAt(screenPoint, Math.Min(_scale * ZoomStep, Math.Max(_scale, MaxScale)));
        }

        /// <summary>
        /// One step farther, down to half the scale that fits the whole PhysicalRect.
        /// </summary>
        public void ZoomOut(Point screenPoint)
        {
            ZoomAt(screenPoint, Math.Max(_scale / ZoomStep, Math.Min(_scale, FitScale / 2)));
        }

        private void ZoomAt(Point screenPoint, double scale)
        {
            if (!CanDraw) return;
            Point physical = GetPhysicalPointFromScreen(screenPoint);
            _scale = scale;
            _translate = new Vector(screenPoint.X - physical.X * scale, screenPoint.Y - physical.Y * scale);
            OnChanged();
        }

        /// <summary>
        /// Shows the whole PhysicalRect, centred and at the largest scale that fits.
        /// </summary>
        public void AutoFit()
        {
            if (!CanDraw) return;
            _scale = FitScale;
            _translate = new Vector((SizeOnScreen.Width - PhysicalRect.Width * _scale) / 2 - PhysicalRect.X * _scale,
                (SizeOnScreen.Height - PhysicalRect.Height * _scale) / 2 - PhysicalRect.Y * _scale);
            OnChanged();
        }

        /// <summary>
        /// Pans the view by a distance in screen units.
        /// </summary>
        public void Move(Vector screenDelta)
        {
            _translate += screenDelta;
            OnChanged();
        }

        /// <summary>
        /// An independent copy of the state; the copy has no Changed subscribers.
        /// </summary>
        public object Clone()
        {
            var copy = (Coordinate)MemberwiseClone();
            copy.Changed = null;
            return copy;
        }

        private void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
