/*
 * Draws a Xamarin.Forms LocalRoundedBoxView on Android as an anti-aliased rounded rectangle filled
 * with the element's Color.
 */
using Android.Graphics;
using BrireRel.CustomControls;
using BrireRel.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using LocalRoundedBoxView = BrireRel.CustomControls.LocalRoundedBoxView;
using Rect = Android.Graphics.Rect;

[assembly : ExportRendererAttribute(typeof (LocalRoundedBoxView), typeof (LocalRoundedBoxViewDroidRenderer))]
namespace BrireRel.Droid.CustomRenderers
{
    public class LocalRoundedBoxViewDroidRenderer : BoxRenderer
    {
        public LocalRoundedBoxViewDroidRenderer()
        {
            // Draw is overridden below, so the view must not be marked as skipping its own
            // drawing.
            this.SetWillNotDraw(false);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<BoxView> e)
        {
            base.OnElementChanged(e);
            // Set again when the element changes, and Invalidate asks for a redraw with the new
            // element.
            this.SetWillNotDraw(false);
            this.Invalidate();
        }

        public override void Draw(Canvas canvas)
        {
            var localRBV = Element as LocalRoundedBoxView;

            var drawingRect = new Rect();
            var paint = new Paint
            {
                Color = localRBV.Color.ToAndroid(),
                AntiAlias = true
            };

            GetDrawingRect(drawingRect);
            // Converts the corner radius from Forms units to pixels, e.g. 300 px wide, Width 100,
            // CornerRadius 10 gives radius 30.
            float radius = (float)((drawingRect.Width() / localRBV.Width) * localRBV.CornerRadius);
            canvas.DrawRoundRect(new RectF(drawingRect), radius, radius, paint);
        }
    }
}
