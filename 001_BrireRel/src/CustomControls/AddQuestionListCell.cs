/*
 * A list row that edits one question entry. It binds a hidden id, a type, a count, a score and a
 * total to the row's BindingContext, and it lets the user step the count and the score with plus
 * and minus icons or remove the row. Each step tap writes the new value into its entry and then
 * publishes a MessagingCenter message with the hidden id and the new number, so a subscriber
 * elsewhere can update its own data. The delete icon publishes the id alone. The hidden id label
 * is the only link between a message and its row.
 */
using Xamarin.Forms;
using BrireRel.Helpers;
using System.Collections.Generic;

namespace BrireRel.CustomControls
{
	/// <summary>
	/// Built entirely in code. Each instance takes its values from the BindingContext that the
	/// hosting list view gives it.
	/// </summary>
	public class AddQuestionListCell : ViewCell
	{
		public AddQuestionListCell ()
		{
			var grid = new Grid 
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions= LayoutOptions.Center,
				HeightRequest=ConstantValue.TITLE_LINE_HEIGHT,
				RowSpacing = 0,
				Padding = 0
			};

			// There are five columns: a 20-unit margin, the 80-unit type label, the controls, the
			// total and a 20-unit delete column. The two star columns split what the absolute
			// columns leave in a 4:1 ratio. For example, if 400 units remain, the controls get 320
			// and the total gets 80.
			grid.ColumnDefinitions.Add (new ColumnDefinition () { Width = new GridLength (20, GridUnitType.Absolute) });
			grid.ColumnDefinitions.Add (new ColumnDefinition () { Width = new GridLength (80, GridUnitType.Absolute) });
			grid.ColumnDefinitions.Add (new ColumnDefinition () { Width = new GridLength (4, GridUnitType.Star) });
			grid.ColumnDefinitions.Add (new ColumnDefinition () { Width = new GridLength (1, GridUnitType.Star) });
			grid.ColumnDefinitions.Add (new ColumnDefinition () { Width = new GridLength (20, GridUnitType.Absolute) });


			// This label is invisible and occupies no space, even though it shares column 3 with
			// the total. Every tap handler reads its text, so each message carries the UniqueID
			// that is bound at the moment of the tap.
			var label_id = new Label ()
			{
				IsVisible=false
			};

			label_id.SetBinding (Label.TextProperty, "UniqueID");
			grid.Children.Add (label_id, 3, 0);

			var label_type = new Label () {
				FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
				TextColor = ConstantValue.TEXT_GRAY,
				YAlign = TextAlignment.Center,
				VerticalOptions=LayoutOptions.FillAndExpand
			};
			label_type.SetBinding (Label.TextProperty, "QuestionType");
			grid.Children.Add (label_type, 1, 0);

			var label_question_quantity = new Label () {
				Text=ConstantValue.LABEL_QUESTION_COUNT, 
				TextColor = ConstantValue.TEXT_GRAY, 
				FontSize = ConstantValue.SIZE_EXTRA_MEDIUM, 
				YAlign = TextAlignment.Center,
				VerticalOptions=LayoutOptions.CenterAndExpand 
			};

			var image_question_quantity_reduce = new Image () 
			{
				Source = "Images/icon_minius",
				Aspect = Aspect.AspectFill,
				HeightRequest = ConstantValue.ICON_HEIGHT,
				WidthRequest = ConstantValue.ICON_HEIGHT,
				VerticalOptions=LayoutOptions.Center
			};

			var image_question_quantity_increase = new Image () 
			{
				Source = "Images/icon_plus",
				Aspect = Aspect.AspectFill,
				HeightRequest = ConstantValue.ICON_HEIGHT,
				WidthRequest = ConstantValue.ICON_HEIGHT,
				VerticalOptions=LayoutOptions.Center
			};

			// Entry.Text binds two-way by default, so values that are typed or tapped in are
			// pushed back to Count as well as being sent in messages.
			var entry_question_quantity = new BorderEntry() {
				WidthRequest=60,
				HeightRequest=ConstantValue.TITLE_LINE_HEIGHT-10,
				TextColor=ConstantValue.TEXT_GRAY,
				XAlign=TextAlignment.Center
			};
			entry_question_quantity.SetBinding (Entry.TextProperty, "Count");

			var label_question_value = new Label () {
				Text=ConstantValue.LABEL_QUESTION_VALUE, 
				TextColor = ConstantValue.TEXT_GRAY, 
				FontSize = ConstantValue.SIZE_EXTRA_MEDIUM, 
				YAlign = TextAlignment.Center ,
				VerticalOptions=LayoutOptions.CenterAndExpand
			};

			var image_question_value_increase = new Image () 
			{
				Source = "Images/icon_plus",
				Aspect = Aspect.AspectFill,
				HeightRequest = ConstantValue.ICON_HEIGHT,
				WidthRequest = ConstantValue.ICON_HEIGHT,
				VerticalOptions=LayoutOptions.Center
			};

			var image_question_value_reduce = new Image () 
			{
				Source = "Images/icon_minius",
				Aspect = Aspect.AspectFill,
				HeightRequest = ConstantValue.ICON_HEIGHT,
				WidthRequest = ConstantValue.ICON_HEIGHT,
				VerticalOptions=LayoutOptions.Center
			};

