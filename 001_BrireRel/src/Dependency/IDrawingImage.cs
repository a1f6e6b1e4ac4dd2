using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BrireRel.Dependency
{
    /// <summary>
    /// Platform drawing of handwriting strokes into an image.
    /// </summary>
    public interface IDrawingImage
    {
        /// <summary>
        /// Draws the strokes (points in layout units) as lines of the given colour and width on a
        /// white width x height canvas and returns it as PNG bytes.
        /// </summary>
        Task<byte[]> ToPngAsync(IEnumerable<IEnumerable<Point>> strokes, double width, double height, Color color, double lineWidth);
    }
}
