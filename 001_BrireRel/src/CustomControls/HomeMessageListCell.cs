/*
 * Builds a compact message row: a white dot and the message title drawn over a rounded pill whose
 * width follows the title. Tapping the pill sends the displayed title through MessagingCenter
 * under MSG_REDIRECT_MESSAGE.
 */
using Xamarin.Forms;
using BrireRel.Helpers;
using BrireRel.CustomControls.CustomConverter;

namespace BrireRel.CustomControls
{
	public class HomeMessageListCell : ViewCell
	{
		public HomeMessageListCell ()
		{
			Label label_message = new Label () { 
				FontSize = ConstantValue.SIZE_SMALL,
				TextColor = ConstantValue.TEXT_WHITE,
				HorizontalOptions = LayoutOptions.Start,
				VerticalTextAlignment = TextAlignment.Center,
				HeightRequest = ConstantValue.PADDING_VALUE,
				VerticalOptions = LayoutOptions.FillAndExpand
				
			};
			// The converter's output, not the raw Title, becomes the label text, and that
			// converted text is what the tap handler sends.
			label_message.SetBinding (Label.TextProperty, "Title",converter: new MessageTitleConverter());


			// The radius is half of the 5-unit size, so this draws a circle.
			LocalRoundedBoxView rounded_cornor = new LocalRoundedBoxView () { 
				CornerRadius = 2.5,
				WidthRequest = 5,
				HeightRequest = 5,
				BackgroundColor = Color.Transparent,
				Color = ConstantValue.BG_WHITE
			};

			LocalRoundedBoxView rounded_bg = new LocalRoundedBoxView () { 
				CornerRadius = 5,
				BackgroundColor = Color.Transparent,
				Color = ConstantValue.BG_MESSAGE,
				WidthRequest = label_message.WidthRequest
			};

			RelativeLayout bg_layout = new RelativeLayout () { 
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.Center
			};

			var tap = new TapGestureRecognizer();
			tap.Tapped += (sender, e) => {
				MessagingCenter.Send(this, ConstantValue.MSG_REDIRECT_MESSAGE, label_message.Text);
			};
			bg_layout.GestureRecognizers.Add(tap);

			// Children added later draw on top, so the pill goes first, then the dot, then the
			// label. The pill's width follows the label: a 100-wide title with padding P gives 100
			// + 2P, which covers the label placed at x = P and leaves P spare on the right.
			bg_layout.Children.Add (rounded_bg, 
				Constraint.Constant (0),
				Constraint.Constant (0), 
				widthConstraint: Constraint.RelativeToView (label_message, (parent, view) => {
					return view.Width + 2 * ConstantValue.PADDING_VALUE;
				}),
				heightConstraint: Constraint.Constant (15));

			bg_layout.Children.Add (rounded_cornor, 
				Constraint.Constant (5), 
				Constraint.Constant (5));

			bg_layout.Children.Add (label_message, 
				Constraint.Constant (ConstantValue.PADDING_VALUE), 
				Constraint.Constant (0));

			View = bg_layout;
		}
	}
}
