// Stand-in for the third-party WinForms library UtilityLibrary, which is not on NuGet: the
// skinned sliders the program uses (a position slider, a vertical one and the flavorizer's
// curved slider) with only the members it calls, and the namespaces NorvoRa.Serenade imports.
using System;
using System.Drawing;
using System.Windows.Forms;

// NorvoRa.Serenade imports these namespaces and uses nothing from them; a namespace stands in an assembly only
// through a type, so each holds an empty one.
namespace UtilityLibrary.TrackDataSource
{
    internal static class Namespace { }
}

namespace UtilityLibrary.WinControls.KeyMouseHooking
{
    internal static class Namespace { }
}

namespace UtilityLibrary.WinControls
{
    /// <summary>
    /// A slider drawn with a tracker image: pressing and dragging it moves Value between Minimum
    /// and Maximum and raises ValueChanged.
    /// </summary>
    public abstract class SkinnedSlider : Control
    {
        private int minimum, maximum = 10, value, previous;
        private bool dragging;

        public event EventHandler ValueChanged;

        protected SkinnedSlider()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public int Minimum
        {
            get { return minimum; }
            set { minimum = value; Value = this.value; }
        }

        public int Maximum
        {
            get { return maximum; }
            set { maximum = value; Value = this.value; }
        }

        /// <summary>
        /// The next change of Value raises no ValueChanged; the flag then clears itself.
        /// </summary>
        public bool IgnoreValue { get; set; }

        /// <summary>
        /// The value before the last change.
        /// </summary>
        public int Previous
        {
            get { return previous; }
        }

        public ImageList TrackerImageList { get; set; }

        public int Value
        {
            get { return value; }
            set
            {
                int v = Math.Max(minimum, Math.Min(maximum, value));
                bool ignore = IgnoreValue;
                IgnoreValue = false;
                if (v == this.value)
                    return;
                previous = this.value;
                this.value = v;
                Redraw();
                if (!ignore && ValueChanged != null)
                    ValueChanged(this, EventArgs.Empty);
            }
        }

        protected Image Tracker
        {
            get { return TrackerImageList != null && TrackerImageList.Images.Count > 0 ? TrackerImageList.Images[Enabled ? 0 : TrackerImageList.Images.Count - 1] : null; }
        }

        protected virtual void Redraw()
        {
            Invalidate();
        }

        /// <summary>
        /// The value under a point of the control.
        /// </summary>
        protected abstract int ValueAt(Point point);

        protected virtual void Drag(Point point)
        {
            Value = ValueAt(point);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left && Enabled)
            {
                dragging = true;
                Drag(e.Location);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (dragging)
                Drag(e.Location);
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            dragging = false;
            base.OnMouseUp(e);
        }
    }

    /// <summary>
    /// A horizontal slider over a background image, with light ticks up to the tracker and dark
    /// ticks after it.
    /// </summary>
    public class HSkinnedSlider : SkinnedSlider
    {
        public Bitmap LightTick { get; set; }
        public Bitmap DarkTick { get; set; }

        private int TrackerWidth
        {
            get { return Tracker != null ? Tracker.Width : 0; }
        }

        private int XOf(int value)
        {
            return Maximum > Minimum ? (value - Minimum) * (Width - TrackerWidth) / (Maximum - Minimum) : 0;
        }

        protected override int ValueAt(Point point)
        {
            int span = Math.Max(1, Width - TrackerWidth);
            return Minimum + (int)Math.Round((double)(point.X - TrackerWidth / 2) * (Maximum - Minimum) / span);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int x = XOf(Value);
            if (LightTick != null)
                for (int t = 0; t < x + TrackerWidth / 2; t += LightTick.Width)
                    e.Graphics.DrawImage(LightTick, t, (Height - LightTick.Height) / 2);
            if (DarkTick != null)
                for (int t = x + TrackerWidth / 2; t < Width; t += DarkTick.Width)
                    e.Graphics.DrawImage(DarkTick, t, (Height - DarkTick.Height) / 2);
            if (Tracker != null)
                e.Graphics.DrawImage(Tracker, x, (Height - Tracker.Height) / 2);
        }
    }

