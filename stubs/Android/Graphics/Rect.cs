// Stand-in of Android.Graphics.Rect.
namespace Android.Graphics
{
	public class Rect
	{
		public int Left, Top, Right, Bottom;

		public int Width() => Right - Left;
	}
}
