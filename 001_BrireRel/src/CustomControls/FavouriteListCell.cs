/*
 * Builds a list row for one favourite item: a date badge on the left, the exam name over its
 * knowledge group in the middle, and the weekday and an arrow on the right. Every label takes its
 * text by binding from the row's BindingContext, so the cell keeps no data of its own. A tap
 * flashes the row gray, then sends the bound Id through MessagingCenter under
 * MSG_NAVIGATE_TO_QUESTION_DETAIL, so a subscriber to that message can open the matching detail.
 */
using System;
using BrireRel.Helpers;
using Xamarin.Forms;

namespace BrireRel.CustomControls
{
	public class FavouriteListCell : ViewCell
	{
		/// <summary>
		/// Side length of the square date background; the month and day labels are also given a
		/// width of 40, so their centered text lines up over it.
		/// </summary>
		private const int ICON_SIZE = 40;
		public FavouriteListCell ()
		{
			Height = ConstantValue.LIST_VIEW_CELL_HEIGHT;

			// Hidden holder for the bound Id; the tap handler reads its Text, because the cell
			// keeps no other reference to the bound item.
			var id = new Label { IsVisible = false };
			var exam_name = new Label { VerticalOptions = LayoutOptions.CenterAndExpand,
				TextColor = ConstantValue.TEXT_DARK_GRAY,
				FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
				VerticalTextAlignment = TextAlignment.Center,
				HeightRequest = ConstantValue.LIST_VIEW_CELL_HEIGHT *0.5
			};

			var weekday_label = new Label { VerticalOptions = LayoutOptions.CenterAndExpand,
				TextColor = ConstantValue.TEXT_GRAY,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				FontSize = ConstantValue.SIZE_MEDIUM};

			var knowledge_group = new Label {
				FontSize = ConstantValue.SIZE_MEDIUM,
				TextColor = ConstantValue.TEXT_GRAY,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				VerticalTextAlignment = TextAlignment.Start
			};

			var lbl_month = new Label {
				TextColor = ConstantValue.TEXT_WHITE,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = ConstantValue.SIZE_SMALL
			};

			var lbl_day = new Label {
				TextColor = ConstantValue.TEXT_WHITE,
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = ConstantValue.SIZE_EXTRA_MEDIUM
			};

			var bgImg = new Image { 
				Source = "Images/date_bg",
				HeightRequest = ICON_SIZE,
				WidthRequest = ICON_SIZE,
				Aspect = Aspect.AspectFit
			};



			var arrow_img = new Image { Source = "Images/arrow_right",
				HeightRequest = 10,
				WidthRequest = 10,
				Aspect = Aspect.AspectFill,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			};

			lbl_month.SetBinding(Label.TextProperty, "ReleaseMonth");
			lbl_day.SetBinding(Label.TextProperty, "ReleaseDay");
			exam_name.SetBinding(Label.TextProperty, "ExamName");
			weekday_label.SetBinding(Label.TextProperty, "ReleaseWeekday");
			knowledge_group.SetBinding(Label.TextProperty, "KnowledgeGroup");
			id.SetBinding(Label.TextProperty, "Id");
			var grid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = ConstantValue.LIST_VIEW_CELL_HEIGHT,
				BackgroundColor = Color.White,
				Padding = new Thickness(ConstantValue.PADDING_VALUE_SMALL, 0 , ConstantValue.PADDING_VALUE_SMALL, 0),
				RowSpacing = 0
			};
			// Two equal rows: the exam name sits above the knowledge group, while the date,
			// weekday and arrow span both rows.
			grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });
			grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });

			// The star weights sum to 10, so the columns take 15%, 55%, 25% and 5% of the width
			// left after padding; for example, a 400-wide inner row gives 60, 220, 100 and 20.
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1.5, GridUnitType.Star) });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (5.5, GridUnitType.Star) });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (2.5, GridUnitType.Star) });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.5, GridUnitType.Star) });
			var date_layout = new RelativeLayout { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start };

			date_layout.Children.Add (bgImg, 
				Constraint.RelativeToParent ((parent) => {
					return parent.X;
				}),
				Constraint.RelativeToParent ((parent) => {
					return parent.Y;
				}));

			// The month fills the top 12 units of the 40-unit badge, and the day below starts at
			// 14 and is 28 tall, ending at 42, so the two labels do not overlap.
			date_layout.Children.Add (lbl_month, 
				Constraint.RelativeToParent ((parent) => {
					return parent.X;
				}),
				Constraint.RelativeToParent ((parent) => {
					return parent.Y;
				}),
				Constraint.Constant (40),
				Constraint.Constant (12)
			);

			date_layout.Children.Add (lbl_day, 
				Constraint.RelativeToParent ((parent) => {
					return parent.X;
				}),
				Constraint.RelativeToParent ((parent) => {
					return parent.Y + 14;
				}),
				Constraint.Constant (40),
				Constraint.Constant (28)
			);

			grid.Children.Add(date_layout, 0, 0);
			Grid.SetRowSpan(date_layout, 2);
			grid.Children.Add(exam_name, 1, 0);
			grid.Children.Add(knowledge_group, 1, 1);
			grid.Children.Add(weekday_label, 2, 0);
			Grid.SetRowSpan(weekday_label, 2);
			grid.Children.Add(arrow_img, 3, 0);
			// Shares the arrow's cell; since the label is invisible, it takes no room there.
			grid.Children.Add(id, 3, 0);
			Grid.SetRowSpan(arrow_img, 2);

			var tap = new TapGestureRecognizer();
			// The handler is async so the gray highlight stays visible for the delay before the
			// color resets; the message is sent only after that, with the Id in a one-element
			// string array.
			tap.Tapped += async (sender, e) => {
				grid.BackgroundColor = ConstantValue.BG_LIGHT_GRAY;
				await System.Threading.Tasks.Task.Delay(ConstantValue.TASK_DELAY_MILLISECOND);
				grid.BackgroundColor = ConstantValue.BG_WHITE;
				MessagingCenter.Send(this, ConstantValue.MSG_NAVIGATE_TO_QUESTION_DETAIL, new[]{id.Text});
			};

			grid.GestureRecognizers.Add(tap);

			View = grid;
		}

	}
}
