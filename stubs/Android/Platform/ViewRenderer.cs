// Stand-in of Xamarin.Forms.Platform.Android.ViewRenderer: a renderer with a native control.
namespace Xamarin.Forms.Platform.Android
{
	public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
	{
		public TNativeView Control { get; private set; }

		protected void SetNativeControl(TNativeView control) => Control = control;
	}
}
