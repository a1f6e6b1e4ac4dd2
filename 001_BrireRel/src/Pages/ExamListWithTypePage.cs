/*
 * Shows a grouped list of exams filtered by a status and a type, loads more as the user scrolls,
 * and opens the exam a cell chooses. The constructor resolves the view model, sets its filter,
 * builds the navbar, popup and list, then starts the first GetExams in the background. Scrolling
 * to the last loaded exam fetches the next batch. While the page is shown, a cell's redirect
 * message loads that exam's questions and picks a page by status and type, and a submitted-exam
 * message clears the list and reloads it from the start.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using BrireRel.CustomControls;
using BrireRel.Helpers;
using BrireRel.Model;
using BrireRel.ViewModels;
using Toasts.Forms.Plugin.Abstractions;
using Xamarin.Forms;
namespace BrireRel.Pages
{
    public class ExamListWithTypePage : BaseContentPage
    {
        ExamListWithTypeViewModel _viewMode;
        StackLayout _subjectLayout;
        ListView _examList;
        public ExamListWithTypePage(string status,string type,string title)
        {
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                // Resolved from AppContainer.Container rather than from scope, so disposing the
                // scope at the end of the block does not dispose the view model.
                _viewMode = AppContainer.Container.Resolve<ExamListWithTypeViewModel>();
                // Type and status are set before the first GetExams below, so even the first fetch
                // is filtered.
                _viewMode.ExamType = type;
                _viewMode.ExamStatus = status;
            }
            this.BindingContext = _viewMode;
            InitializeNavbar(title);
            InitializePopup();
            InitializeComponents();
            RegisterMessage();
            // The constructor returns before any exams arrive; the ListView shows them through its
            // ItemsSource binding.
            Task.Factory.StartNew(async () =>
            {
                await _viewMode.GetExams();
            });
        }
        protected override void RegisterMessage()
        {
            base.RegisterMessage();
        }
        private void InitializeComponents()
        {
            _subjectLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            _examList = new ListView
            {
                ItemTemplate = new DataTemplate(typeof(ExamListCell)),
                IsGroupingEnabled = true,
                GroupDisplayBinding = new Binding("MonthValue"),
                GroupHeaderTemplate = new DataTemplate(typeof(ExamListHeader)),
                HasUnevenRows = true,
                RowHeight = ConstantValue.LIST_VIEW_CELL_HEIGHT,
                SeparatorVisibility = SeparatorVisibility.None
            };

            _examList.SetBinding(ListView.ItemsSourceProperty, new Binding(SubjectViewModel.ExamsPropertyName));

            _examList.ItemAppearing += async (sender, e) => {
                // No fetch while one is running, after the last batch has loaded, or before any
                // exam is loaded.
                if (_viewMode.IsLoading || _viewMode.IsLoadedAllItems || _viewMode.ExamItemList.Count == 0) return;
               
                // Only the last loaded exam, matched by Id, triggers the next batch. With 20 exams
                // loaded, showing the 20th fetches more. Group headers are not Exam and are
                // ignored.
                if (e.Item is Exam && ((Exam)e.Item).Id == _viewMode.ExamItemList[_viewMode.ExamItemList.Count - 1].Id)
                {
                    await _viewMode.GetExams();
                }

            };

            // The list joins the layout later, on the main thread, after the constructor has
            // returned.
            Task.Factory.StartNew(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    _subjectLayout.Children.Add(_examList);
                });
            });

            // Placed under the navbar: y is NAV_BAR_HEIGHT, the width is the parent's, and the
            // height is the parent's minus NAV_BAR_HEIGHT.
            _page_layout.Children.Add(_subjectLayout, Constraint.Constant(0), Constraint.Constant(ConstantValue.NAV_BAR_HEIGHT), Constraint.RelativeToParent((parent) =>
            {
                return parent.Width;
            }), Constraint.RelativeToParent((parent) => { return parent.Height - ConstantValue.NAV_BAR_HEIGHT; }));
            this.Content = _popupLayout;
        }

        protected override void BackTap_Tapped(object sender, EventArgs e)
        {
            MessagingCenter.Unsubscribe<QuestionViewModel, string>(this, ConstantValue.MSG_EXAM_SUBMITTED);
            base.BackTap_Tapped(sender, e);
        }
        protected override void OnDisappearing()
        {
            // Only the redirect handler is dropped here. The submitted-exam handler stays while an
            // exam page covers this one, so the list reloads when that exam is submitted. Going
            // back drops it.
            MessagingCenter.Unsubscribe<ExamListCell, string[]>(this, ConstantValue.MSG_REDIRECT_EXAM);
            base.OnDisappearing();
        }
        protected override void OnAppearing()
        {
            // Dropped first: the page appears again after each exam, and two handlers would
            // reload the list twice.
            MessagingCenter.Unsubscribe<QuestionViewModel, string>(this, ConstantValue.MSG_EXAM_SUBMITTED);
            MessagingCenter.Subscribe<QuestionViewModel, string>(this, ConstantValue.MSG_EXAM_SUBMITTED, (sender, data) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Both collections are emptied so the reload starts again from the first
                    // batch.
                    _viewMode.ExamGroups.Clear();
                    _viewMode.ExamItemList.Clear();
                    await _viewMode.GetExams();
                });
            });

            // Removed again in OnDisappearing, so each appearance leaves one redirect handler.
            MessagingCenter.Subscribe<ExamListCell, string[]>(this, ConstantValue.MSG_REDIRECT_EXAM, async (sender, data) =>
            {
                var question = new QuestionViewModel(this.Navigation);
                // Also blocks paging in ItemAppearing while the exam loads.
                _viewMode.IsLoading = true;
                // data[0] is the exam id, data[1] an EnumExamType member name and data[2] a status
                // label.
                await _viewMode.ClearExamIndicator(data[0]);
                question.ExamId = data[0];
                await question.LoadQuestion();
                // Not loaded (the toast told why): nothing to open.
                if (question.Questions == null)
                {
                    _viewMode.IsLoading = false;
                    return;
                }

                // Enum.Parse throws if data[1] names no EnumExamType member.
                question.ExamType = (EnumExamType)Enum.Parse(typeof(EnumExamType), data[1]);
                question.PageNumber = 1;
                question.ExamStartTime = DateTime.Now;
                question.StartTimer();
                question.CurrentExamGroupID = 0;

                // A missed exam is treated as NotAnswer, which sends it to the result page below.
                if (data[2] == ConstantValue.LABEL_EXAM_MISSED)
                {
                    question.ExamStatus = EnumExamStatus.NotAnswer;
                }
                if (question.Answer == null)
                {
                    question.Answer = new List<string>();
                }
                // A Freezed exam only gets an alert. Marked and NotAnswer exams open results. Any
                // other exam opens the detail page if it is a practice exam and the answer card
                // otherwise.
                if (question.ExamStatus == EnumExamStatus.Freezed)
                {
                    await DisplayAlert(ConstantValue.LABEL_EXAM, ConstantValue.ALERT_ERROR_EXAM_COLLECTED, ConstantValue.LABEL_CONFIRM);
                }
                else if (question.ExamStatus == EnumExamStatus.Marked || question.ExamStatus == EnumExamStatus.NotAnswer)
                {
                    await Navigation.PushAsync(new ExamResultPage(question));
                }
                else if (question.ExamType == EnumExamType.Practice)
                {
                    await Navigation.PushAsync(new ExamDetailPage(question));
                }
                else
                {
                    await Navigation.PushAsync(new AnswerCardPage(question));
                }
                // Reached after every branch, so loading ends once the alert closes or the push
                // finishes.
                _viewMode.IsLoading = false;
            });

            base.OnAppearing();
        }
    }
}