			image_question_quantity_increase.GestureRecognizers.Add (new TapGestureRecognizer {
				Command = new Command (() => {
					// The new value is written to the entry first and then read back for the
					// message, so the message carries the value the entry shows. With "3" the
					// entry becomes "4" and the message is [UniqueID, "4"]. Text that is not a
					// whole number (cleared, "2.5") counts as 0, so the entry becomes "1".
					int count;
					int.TryParse(entry_question_quantity.Text, out count);
					entry_question_quantity.Text=(count+1).ToString();
					// The payload is a two-item list: index 0 is the id and index 1 is the new
					// count as text. A subscriber receives it only if it registers with this
					// sender type, this message name and List<string> as the argument type.
					MessagingCenter.Send<AddQuestionListCell,List<string>>(this,ConstantValue.MSG_CHANGE_QUESTION_COUNT,new List<string>{label_id.Text,int.Parse(entry_question_quantity.Text).ToString()});
				})
			});

			image_question_quantity_reduce.GestureRecognizers.Add(new TapGestureRecognizer {
				Command = new Command (() => {
					// The count is never decremented below zero; at 0, or with text that is not a
					// whole number, the tap changes nothing and sends no message.
					int count;
					if(int.TryParse(entry_question_quantity.Text, out count) && count>0){
						entry_question_quantity.Text=(count-1).ToString();
						MessagingCenter.Send<AddQuestionListCell,List<string>>(this,ConstantValue.MSG_CHANGE_QUESTION_COUNT,new List<string>{label_id.Text,int.Parse(entry_question_quantity.Text).ToString()});
					}
				})
			});

			var entry_question_value = new BorderEntry() {
				WidthRequest=60,
				HeightRequest=ConstantValue.TITLE_LINE_HEIGHT-10,
				TextColor=ConstantValue.TEXT_GRAY,
				XAlign=TextAlignment.Center
			};
			// This binding works the same way as the Count entry, but against Score.
			entry_question_value.SetBinding (Entry.TextProperty, "Score");

			// Both groups sit together in column 2 in the same order: a label, then minus, entry
			// and plus. Each entry is therefore flanked by its own step icons.
			grid.Children.Add (new StackLayout () 
				{
					HorizontalOptions=LayoutOptions.Start,
					VerticalOptions=LayoutOptions.CenterAndExpand,
					Orientation=StackOrientation.Horizontal,
					Spacing=ConstantValue.CONTROL_SPACING_SMALL,
					Children =  {
						label_question_quantity,
						image_question_quantity_reduce,
						entry_question_quantity,
						image_question_quantity_increase,
						label_question_value,
						image_question_value_reduce,
						entry_question_value,
						image_question_value_increase
					}
				}, 2, 0);

			// This mirrors the count increase but sends under the score message name. Blank or
			// non-integer text counts as 0, so the first tap shows "1".
			image_question_value_increase.GestureRecognizers.Add(new TapGestureRecognizer {
				Command = new Command (() => {
					int score;
					int.TryParse(entry_question_value.Text, out score);
					entry_question_value.Text=(score+1).ToString();
					MessagingCenter.Send<AddQuestionListCell,List<string>>(this,ConstantValue.MSG_CHANGE_QUESTION_SCORE,new List<string>{label_id.Text,int.Parse(entry_question_value.Text).ToString()});
				})
			});

			// Score cannot be stepped below zero. For example, "1" becomes "0" and sends [id,
			// "0"]; a further tap at "0" changes nothing and sends nothing.
			image_question_value_reduce.GestureRecognizers.Add (new TapGestureRecognizer {
				Command = new Command (() => {
					int score;
					if(int.TryParse(entry_question_value.Text, out score) && score>0){
						entry_question_value.Text=(score-1).ToString();
						MessagingCenter.Send<AddQuestionListCell,List<string>>(this,ConstantValue.MSG_CHANGE_QUESTION_SCORE,new List<string>{label_id.Text,int.Parse(entry_question_value.Text).ToString()});
					}
				})
			});

			var total_value = new Label () {
				TextColor = ConstantValue.TEXT_GRAY,
				FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
				YAlign = TextAlignment.Center ,
				VerticalOptions=LayoutOptions.FillAndExpand
			};

			// The cell only displays TotalScore and never computes it from count and score. The
			// label changes only when the bound source reports a new TotalScore.
			total_value.SetBinding (Label.TextProperty, "TotalScore");

			grid.Children.Add (total_value,3,0);

			var image_delete = new Image () 
			{
				Source = "Images/icon_delete",
				Aspect = Aspect.AspectFill,
				HeightRequest = ConstantValue.ICON_HEIGHT,
				WidthRequest = ConstantValue.ICON_HEIGHT,
				VerticalOptions=LayoutOptions.Center
			};

			// The delete message uses a plain string argument rather than a list. Subscribers must
			// register for string with this message name to receive the id.
			image_delete.GestureRecognizers.Add(new TapGestureRecognizer {Command = new Command (() => {
				MessagingCenter.Send<AddQuestionListCell,string>(this,ConstantValue.MSG_REMOVE_EXAM_QUESTION,label_id.Text);
			})});

			grid.Children.Add (image_delete,4,0);

			// Assigning View makes the grid the visible content of the row.
			View = grid;
		}
	}
}
