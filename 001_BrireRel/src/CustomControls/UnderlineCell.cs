/*
 * Builds a list row that shows the bound Text in a large gray label, with a divider line from
 * Utility.DrawLine stacked beneath it.
 */
using Xamarin.Forms;
using BrireRel.Helpers;

namespace BrireRel.CustomControls
{
	public class UnderlineCell : ViewCell
	{
		public UnderlineCell ()
		{
			var label_text = new Label {
				HorizontalOptions = LayoutOptions.StartAndExpand,
				TextColor = ConstantValue.TEXT_GRAY,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = ConstantValue.SIZE_LARGE
			};

			label_text.SetBinding (Label.TextProperty, "Text");
			// A StackLayout arranges its children vertically by default, so the line sits under
			// the label; the padding applies only on the left and right.
			StackLayout stackLayout = new StackLayout {
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = ConstantValue.LIST_VIEW_CELL_HEIGHT,
				Padding = new Thickness(ConstantValue.PADDING_VALUE, 0, ConstantValue.PADDING_VALUE, 0),
				Children = {
					label_text,
					Utility.DrawLine(ConstantValue.BG_LIGHT_GRAY, Utility.ScreenWidth, 2, LayoutOptions.End)
				}
			};

			View = stackLayout;
		}
	}
}
