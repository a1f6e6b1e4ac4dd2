// Stand-in of Android.Graphics.RectF.
namespace Android.Graphics
{
	public class RectF
	{
		public float Left, Top, Right, Bottom;

		public RectF(Rect r) { Left = r.Left; Top = r.Top; Right = r.Right; Bottom = r.Bottom; }
	}
}