    /// <summary>
    /// A vertical slider: Maximum at the top.
    /// </summary>
    public class VSkinnedSlider : SkinnedSlider
    {
        protected override int ValueAt(Point point)
        {
            return Maximum - (int)Math.Round((double)point.Y * (Maximum - Minimum) / Math.Max(1, Height));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Tracker != null && Maximum > Minimum)
                e.Graphics.DrawImage(Tracker, (Width - Tracker.Width) / 2, (Maximum - Value) * (Height - Tracker.Height) / (Maximum - Minimum));
        }
    }

    /// <summary>
    /// The flavorizer's slider: its tracker rides a curve (CurvePoints) and rests on one marker
    /// (MarkerPoints, an x for each value). With TransBackground the parent draws it (ManualDraw).
    /// </summary>
    public class CurveSkinnedSlider : SkinnedSlider
    {
        private int trackerPosition;

        public bool TransBackground { get; set; }
        public Point[] CurvePoints { get; set; }
        public int[] MarkerPoints { get; set; }

        /// <summary>
        /// Where the last move to the full flavour started.
        /// </summary>
        public int sliderStartingPos { get; set; }

        /// <summary>
        /// The x of the tracker's centre.
        /// </summary>
        public int TrackerPosition
        {
            get { return trackerPosition; }
        }

        protected override void Redraw()
        {
            if (MarkerPoints != null && Value < MarkerPoints.Length)
                trackerPosition = MarkerPoints[Value];
            if (TransBackground && Parent != null)
                Parent.Invalidate(Bounds, true);
            Invalidate();
        }

        protected override int ValueAt(Point point)
        {
            if (MarkerPoints == null || MarkerPoints.Length == 0)
                return Value;
            int nearest = 0;
            for (int i = 1; i < MarkerPoints.Length; i++)
                if (Math.Abs(MarkerPoints[i] - point.X) < Math.Abs(MarkerPoints[nearest] - point.X))
                    nearest = i;
            return Minimum + nearest;
        }

        protected override void Drag(Point point)
        {
            base.Drag(point);
            trackerPosition = Math.Max(0, Math.Min(Width, point.X));
            if (TransBackground && Parent != null)
                Parent.Invalidate(Bounds, true);
        }

        /// <summary>
        /// Moves the tracker to the full flavour, the last value.
        /// </summary>
        public void ToFullFlavorizer()
        {
            sliderStartingPos = trackerPosition;
            Value = Maximum;
        }

        // The curve's height at x, between the curve points
        private int CurveY(int x)
        {
            if (CurvePoints == null || CurvePoints.Length == 0)
                return Height / 2;
            for (int i = 1; i < CurvePoints.Length; i++)
            {
                Point a = CurvePoints[i - 1], b = CurvePoints[i];
                if (x <= b.X)
                    return b.X == a.X ? b.Y : a.Y + (x - a.X) * (b.Y - a.Y) / (b.X - a.X);
            }
            return CurvePoints[CurvePoints.Length - 1].Y;
        }

        /// <summary>
        /// Draws the tracker on the parent's graphics.
        /// </summary>
        public void ManualDraw(Graphics g)
        {
            Image tracker = Tracker;
            if (tracker != null && Visible)
                g.DrawImage(tracker, Left + trackerPosition - tracker.Width / 2, Top + CurveY(trackerPosition) - tracker.Height / 2, tracker.Width, tracker.Height);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Image tracker = Tracker;
            if (!TransBackground && tracker != null)
                e.Graphics.DrawImage(tracker, trackerPosition - tracker.Width / 2, CurveY(trackerPosition) - tracker.Height / 2, tracker.Width, tracker.Height);
        }
    }
}
