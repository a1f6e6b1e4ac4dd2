/*
 * Builds the bottom navigation bar for question pages. It is a dark-gray grid with a back area on
 * the left, a next area on the right, and, depending on two flags, an answer-sheet label or a
 * completion button in the middle. The constructor creates the child views the flags call for.
 * BuildControls then attaches tap handlers and places the views, so it needs the constructed
 * views. Tapped areas dim briefly before raising their event, which passes the label or button as
 * sender and null event args.
 */
using BrireRel.Helpers;
using BrireRel.ViewModels;
using Xamarin.Forms;
using System;

namespace BrireRel.CustomControls
{
	public class QuestionNavbar
	{
		Image _image_back;
		Image _image_next;
		Label _label_back;
		Label _label_next;
		Label _label_answersheet;
		Button _button_complete;
		StackLayout _rightLayout;
		StackLayout _leftLayout;

		public event EventHandler RightClick;
		public event EventHandler LeftClick;
		public event EventHandler AnswerSheetClick;
		public event EventHandler CompleteClick;

		/// <summary>
		/// Both flags are read again in BuildControls. Switching one on after construction leaves
		/// its view null, so set them through the constructor.
		/// </summary>
		public bool ButtonVisible { get; set; }
		public bool AnswerSheetVisible { get; set; }
		/// <summary>
		/// The button's text comes from the constructor argument, so changing this property later
		/// does not relabel the button.
		/// </summary>
		public string ButtonText { get; set; }
		public View BuildControls()
		{
			TapGestureRecognizer tapRecognizer_rightlayout = new TapGestureRecognizer ();
			// The area drops to 0.6 opacity for the configured delay as tap feedback. The event is
			// raised only after the opacity is restored, so handlers run after the flash.
			tapRecognizer_rightlayout.Tapped += async (sender, e) => {
				_rightLayout.Opacity = 0.6;
				await System.Threading.Tasks.Task.Delay(ConstantValue.TASK_DELAY_MILLISECOND);
				_rightLayout.Opacity = 1.0;
				if (RightClick != null) {
					// The sender is the label inside the layout, not the layout, and the args are
					// null, so handlers must not use e.
					RightClick (_label_next, null);
				}
			};
			_rightLayout.GestureRecognizers.Add (tapRecognizer_rightlayout);

			TapGestureRecognizer tapRecognizer_leftlayout = new TapGestureRecognizer ();
			tapRecognizer_leftlayout.Tapped += async (sender, e) => {
				_leftLayout.Opacity = 0.6;
				await System.Threading.Tasks.Task.Delay(ConstantValue.TASK_DELAY_MILLISECOND);
				_leftLayout.Opacity = 1.0;
				if (LeftClick != null) {
					LeftClick (_label_back, null);
				}
			};
			_leftLayout.GestureRecognizers.Add (tapRecognizer_leftlayout);

			// The recognizer is attached only when the label exists, because the constructor
			// leaves it null otherwise.
			if (AnswerSheetVisible) {
				TapGestureRecognizer tapRecognizer_label_ayswersheet = new TapGestureRecognizer ();
				tapRecognizer_label_ayswersheet.Tapped += async (sender, e) => {
					_label_answersheet.Opacity = 0.6;
					await System.Threading.Tasks.Task.Delay(ConstantValue.TASK_DELAY_MILLISECOND);
					_label_answersheet.Opacity = 1.0;
					if (AnswerSheetClick != null) {
						AnswerSheetClick (_label_answersheet, null);
					}
				};
				_label_answersheet.GestureRecognizers.Add (tapRecognizer_label_ayswersheet);
			}

			if (ButtonVisible) {
				// Unlike the tap areas, the button raises its event at once, without a dimming
				// delay.
				_button_complete.Clicked += delegate {
					if (CompleteClick != null) {
						CompleteClick (_button_complete, null);
					}
				};
			}

			Grid bottomGrid = new Grid () {
				Padding = new Thickness (ConstantValue.PADDING_VALUE, 0, ConstantValue.PADDING_VALUE, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
				HeightRequest = ConstantValue.NAV_BAR_HEIGHT,
				BackgroundColor = ConstantValue.BG_DARK_GRAY
			};

			// Star widths of 1, 2 and 1 give the middle column half the width left after padding.
			// For example, 300 units split as 75, 150 and 75.
			bottomGrid.ColumnDefinitions.Add (new ColumnDefinition () { 
				Width = new GridLength (1, GridUnitType.Star)
			});

			bottomGrid.ColumnDefinitions.Add (new ColumnDefinition () { 
				Width = new GridLength (2, GridUnitType.Star)
			});

			bottomGrid.ColumnDefinitions.Add (new ColumnDefinition () { 
				Width = new GridLength (1, GridUnitType.Star)
			});

			bottomGrid.Children.Add (_leftLayout, 0, 0);
			bottomGrid.Children.Add (_rightLayout, 2, 0);

			// The button and the answer-sheet label both go into the middle cell, so with both
			// flags set they share it.
			if (ButtonVisible) {
				bottomGrid.Children.Add (_button_complete, 1, 0);
			}

			if (AnswerSheetVisible) {
				bottomGrid.Children.Add (_label_answersheet, 1, 0);
			}

			return bottomGrid;
		}


		/// <summary>
		/// With the default empty buttonText, a visible button shows no text.
		/// </summary>
		public QuestionNavbar (bool answersheetVisible, bool buttonVisible, string buttonText = "")
		{
			ButtonVisible = buttonVisible;
			ButtonText = buttonText;
			AnswerSheetVisible = answersheetVisible;

			_image_back = new Image () { 
				Source = "Images/arrow_back", 
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.Start,
			};

			_image_next = new Image () { 
				Source = "Images/arrow_next", 
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.End
			};

			_label_back = new Label () { 
				FontSize = ConstantValue.SIZE_MEDIUM,
				Text = ConstantValue.LABEL_PREVIOUS_QUESTION,
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};

			_label_next = new Label () { 
				FontSize = ConstantValue.SIZE_MEDIUM,
				Text = ConstantValue.LABEL_NEXT_QUESTION,
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};

			_leftLayout = new StackLayout () { 
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.CenterAndExpand, 
				Orientation = StackOrientation.Horizontal,
				HeightRequest = ConstantValue.NAV_BAR_HEIGHT
			};
			_leftLayout.Children.Add (_image_back);
			_leftLayout.Children.Add (_label_back);

			_rightLayout = new StackLayout () { 
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.EndAndExpand, 
				VerticalOptions = LayoutOptions.CenterAndExpand ,
				HeightRequest = ConstantValue.NAV_BAR_HEIGHT
			};
			_rightLayout.Children.Add (_label_next);
			_rightLayout.Children.Add (_image_next);

			if (AnswerSheetVisible) {
				_label_answersheet = new Label () { 
					FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
					Text = ConstantValue.LABEL_MY_ANSWER_SHEET,
					TextColor = Color.White,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand
				};
			}

			if (ButtonVisible) {
				_button_complete = new Button () { 
					Text = buttonText,
					Style = (Style)Application.Current.Resources [ConstantValue.THEME_BUTTON_STYLE],
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					WidthRequest = ConstantValue.ENTRY_WIDTH / 2 ,
					HeightRequest = ConstantValue.ENTRY_HEIGHT,
					FontSize = ConstantValue.SIZE_MEDIUM
				};
			}
		}
	}
}
