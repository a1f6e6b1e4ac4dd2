/*
 * Builds a read-only answer sheet for an exam. Each exam group in the view model gets a section of
 * square markers for the questions of its type, and a submit button goes below them. Submitting
 * asks for confirmation only when some questions are unanswered, then calls
 * ExecuteSaveTimeCommand. Everything sits in a scroll view placed under the navigation bar.
 */
using System;
using BrireRel.Helpers;
using Xamarin.Forms;
using BrireRel.ViewModels;
using System.Linq;
using BrireRel.Model;
using BrireRel.CustomControls;
using BrireRel.CustomControls.CustomConverter;

namespace BrireRel.Pages
{
	public class AnswerSheetPage : BaseContentPage
	{
		private QuestionViewModel _viewModel;
		private StackLayout stackLayout;

		public AnswerSheetPage(QuestionViewModel viewModel)
		{
			_viewModel = viewModel;
			this.BindingContext = _viewModel;

			InitializeNavbar(_viewModel.ExamName);
			InitializePopup ();
			InitializeComponents ();
		}
		/// <summary>
		/// Called last in the constructor. It adds to the inherited _page_layout and then sets the
		/// inherited _popupLayout as the page content.
		/// </summary>
		void InitializeComponents()
		{
			stackLayout = new StackLayout 
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand,
				Spacing = 10,
				Padding = new Thickness(0, 0, 0, ConstantValue.PADDING_VALUE),
			};

			foreach (var examGroup in _viewModel.ExamGroups) {
				// Enum.Parse throws if the group's QuestionType string matches no EnumQuestionType
				// name. Two groups with the same type would build the same section twice.
				var request = (EnumQuestionType)Enum.Parse (typeof(EnumQuestionType), examGroup.QuestionType);
				BuildList (request);
			}

			var button_submit = new Button { Text = ConstantValue.LABEL_SUBMIT_EXAM,
				Style = (Style)Application.Current.Resources [ConstantValue.THEME_BUTTON_STYLE],
				WidthRequest = Utility.ScreenWidth*0.5,
				HorizontalOptions = LayoutOptions.Center,
			};
			button_submit.SetBinding (IsVisibleProperty, QuestionViewModel.IsSubmittedPropertyName, BindingMode.Default, new SubmitExamValueConverter ());
			button_submit.Clicked += async (object sender, EventArgs e) => {
				// Disabling stops repeated taps from starting a second save while the alert or
				// save is awaited.
				button_submit.IsEnabled = false;

				if(_viewModel.NotAnsweredQuestions() > 0)
				{
					if(await DisplayAlert(ConstantValue.LABEL_SUBMIT_EXAM, ConstantValue.LABEL_SUBMIT_EXAM_NOTIFICATION, ConstantValue.LABEL_CONFIRM, ConstantValue.LABEL_CANCEL))
					{
						await _viewModel.ExecuteSaveTimeCommand();
					}
				}
				else
				{
					await _viewModel.ExecuteSaveTimeCommand();
				}
				// Re-enabled after every path, including when the user cancels the alert.
				button_submit.IsEnabled = true;
			};
			stackLayout.Children.Add (button_submit);

			// Places the scroll view at y = NAV_BAR_HEIGHT with the parent's full width and its
			// height minus the bar, so the two do not overlap.
			_page_layout.Children.Add(new ScrollView{ Content = stackLayout, Orientation = ScrollOrientation.Vertical},
				Constraint.Constant(0),
				Constraint.Constant(ConstantValue.NAV_BAR_HEIGHT),
				Constraint.RelativeToParent((parent) => {
					return parent.Width;
				}),
				Constraint.RelativeToParent((parent) => {
					return parent.Height - ConstantValue.NAV_BAR_HEIGHT;
				}));

			this.Content = _popupLayout;
		}
		void BuildList(EnumQuestionType questionType)
		{
			// Matches by the enum's name string. The query is deferred, so Count() and ToArray()
			// each enumerate it.
			var questions = _viewModel.Questions.Where (q => q.QuestionType == questionType.ToString());
			// Types with no questions get no header, line or grid.
			if(questions.Count() > 0)
			{
				var answerSheet = new SquareAnswerListView(_viewModel,
					questions.ToArray(),
					"Images/rectangle_gray",
					"Images/rectangle_blue",
					36,
					36, Navigation, false);

				stackLayout.Children.Add(new StackLayout{ 
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Start,
					Padding = new Thickness(ConstantValue.PADDING_VALUE, 0, 0,0),
					Children = {
						new Label{ 
								Text = questionType.ToString(),
								TextColor = ConstantValue.TEXT_GRAY,
								HeightRequest = ConstantValue.TITLE_LINE_HEIGHT,
								VerticalTextAlignment = TextAlignment.Center,
								FontSize = ConstantValue.SIZE_EXTRA_MEDIUM
						}
					}});

				stackLayout.Children.Add(Utility.DrawLine(ConstantValue.GRAY_LINE, Utility.ScreenWidth, 1));
				stackLayout.Children.Add(answerSheet.BuildView());
			}
		}
	}
}
