// Stand-in of Android.Widget.EditText: records its text colour.
using Android.Graphics;

namespace Android.Widget
{
	public class EditText : Android.Views.View
	{
		public Color? TextColor { get; private set; }

		public void SetTextColor(Color color) => TextColor = color;
	}
}
