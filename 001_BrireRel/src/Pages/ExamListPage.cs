/*
 * Shows a paged list of exams under a fixed column header and sends the actions chosen in each row
 * to other pages or to the view model. The constructor resolves the view model and builds the
 * header and list once. The list's ItemsSource is bound to the view model's Exams, and a new page
 * is loaded when the last row appears. While the page is visible it listens for action messages
 * from ExamListCell rows; on each appearance it clears the list and reloads it.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using BrireRel.CustomControls;
using BrireRel.Helpers;
using BrireRel.Model;
using BrireRel.ViewModels;
using Xamarin.Forms;

namespace BrireRel.Pages
{
    public class ExamListPage : BaseContentPage
    {
        private ListView _listView;
        /// <summary>
        /// Shared by the constructor, the list's scroll handler and every message handler, all of
        /// which read or reset its Exams collection.
        /// </summary>
        AssignmentListViewModel _viewModel;

        public ExamListPage()
        {
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                // The page's own Navigation is passed as a named parameter, so the view model gets
                // it as a constructor argument.
                _viewModel = AppContainer.Container.Resolve<AssignmentListViewModel>(new NamedParameter(ConstantValue.PARAMETER_NAVIGATION, Navigation));
            }
            // Set before InitializeComponents so that the list's ItemsSource binding to Exams
            // resolves against this view model.
            base.BindingContext = _viewModel;
           
            // setup title
            InitializeNavbar(ConstantValue.LABEL_ASSIGNMENT_LIST_ALL);
            InitializeComponents();
        }
         

        /// <summary>
        /// Builds a two-row grid: six header labels on top and a one-unit gray line below. Its
        /// total height equals LIST_VIEW_CELL_HEIGHT, which matches the list's RowHeight.
        /// </summary>
        private View BuildTitle()
        {
            var titleLayout = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = ConstantValue.LIST_VIEW_CELL_HEIGHT,
                RowSpacing = 0
            };

            // Star widths of 2.5, 1, 1, 1, 1.5 and 2 add up to 9 shares. On a 900-unit-wide grid,
            // the columns are 250, 100, 100, 100, 150 and 200.
            titleLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2.5, GridUnitType.Star) });
            titleLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            titleLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            titleLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            titleLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.5, GridUnitType.Star) });
            titleLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });

            // The label row is one unit shorter than the cell height, and the line row takes that
            // last unit, so the header fits in exactly one cell height.
            titleLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(ConstantValue.LIST_VIEW_CELL_HEIGHT - 1, GridUnitType.Absolute) });
            titleLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Absolute) });
             
            var labelExamNameTitle = new Label()
            {
                Text = ConstantValue.LABEL_EXAM_NAME,
                FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
                TextColor = ConstantValue.TEXT_GRAY,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            labelExamNameTitle.YAlign = TextAlignment.Center;


            var labelExamQuestionTypeTitle = new Label()
            {
                Text = ConstantValue.LABEL_ASSIGNMENT_QUESTION_TYPE,
                FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
                TextColor = ConstantValue.TEXT_GRAY,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            labelExamQuestionTypeTitle.YAlign = TextAlignment.Center;

            var labelExamTotalValueTitle = new Label()
            {
                Text = ConstantValue.LABEL_ANSWERCARD_TOTAL_SCORE,
                FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
                TextColor = ConstantValue.TEXT_GRAY,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            labelExamTotalValueTitle.YAlign = TextAlignment.Center;


            var labelExamStatusTitle = new Label()
            {
                Text = ConstantValue.LABEL_EXAM_STATUS,
                FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
                TextColor = ConstantValue.TEXT_GRAY,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            labelExamStatusTitle.YAlign = TextAlignment.Center;

            var labelExamStatusCreatedDatelTitle = new Label()
            {
                Text = ConstantValue.LABEL_EXAM_CREATED_DATE,
                FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
                TextColor = ConstantValue.TEXT_GRAY,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            labelExamStatusCreatedDatelTitle.YAlign = TextAlignment.Center;

            var labelExamActionTitle = new Label()
            {
                Text = ConstantValue.LABEL_EXAM_ACTION,
                FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
                TextColor = ConstantValue.TEXT_GRAY,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            labelExamActionTitle.YAlign = TextAlignment.Center;

            titleLayout.Children.Add(labelExamNameTitle, 0, 0);
            titleLayout.Children.Add(labelExamQuestionTypeTitle, 1, 0);
            titleLayout.Children.Add(labelExamTotalValueTitle, 2, 0);
            titleLayout.Children.Add(labelExamStatusTitle, 3, 0);
            titleLayout.Children.Add(labelExamStatusCreatedDatelTitle, 4, 0);
            titleLayout.Children.Add(labelExamActionTitle, 5, 0);

            // The line is drawn at the full screen width, and the column span below lets it cross
            // all six columns instead of being clipped to the first.
            var lineBox = Utility.DrawLine(ConstantValue.GRAY_LINE, Utility.ScreenWidth, 1);
            titleLayout.Children.Add(lineBox, 0, 1);
            Grid.SetColumnSpan(lineBox, 6);

            return titleLayout;
        }
         

        void InitializeComponents()
        {
            _listView = new ListView();

            DataTemplate dataTemplate = new DataTemplate(typeof(ExamListCell));
            _listView.ItemTemplate = dataTemplate;
            // The binding is by property name, so a change to ExamsPropertyName or to the Exams
            // property breaks the list silently and without a compile error.
            _listView.SetBinding(ListView.ItemsSourceProperty, AssignmentListViewModel.ExamsPropertyName);
            _listView.SeparatorVisibility = SeparatorVisibility.None;
            _listView.RowHeight = ConstantValue.LIST_VIEW_CELL_HEIGHT;
            _listView.ItemTapped += (sender, e) =>
            {
                // don't do anything if we just de-selected the row
                if (e.Item == null) return;
                ((ListView)sender).SelectedItem = null; // de-select the row
            };
            // Loads more items as the user scrolls. When the row that appears has the same Id as
            // the last exam in Exams, LoadExams is called once more.
            _listView.ItemAppearing += async (sender, e) =>
            {
                // The IsLoading check stops a second load from starting while one is already in
                // flight. The Count check stops Exams[Count - 1] from indexing at -1 on an empty
                // list.
                if (_viewModel.IsLoading || _viewModel.IsLoadedAllItems || _viewModel.Exams.Count == 0)
                    return;
                if ((e.Item as Exam).Id == _viewModel.Exams[_viewModel.Exams.Count - 1].Id)
                {
                    // load more exam item
                    await _viewModel.LoadExams();

                }
            };


            // Places the header below the navigation bar, inset by the padding on both sides. For
            // example, a 1024-wide parent with padding 10 gives a header 1004 wide.
            _page_layout.Children.Add(BuildTitle(), Constraint.Constant(ConstantValue.PADDING_VALUE), Constraint.Constant(ConstantValue.NAV_BAR_HEIGHT),
                Constraint.RelativeToParent((parent) =>
           {
               return parent.Width - 2 * ConstantValue.PADDING_VALUE;
           }),
                Constraint.Constant(ConstantValue.LIST_VIEW_CELL_HEIGHT));

            // The list starts right under the header and takes the rest of the parent's height
            // below the nav bar and the header row.
            _page_layout.Children.Add(_listView, Constraint.Constant(ConstantValue.PADDING_VALUE), Constraint.Constant(ConstantValue.NAV_BAR_HEIGHT + ConstantValue.LIST_VIEW_CELL_HEIGHT),
            Constraint.RelativeToParent((parent) =>
            {
                return parent.Width - 2 * ConstantValue.PADDING_VALUE;
            }),
            Constraint.RelativeToParent((parent) =>
            {
                return parent.Height - ConstantValue.NAV_BAR_HEIGHT - ConstantValue.LIST_VIEW_CELL_HEIGHT;
            }));

            this.Content = _page_layout;

        }

        protected override  void OnAppearing()
        {
            base.OnAppearing();
            // Each message carries a string array: data[0] is passed to the target page or view
            // model call, and data[1] is the action label that picks the branch. A null source
            // accepts the message from any ExamListCell.
            MessagingCenter.Subscribe<ExamListCell, string[]>(this, ConstantValue.MSG_EXAM_ACTION_FIRST, async (sender, data) =>
            {
                if (data[1] == ConstantValue.LABEL_EXAM_SETUP_ANSWER)
                {
                     await this.Navigation.PushAsync(new SetupAssignmentAnswerPage(data[0]));
                }
            else if (data[1] == ConstantValue.LABEL_EXAM_RESULT)
                {
                    await this.Navigation.PushAsync(new ExamResultStatisticPage(data[0]));
                
            }
            }, null);

            MessagingCenter.Subscribe<ExamListCell, string[]>(this, ConstantValue.MSG_EXAM_ACTION_SECOND, async (sender, data) =>
            {
                if (data[1] == ConstantValue.LABEL_EXAM_PUBLISH)
                {
                    await this.Navigation.PushAsync(new PublishExamPage(data[0]));
                }
                else if (data[1] == ConstantValue.LABEL_EXAM_COLLECT)
                {
                    // After freezing the exam, Exams is emptied before LoadExams is called, so the
                    // list is rebuilt rather than appended to.
                    await _viewModel.GetFreezeExam(data[0]);
                    _viewModel.Exams.Clear();
                    await _viewModel.LoadExams();
                     
                }
                else if (data[1] == ConstantValue.LABEL_EXAM_FINISH_MARK)
                {
                    // The same clear-then-load sequence is used after finishing the marking, so
                    // the rows show the state that follows the call.
                    await _viewModel.FinishExam(data[0]);
                    _viewModel.Exams.Clear();
                    await _viewModel.LoadExams();
                }
            }, null);

            MessagingCenter.Subscribe<ExamListCell, string[]>(this, ConstantValue.MSG_EXAM_ACTION_THIRD, async (sender, data) =>
            {
                if (data[1] == ConstantValue.LABEL_EXAM_DELETE)
                {
                    // The list is cleared and loaded again after the delete, so the removed exam's
                    // row goes away.
                    await _viewModel.GetDeleteExam(data[0]);
                    _viewModel.Exams.Clear();
                    await _viewModel.LoadExams();
                    
                }
            }, null);

            // The fourth action only opens the result statistics page, which is the same target as
            // the result branch of the first action.
            MessagingCenter.Subscribe<ExamListCell, string[]>(this, ConstantValue.MSG_EXAM_ACTION_FOURTH, async (sender, data) =>
            {
                if (data[1] == ConstantValue.LABEL_EXAM_RESULT)
                {
                    await this.Navigation.PushAsync(new ExamResultStatisticPage(data[0]));
                
            }
            }, null);

            // When no cookie is stored, the login page is pushed on top. This push is not awaited,
            // and the reload below still runs.
            if (string.IsNullOrEmpty(Helpers.Settings.ApplicationCookieSettings))
                Navigation.PushAsync(new LoginPage());
             
            // Each time the page appears the list is cleared and reloaded, so changes made on
            // pushed pages show up on return. This runs on the main thread, where the list binds
            // to Exams, after OnAppearing returns.
            Device.BeginInvokeOnMainThread(async () =>
            {
                _viewModel.Exams.Clear();
                await _viewModel.LoadExams();
            });
        }

        /// <summary>
        /// Drops all four subscriptions added in OnAppearing, so row actions are handled only while
        /// this page is showing. Any new message name subscribed above must also be unsubscribed
        /// here.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<ExamListCell, string[]>(this, ConstantValue.MSG_EXAM_ACTION_FIRST);
            MessagingCenter.Unsubscribe<ExamListCell, string[]>(this, ConstantValue.MSG_EXAM_ACTION_SECOND);
            MessagingCenter.Unsubscribe<ExamListCell, string[]>(this, ConstantValue.MSG_EXAM_ACTION_THIRD);
            MessagingCenter.Unsubscribe<ExamListCell, string[]>(this, ConstantValue.MSG_EXAM_ACTION_FOURTH);
        }
         
    }
}
