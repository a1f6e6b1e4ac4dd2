using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace BrireRel.CustomControls
{
    /// <summary>
    /// Handwriting surface: holds the strokes drawn on it, each a list of points in the view's
    /// units. The platform feeds finger moves in through AddStroke; IDrawingImage turns the
    /// strokes into an image.
    /// </summary>
    public class DrawingView : View
    {
        public DrawingView()
        {
            Strokes = new List<List<Point>>();
            StrokeColor = Color.Black;
            StrokeWidth = 3;
        }

        public List<List<Point>> Strokes { get; private set; }

        public Color StrokeColor { get; set; }

        public double StrokeWidth { get; set; }

        /// <summary>
        /// Adds one stroke; a disabled surface takes no input.
        /// </summary>
        public void AddStroke(IEnumerable<Point> points)
        {
            if (IsEnabled)
                Strokes.Add(points.ToList());
        }
    }
}
