// Stand-in of Xamarin.Forms.Platform.Android.PickerRenderer: its native control is an EditText.
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
	public class PickerRenderer : ViewRenderer<Picker, EditText>
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement != null && Control == null)
				SetNativeControl(new EditText());
		}
	}
}
