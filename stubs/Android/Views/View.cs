// Stand-in of Android.Views.View: its place on the screen, its drawing flags and its background colour.
using Android.Graphics;

namespace Android.Views
{
	public class View
	{
		/// <summary>Pixels per layout unit of the stand-in phone's screen (xxhdpi).</summary>
		public static float Density { get; } = 3f;

		public int Left { get; private set; }
		public int Top { get; private set; }
		public int Right { get; private set; }
		public int Bottom { get; private set; }
		public bool WillNotDraw { get; private set; }
		/// <summary>Set by Invalidate, cleared when the view is drawn.</summary>
		public bool IsInvalidated { get; private set; }
		public Color? BackgroundColor { get; private set; }

		public void Layout(int l, int t, int r, int b) { Left = l; Top = t; Right = r; Bottom = b; }

		public void SetWillNotDraw(bool willNotDraw) => WillNotDraw = willNotDraw;

		public void Invalidate() => IsInvalidated = true;

		public void SetBackgroundColor(Color color) => BackgroundColor = color;

		public void GetDrawingRect(Rect outRect)
		{
			outRect.Left = 0;
			outRect.Top = 0;
			outRect.Right = Right - Left;
			outRect.Bottom = Bottom - Top;
		}

		public virtual void Draw(Canvas canvas) { }

		/// <summary>What the parent does each frame: a view that will not draw is skipped.</summary>
		public void DrawFromParent(Canvas canvas)
		{
			if (!WillNotDraw)
				Draw(canvas);
			IsInvalidated = false;
		}
	}
}
