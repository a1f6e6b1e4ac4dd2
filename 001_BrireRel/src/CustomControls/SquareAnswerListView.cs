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
	}
}
