// Stand-in of Android.Graphics.Paint.
namespace Android.Graphics
{
	public class Paint
	{
		public Color Color { get; set; }
		public bool AntiAlias { get; set; }
	}
}
