/*
 * Builds one list row for an exam answer card in code: a date badge, the exam name with a second
 * text line, and edit and submit buttons, all filled by bindings to the row's item. The buttons do
 * no work on the item themselves. Each one publishes its own MessagingCenter message carrying the
 * row's Id, which it reads from a hidden label. Whichever page has subscribed handles the request.
 * Both buttons take their visibility from the item's Status, passed through
 * AnswerCardStatusConverter.
 */
using Autofac;

using ExifLib;
using BrireRel.Helpers;
using BrireRel.Model;
using BrireRel.ViewModels;

using Xamarin.Forms;
using BrireRel.Pages;
using BrireRel.CustomControls;

namespace BrireRel
{
	public class ExamNewListCell: ViewCell
	{
		/// <summary>
		/// Side length of the date image, and also the width given to the two labels laid over it,
		/// so their text stays inside the badge.
		/// </summary>
		const int ICON_SIZE = 40;

		public ExamNewListCell ()
		{
			
			InitializeComponent ();
		}

		void InitializeComponent ()
		{
			
			// Sets the cell height to the same constant the grid requests below.
			base.Height = ConstantValue.LIST_VIEW_CELL_HEIGHT;
			var lblExamName = new Label { 
				VerticalOptions = LayoutOptions.End,
				TextColor = ConstantValue.TEXT_DARK_GRAY,
				FontSize = ConstantValue.SIZE_EXTRA_MEDIUM
			};
			var lblExamRate = new Label { 
				VerticalOptions = LayoutOptions.Start, 
				TextColor = ConstantValue.TEXT_GRAY,
				FontSize = ConstantValue.SIZE_MEDIUM
			};
			var btnEdit = new Button {
				VerticalOptions = LayoutOptions.Center,
				TextColor = ConstantValue.TEXT_WHITE,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				FontSize = ConstantValue.SIZE_MEDIUM,
				BackgroundColor = ConstantValue.THEME_COLOR,
				Text = ConstantValue.LABEL_ANSWERCARD_EDIT,
				WidthRequest = ConstantValue.BUTTON_WIDTH_SMALL,
				HeightRequest = ConstantValue.BUTTON_HEIGHT_SMALL

			};
			var btnSubmit = new Button {
				VerticalOptions = LayoutOptions.Center,
				TextColor = ConstantValue.TEXT_WHITE,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				FontSize = ConstantValue.SIZE_MEDIUM,
				Text = ConstantValue.LABEL_ANSWERCARD_SUBMIT,
				BackgroundColor = ConstantValue.THEME_COLOR,
				WidthRequest = ConstantValue.BUTTON_WIDTH_SMALL,
				HeightRequest = ConstantValue.BUTTON_HEIGHT_SMALL
			};
			// Both buttons use the same binding and converter, so for a given Status they are
			// shown or hidden together.
			btnEdit.SetBinding (Button.IsVisibleProperty, "Status", BindingMode.Default, new AnswerCardStatusConverter());
			btnSubmit.SetBinding (Button.IsVisibleProperty, "Status", BindingMode.Default, new AnswerCardStatusConverter());

			var __dayLabel = new Label () {
				TextColor = ConstantValue.TEXT_WHITE,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = ConstantValue.SIZE_SMALL
			};
			var __monthLabel = new Label () {
				TextColor = ConstantValue.TEXT_WHITE,
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = ConstantValue.SIZE_EXTRA_MEDIUM
			};
			Image dateIcon =  new Image
			{
				Source = "Images/date_bg",
				HeightRequest =ICON_SIZE,
				WidthRequest =ICON_SIZE,
				Aspect = Aspect.AspectFit
			};
			// This label is never shown. It holds the bound Id so the click handlers read the
			// value current at click time rather than one captured when the cell was built.
			var lblExamId = new Label(){ IsVisible = false};

			// The Id travels as a one-element string array, and subscribers read arg[0].
			btnEdit.Clicked += (sender, e) => {
				MessagingCenter.Send<ExamNewListCell,string[]>(this,ConstantValue.MSG_EDIT_ANSWERCARD,new string[]{ lblExamId.Text });
			};
			btnSubmit.Clicked += (sender, e) => {
				MessagingCenter.Send<ExamNewListCell,string[]>(this,ConstantValue.MSG_SUBMIT_ANSWERCARD,new string[]{ lblExamId.Text });
			};

			__dayLabel.SetBinding (Label.TextProperty, "Month");
			__monthLabel.SetBinding (Label.TextProperty, "Day");
			lblExamName.SetBinding (Label.TextProperty, "Name");
			lblExamRate.SetBinding (Label.TextProperty, "WeekDayInChinese");
			lblExamId.SetBinding (Label.TextProperty, "Id");

			var grid = new Grid {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = ConstantValue.LIST_VIEW_CELL_HEIGHT,
				BackgroundColor = Color.White,
				Padding = new Thickness(ConstantValue.PADDING_VALUE_SMALL,0,ConstantValue.PADDING_VALUE_SMALL,0),
				RowSpacing = 0
			};
			grid.RowDefinitions.Add (new RowDefinition () {
				Height = new GridLength (1, GridUnitType.Star)
			});
			grid.RowDefinitions.Add (new RowDefinition () {
				Height = new GridLength (1, GridUnitType.Star)
			});
			// The two star columns share whatever the two 50-unit button columns leave, in a 1.5
			// to 4.5 ratio. For example, if 300 units remain, the date column gets 75 and the text
			// column 225.
			grid.ColumnDefinitions.Add (new ColumnDefinition () {
				Width = new GridLength (1.5, GridUnitType.Star)
			});
			grid.ColumnDefinitions.Add (new ColumnDefinition () {
				Width = new GridLength (4.5, GridUnitType.Star)
			});
			grid.ColumnDefinitions.Add (new ColumnDefinition () {
				Width = new GridLength (50, GridUnitType.Absolute)
			});
			grid.ColumnDefinitions.Add (new ColumnDefinition () {
				Width = new GridLength (50, GridUnitType.Absolute)
			});
			// The image and both labels are pinned to the same origin, so the labels sit on top of
			// the image. The upper label is 12 high and the lower one starts 14 down with a height
			// of 28, leaving a 2-unit gap.
			grid.Children.Add (new RelativeLayout () {
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start,
				Children = { 
					{ dateIcon , 
						Constraint.RelativeToParent((parent) => {
							return parent.X; }), 
						Constraint.RelativeToParent((parent) => {
							return parent.Y; }) ,
						null,
						null
					},
					{ __dayLabel , 
						Constraint.RelativeToParent((parent) => {
							return parent.X; }), 
						Constraint.RelativeToParent((parent) => {
							return parent.Y; }) ,
						Constraint.Constant(ICON_SIZE),
						Constraint.Constant(12)
					},
					{ __monthLabel, 
						Constraint.RelativeToParent((parent) => {
							return parent.X; }), 
						Constraint.RelativeToParent((parent) => {
							return parent.Y + 14; }),
						Constraint.Constant(ICON_SIZE),
						Constraint.Constant(28)
					}
				}
			}, 0, 0);
			// Children[Count - 1] is the child just added, so each SetRowSpan call applies to the
			// view added on the line before it and must stay directly after that Add.
			Grid.SetRowSpan (grid.Children [grid.Children.Count - 1], 2);
			grid.Children.Add (lblExamName, 1, 0);
			grid.Children.Add (lblExamRate, 1, 1);
			grid.Children.Add (btnEdit, 2, 0);
			Grid.SetRowSpan (grid.Children [grid.Children.Count - 1], 2);
			grid.Children.Add (btnSubmit, 3, 0);
			Grid.SetRowSpan (grid.Children [grid.Children.Count - 1], 2);
			// The hidden Id label shares the submit button's cell, and because it is invisible it
			// takes no space there.
			grid.Children.Add (lblExamId, 3, 0);
			View = grid;
		}
	}
}
