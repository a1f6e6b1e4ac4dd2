/*
 * Shows the answer cards for one subject as rows of ExamNewListCell, with an add button in the nav
 * bar, and carries out the edit and submit requests those rows publish. The constructor sets
 * SubjectId on the view model before binding the page to it and subscribing to the messages. Each
 * time the page appears, the exam list is reloaded in the background. Leaving through either back
 * path unsubscribes both messages.
 */
using System;
using System.Threading.Tasks;
using OxyPlot.Xamarin.Forms;
using Xamarin.Forms;
using BrireRel.ViewModels;
using BrireRel.Helpers;
using Autofac;
using BrireRel.Model;
using Toasts.Forms.Plugin.Abstractions;

namespace BrireRel.Pages
{
	public class CreateAnswerCardListPage: BaseContentPage
	{
		/// <summary>
		/// The page keeps one view model for its whole life; the list binding, both message
		/// handlers and the add button all go through it.
		/// </summary>
		CreateAnswerCardListViewModel _viewMode;

		public CreateAnswerCardListPage (string subjectId)
		{
			using (var scope = AppContainer.Container.BeginLifetimeScope()) {
				_viewMode = AppContainer.Container.Resolve<CreateAnswerCardListViewModel> ();
			}
			_viewMode.SubjectId = subjectId;
			this.BindingContext = _viewMode;
			InitializeNavbar (ConstantValue.LABEL_ANSWERCARD);
			InitializeComponents ();
			RegisterMessage ();
		}

		protected override void RegisterMessage ()
		{
			base.RegisterMessage ();
			// Edit looks up the exam by the Id string the cell sent and opens CreateAnswerCardPage
			// on it with animation.
			MessagingCenter.Subscribe<ExamNewListCell, string[]> (this, ConstantValue.MSG_EDIT_ANSWERCARD, async (sender, arg) => {;
				await Navigation.PushAsync (new CreateAnswerCardPage(_viewMode.GetOneExam(arg[0])),true);
			});
			MessagingCenter.Subscribe<ExamNewListCell, string[]> (this, ConstantValue.MSG_SUBMIT_ANSWERCARD, async (sender, arg) => {
				// Submit hands the Id straight to SendExamToTeacher and awaits it inside the
				// handler.
				await _viewMode.SendExamToTeacher(arg[0]);	
			});
		}
		void InitializeComponents ()
		{
			// Each row is built from ExamNewListCell, so its bindings resolve against the items of
			// the collection bound on the next line.
			var lblDate = new ListView {
				ItemTemplate = new DataTemplate(typeof(ExamNewListCell)),
				HasUnevenRows = true,
				RowHeight = ConstantValue.LIST_VIEW_CELL_HEIGHT,
			};
			lblDate.SetBinding (ListView.ItemsSourceProperty, CreateAnswerCardListViewModel.ExamNewListPropertyName);
			var btnAdd = new Button {
				Text = ConstantValue.LABEL_ANSWERCARD_ADD,
				WidthRequest = ConstantValue.BUTTON_WIDTH_SMALL,
				HeightRequest = ConstantValue.BUTTON_HEIGHT_SMALL,
				BackgroundColor = ConstantValue.THEME_COLOR,
				TextColor = ConstantValue.TEXT_WHITE,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End,
				FontSize = ConstantValue.SIZE_MEDIUM
			};
			btnAdd.Clicked += async (sender, e) => {
				// The new ExamNew carries only the subject. int.Parse turns "12" into 12 and
				// throws FormatException if SubjectId is not an integer string.
				await this.Navigation.PushAsync (new CreateAnswerCardPage (new ExamNew(){ SubjectId  = int.Parse(_viewMode.SubjectId)}),true);
			};
			_baseNavbar.Children.Add (btnAdd, 2, 0);
			// The list fills the page below the nav bar, starting at NAV_BAR_HEIGHT and reduced in
			// height by the same amount. On an 800-high page with a 64-unit bar, it gets 736.
			_page_layout.Children.Add (lblDate,
				Constraint.Constant (0f),
				Constraint.Constant (ConstantValue.NAV_BAR_HEIGHT),
				Constraint.RelativeToParent ((parent) => {
					return parent.Width; }),
				Constraint.RelativeToParent ((parent) => {
					return parent.Height - ConstantValue.NAV_BAR_HEIGHT; })
			);
			this.Content = _page_layout;
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			// LoadExams runs on a background task that is not awaited, so the page shows before
			// the list is filled. Because this runs on every appearance, the list is also
			// refreshed after returning from CreateAnswerCardPage.
			Task.Factory.StartNew (async() => await _viewMode.LoadExams());
		}
		protected override void BackTap_Tapped (object sender, EventArgs e)
		{
			UnregisterMessage ();
			base.BackTap_Tapped (sender, e);
		}
		protected override bool OnBackButtonPressed ()
		{
			UnregisterMessage ();
			return base.OnBackButtonPressed ();
		}
		// Both subscriptions from RegisterMessage are dropped before leaving (back tapped or the
		// hardware back), so a left page no longer handles cell buttons (a second 提交).
		void UnregisterMessage ()
		{
			MessagingCenter.Unsubscribe<ExamNewListCell, string[]> (this, ConstantValue.MSG_EDIT_ANSWERCARD);
			MessagingCenter.Unsubscribe<ExamNewListCell, string[]> (this, ConstantValue.MSG_SUBMIT_ANSWERCARD);
		}
	}
}
