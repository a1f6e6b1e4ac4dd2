/*
 * Builds a card-style message row: a status icon beside a title, message body and formatted date,
 * wrapped in a shadowed frame with padding around it. Text and icon come from bindings on the
 * row's BindingContext, and MessageValueConverter turns the Status value into the icon's image
 * source. Tapping the card sends the bound Id through MessagingCenter under MSG_MESSAGE_ID.
 */
using Xamarin.Forms;
using BrireRel.Helpers;
using BrireRel.CustomControls.CustomConverter;

namespace BrireRel.CustomControls
{
	public class MessageListCell : ViewCell
	{
		private const int HEIGHT = 100;
		public MessageListCell ()
		{
			
			Grid grid = new Grid () {
				HeightRequest = HEIGHT,
				BackgroundColor = Color.White
			};

			// Rows in the ratio 1:2:1 give the body twice the height of the title and of the date;
			// for a 100-unit grid that is about 25, 50 and 25, before the frame's own padding is
			// taken off.
			grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });
			grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (2, GridUnitType.Star) });
			grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });

			// The icon column gets a tenth of the width, and the text column gets the other nine
			// tenths.
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (9, GridUnitType.Star) });

			// Invisible holder for the Id that the tap handler sends; it shares the title's cell,
			// where it takes no room.
			var label_id = new Label{ IsVisible = false };
			label_id.SetBinding (Label.TextProperty, "Id");
			var title = new Label { FontSize = ConstantValue.SIZE_LARGE, TextColor = ConstantValue.TEXT_DARK_GRAY };
			title.SetBinding(Label.TextProperty, "Title");
			var msg = new Label { FontSize = ConstantValue.SIZE_EXTRA_MEDIUM, TextColor = ConstantValue.TEXT_GRAY };
			msg.SetBinding(Label.TextProperty, "Msg");
			var updateAt = new Label { FontSize = ConstantValue.SIZE_MEDIUM, TextColor = ConstantValue.TEXT_GRAY };
			updateAt.SetBinding (Label.TextProperty, "FormattedDate");

			var status_img = new Image{ Aspect = Aspect.AspectFit, 
				WidthRequest = ConstantValue.ICON_HEIGHT,
				HeightRequest = ConstantValue.ICON_HEIGHT,
				VerticalOptions = LayoutOptions.Start
			};
			status_img.SetBinding (Image.SourceProperty, "Status", converter: new MessageValueConverter());
			grid.Children.Add (status_img, 0, 0);
			// Spans all three rows so the icon stays beside the whole text block, pinned to the
			// top by its Start option.
			Grid.SetRowSpan (status_img, 3);
			grid.Children.Add (title, 1,0);
			grid.Children.Add (label_id, 1,0);
			grid.Children.Add (msg, 1, 1);
			grid.Children.Add (updateAt, 1, 2);



			var border = new Frame {
				HeightRequest = HEIGHT,
				HasShadow = true,
				Content = grid,
				VerticalOptions = LayoutOptions.Center,
				OutlineColor = ConstantValue.BG_LIGHT_GRAY,
				BackgroundColor = ConstantValue.BG_WHITE

			};

			var tap = new TapGestureRecognizer();
			// The tap is attached to the frame, so the padding of the outer StackLayout does not
			// respond to touches.
			tap.Tapped += (sender, e) => {
				MessagingCenter.Send(this, ConstantValue.MSG_MESSAGE_ID, label_id.Text);
			};
			border.GestureRecognizers.Add(tap);
			View = new StackLayout () {
				Padding = ConstantValue.PADDING_VALUE,
				VerticalOptions = LayoutOptions.Center,
				Children = {border},
				BackgroundColor = ConstantValue.BG_WHITE
			};
		}
	}
}
