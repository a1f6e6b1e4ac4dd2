using System;
using Xamarin.Forms;
using BrireRel.Helpers;
using BrireRel.Model;
using BrireRel.Pages;
using BrireRel.ViewModels;

namespace BrireRel.CustomControls
{
	public class SquareAnswerListView
	{
		INavigation _navigation;

		public int Width { get; set; }
		public int Height { get; set; }
		public string ImageSource { get; set; }
		public string SelectedImageSource { get; set; }
		public int Count { get; set; }
		public Question[] Questions { get; set; }
		public bool HasResult { get; set; }
		public QuestionViewModel ViewModel{ get; set; }
		public EnumExamType ExamType { get; set; }

		/// <summary>
		/// Parsing is case-sensitive and throws on a null or unknown type name. Only the two
		/// subjective types return true.
		/// </summary>
		private bool IsSubjectiveQuestion(string questionType){
			if((EnumQuestionType)Enum.Parse(typeof(EnumQuestionType), questionType) == EnumQuestionType.填空
				|| (EnumQuestionType)Enum.Parse(typeof(EnumQuestionType), questionType) == EnumQuestionType.问答){
				return true;
			}
			return false;
		}

		public SquareAnswerListView (QuestionViewModel viewMode,Question[] questions, string imageSource, string selectedImageSource, int width, int height, INavigation navigation, bool hasResult = false)
		{
			ViewModel = viewMode;
			Questions = questions;
			// A null array throws here. Count is fixed at construction and does not follow a later
			// change to Questions.
			Count = questions.Length;
			ImageSource = imageSource;
			SelectedImageSource = selectedImageSource;
			Width = width;
			Height = height;
			_navigation = navigation;
			HasResult = hasResult;
		}

		/// <summary>
		/// A square per question, numbered from 1, as many a row as the screen holds. On the answer
		/// sheet answered questions get SelectedImageSource and a tap returns to that question on
		/// the exam page; with a result, full marks get ImageSource, others SelectedImageSource, and a
		/// tap opens the question's result detail.
		/// </summary>
		public View BuildView ()
		{
			var spacing = ConstantValue.PADDING_VALUE_SMALL;
			// E.g. 36-wide squares on a 360-wide screen: (360 - 30 + 8) / (36 + 8) = 7 a row.
			var columns = Math.Max (1, (int)((Utility.ScreenWidth - 2 * ConstantValue.PADDING_VALUE + spacing) / (Width + spacing)));
			var grid = new Grid {
				HorizontalOptions = LayoutOptions.Start,
				Padding = new Thickness (ConstantValue.PADDING_VALUE, ConstantValue.PADDING_VALUE_SMALL),
				RowSpacing = spacing,
				ColumnSpacing = spacing
			};
			for (var c = 0; c < columns; c++)
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (Width) });
			for (var r = 0; r < (Count + columns - 1) / columns; r++)
				grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (Height) });

			for (var i = 0; i < Count; i++) {
				var question = Questions [i];
				var text = (i + 1).ToString ();
				bool marked;
				if (HasResult) {
					marked = question.Score >= question.SValue;
					// Subjective answers are marked by points, so their larger square shows them.
					if (IsSubjectiveQuestion (question.QuestionType))
						text += "\n" + question.Score + "分";
				} else {
					marked = ViewModel.AnsweredQuestion (question);
				}

				var square = new RelativeLayout { WidthRequest = Width, HeightRequest = Height };
				square.Children.Add (new Image {
					Source = HasResult ? (marked ? ImageSource : SelectedImageSource) : (marked ? SelectedImageSource : ImageSource),
					Aspect = Aspect.Fill
				}, Constraint.Constant (0), Constraint.Constant (0), Constraint.Constant (Width), Constraint.Constant (Height));
				square.Children.Add (new Label {
					Text = text,
					TextColor = HasResult || marked ? ConstantValue.TEXT_WHITE : ConstantValue.TEXT_GRAY,
					FontSize = ConstantValue.SIZE_MEDIUM,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center
				}, Constraint.Constant (0), Constraint.Constant (0), Constraint.Constant (Width), Constraint.Constant (Height));

				var tap = new TapGestureRecognizer ();
				tap.Tapped += async (sender, e) => {
					if (HasResult) {
						ViewModel.CurrentCount = Array.FindIndex (ViewModel.Questions, q => q.ID == question.ID);
						await _navigation.PushAsync (new ExamResultDetailPage (ViewModel));
					} else {
						// The exam page under the sheet (one question or the answer card) moves to it.
						MessagingCenter.Send (this, ConstantValue.MSG_QUESTION_ANSWER_DETAIL_ID, question);
						MessagingCenter.Send (this, ConstantValue.MSG_QUESTION_ANSWER_CARD_ID, question);
						await _navigation.PopAsync ();
					}
				};
				square.GestureRecognizers.Add (tap);
				grid.Children.Add (square, i % columns, i / columns);
			}
			return grid;
		}
	}
}
