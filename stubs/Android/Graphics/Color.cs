// Stand-in of Android.Graphics.Color.
namespace Android.Graphics
{
	public struct Color
	{
		public byte R, G, B, A;

		public Color(byte r, byte g, byte b, byte a) { R = r; G = g; B = b; A = a; }

		public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
	}
}
