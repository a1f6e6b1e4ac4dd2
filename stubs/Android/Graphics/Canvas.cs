// Stand-in of Android.Graphics.Canvas: records what is drawn on it.
using System.Collections.Generic;

namespace Android.Graphics
{
	public class Canvas
	{
		public List<(RectF Rect, float Rx, float Ry, Paint Paint)> RoundRects { get; } = new List<(RectF, float, float, Paint)>();

		public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint) => RoundRects.Add((rect, rx, ry, paint));
	}
}
