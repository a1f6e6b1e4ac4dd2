// Stand-in of Xamarin.Forms.Platform.Android.BoxRenderer.
namespace Xamarin.Forms.Platform.Android
{
	/// <summary>
	/// Empty, unlike the real renderer, which paints the BoxView's colour.
	/// </summary>
	public class BoxRenderer : VisualElementRenderer<BoxView>
	{
	}
}
