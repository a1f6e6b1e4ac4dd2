/*
 * Lets the user set the correct answers for one exam's questions, grouped by question type. A left
 * column lists each type with its question count and holds save and submit buttons, and the right
 * area shows the current type's questions in two columns. The constructor resolves the view model
 * and starts a background load, then builds both panes on the main thread. Tapping a type sets
 * CurrentTypeId and calls RefreshPage, which rebuilds both panes. Answers chosen in the question
 * views arrive through MessagingCenter and are copied onto the matching entry in the view model's
 * AllQuestions.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using BrireRel.CustomControls;
using BrireRel.Model;
using BrireRel.Helpers;
using BrireRel.ViewModels;
using Autofac;
using Newtonsoft.Json;


namespace BrireRel.Pages
{
    public class SetupAssignmentAnswerPage : BaseContentPage
    {
        /// <summary>
        /// Binding context of the page; it holds the groups, the current type and the question
        /// lists that both panes read.
        /// </summary>
        SetupAssignmentAnswerViewModel _viewModel;
        /// <summary>
        /// Left column, with three rows: the header label, the list of types and the button area.
        /// </summary>
        Grid _grid;
        /// <summary>
        /// Right pane; its rows and children are rebuilt by RefreshQuestions each time the type
        /// changes.
        /// </summary>
        Grid _grid_question;

        public SetupAssignmentAnswerPage(string examId)
        {
            using (AppContainer.Container.BeginLifetimeScope())
            {
                // The view model is built with the page's Navigation passed as the named parameter
                // PARAMETER_NAVIGATION.
                _viewModel = AppContainer.Container.Resolve<SetupAssignmentAnswerViewModel>(new Autofac.NamedParameter(ConstantValue.PARAMETER_NAVIGATION, Navigation));
            }
            // ExamId is set before InitializeComponents starts the background load.
            _viewModel.ExamId = examId;
            this.BindingContext = _viewModel;

            this.InitializeNavbar(ConstantValue.LABEL_EXAM_SETUP_ANSWER);
            this.InitializeComponents();
            // The subscriptions are made once, here in the constructor; OnDisappearing removes
            // them.
            RegisterMessage();
        }

        protected override void RegisterMessage()
        {
            // The message carries the question with its answer; the handler finds the entry with
            // the same ID in AllQuestions and copies the Answer onto it, so the choice ends up in
            // the view model's list.
            MessagingCenter.Subscribe<SingleSelectionListView, Question>(this, ConstantValue.MSG_QUESTION_SINGLE_SELECTION, (sender, data) =>
            {
                Question selectselect = data;
                var question = _viewModel.AllQuestions.Where(e => e.ID == selectselect.ID).FirstOrDefault();
                question.Answer = selectselect.Answer;
            });

            // Same as the single-selection handler, for answers coming from the true/false views.
            MessagingCenter.Subscribe<TrueFalseListview, Question>(this, ConstantValue.MSG_QUESTION_TRUEFALSE, (sender, data) =>
            {
                Question selectselect = data;
                var question = _viewModel.AllQuestions.Where(e => e.ID == selectselect.ID).FirstOrDefault();
                question.Answer = selectselect.Answer;
            });
        }

        void InitializeComponents()
        {
            _grid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                BackgroundColor = ConstantValue.BG_LIGHT_GRAY,
            };
            // The header row is one cell high, the type list takes all remaining height (star
            // row), and the button area is three cells high.
            _grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(ConstantValue.LIST_VIEW_CELL_HEIGHT) });
            _grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            _grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(ConstantValue.LIST_VIEW_CELL_HEIGHT * 3) });



            // The width is 75% of the screen minus four paddings, because the left column takes
            // the other 25% and the padding is 2 * PADDING_VALUE on each side. For example, a
            // screen width of 1000 with a padding of 5 gives 750 - 20 = 730.
            _grid_question = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(ConstantValue.PADDING_VALUE * 2),
                ColumnSpacing = 2 * ConstantValue.PADDING_VALUE,
                RowSpacing = 0,
                WidthRequest = (Utility.ScreenWidth * 0.75) - 4 * ConstantValue.PADDING_VALUE,
            };
            // There are two equal columns. RefreshQuestions fills the first column top to bottom,
            // then the second.
            _grid_question.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            _grid_question.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The load runs off the UI thread and is not awaited, so the constructor returns
            // before any questions exist. All view changes go through BeginInvokeOnMainThread.
            Task.Factory.StartNew(async () =>
            {
                await _viewModel.LoadExams();
                // With no questions, only a reminder alert is shown, and both panes stay empty.
                if (_viewModel.AllQuestions.Count == 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert(ConstantValue.ALERT_REMINDER, ConstantValue.ALERT_REMINDER_NO_SETUP_QUESTION_ANSWER, ConstantValue.LABEL_CONFIRM);
                    });
                }
                else
                {
                    // This fills the current type's question list before the panes are built from
                    // it.
                    _viewModel.LoadExamTypeQuestion();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        BuildLeft();
                        RefreshQuestions();
                    });
                }
            });

            // The left column sits below the nav bar at x 0, takes a quarter of the parent's
            // width, and fills the height left under the nav bar.
            _page_layout.Children.Add(_grid, Constraint.Constant(0), Constraint.Constant(ConstantValue.NAV_BAR_HEIGHT), Constraint.RelativeToParent((parent) => { return parent.Width * 0.25; }), Constraint.RelativeToParent((parent) => { return parent.Height - ConstantValue.NAV_BAR_HEIGHT; }));
            // The question grid starts at the quarter mark, below the nav bar. No width or height
            // constraint is given, so its size comes from its own requests.
            _page_layout.Children.Add(_grid_question, Constraint.RelativeToParent((parent) => { return parent.Width * 0.25; }), Constraint.Constant(ConstantValue.NAV_BAR_HEIGHT));
            this.Content = _page_layout;
        }

        /// <summary>
        /// 刷新
        /// </summary>
        void RefreshPage()
        {
            // This repeats the second half of the first load without calling LoadExams again, so
            // the exam data already loaded is reused.
            Task.Factory.StartNew(() =>
            {
                _viewModel.LoadExamTypeQuestion();
                Device.BeginInvokeOnMainThread(() =>
                {
                    BuildLeft();
                    RefreshQuestions();
                });
            });
        }

        void RefreshQuestions()
        {
            // The row count is half the number of questions, rounded up. For example, 5 questions
            // give ceil(2.5) = 3 rows.
            int count = (int)Math.Ceiling(_viewModel.CurrentTypeQuestions.Count / 2.0);
            // The rows of the type shown before are removed, so the grid has one row per pair.
            _grid_question.RowDefinitions.Clear();
            for (int i = 0; i < count; i++)
            {
                _grid_question.RowDefinitions.Add(new RowDefinition { Height = new GridLength(ConstantValue.LIST_VIEW_CELL_HEIGHT) });
            }

            _grid_question.Children.Clear();
            if (_viewModel.CurrentTypeQuestions.Count > 0)
            {
                // currentIndex is 1-based and is also passed to each view. Indices up to count go
                // to column 0, row index - 1; the rest go to column 1, row index - count - 1. With
                // 5 questions and count 3, questions 1 to 3 take rows 0 to 2 of column 0, and
                // questions 4 and 5 take rows 0 and 1 of column 1.
                int currentIndex = 1;
                switch (_viewModel.CurrentQuestionType)
                {
                    case EnumQuestionType.单选:
                        foreach (Question question in _viewModel.CurrentTypeQuestions)
                        {
                            // This case and the next build the same view type with the same
                            // arguments, except that the second argument is true here and false
                            // there.
                            SingleSelectionListView selectselect = new SingleSelectionListView(question, true, ConstantValue.LIST_VIEW_CELL_HEIGHT, true, currentIndex);
                            if (currentIndex <= count)
                            {
                                _grid_question.Children.Add(selectselect.AnswerView, 0, currentIndex - 1);
                            }
                            else
                            {
                                _grid_question.Children.Add(selectselect.AnswerView, 1, currentIndex - count - 1);
                            }
                            currentIndex++;
                        }
                        break;

                    case EnumQuestionType.多选:
                        foreach (Question question in _viewModel.CurrentTypeQuestions)
                        {
                            // Same placement as the case above, with false as the second argument.
                            SingleSelectionListView selectmultiple = new SingleSelectionListView(question, false, ConstantValue.LIST_VIEW_CELL_HEIGHT, true, currentIndex);
                            if (currentIndex <= count)
                            {
                                _grid_question.Children.Add(selectmultiple.AnswerView, 0, currentIndex - 1);
                            }
                            else
                            {
                                _grid_question.Children.Add(selectmultiple.AnswerView, 1, currentIndex - count - 1);
                            }
                            currentIndex++;
                        }
                        break;
                    case EnumQuestionType.判断:
                        foreach (Question question in _viewModel.CurrentTypeQuestions)
                        {
                            // Questions of this type use TrueFalseListview, whose answers come
                            // back through MSG_QUESTION_TRUEFALSE.
                            TrueFalseListview tureorfalse = new TrueFalseListview(question, ConstantValue.LIST_VIEW_CELL_HEIGHT, true, currentIndex);
                            if (currentIndex <= count)
                            {
                                _grid_question.Children.Add(tureorfalse.AnswerView, 0, currentIndex - 1);
                            }
                            else
                            {
                                _grid_question.Children.Add(tureorfalse.AnswerView, 1, currentIndex - count - 1);
                            }
                            currentIndex++;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Adds the left column's header, type list and buttons to _grid. It is called on every
        /// refresh and replaces the children of the refresh before.
        /// </summary>
        void BuildLeft()
        {
            // The old children are cleared first, because this runs on every refresh and would
            // otherwise stack new views on top of the old ones.
            _grid.Children.Clear();
            _grid.Children.Add(new Label { TextColor = ConstantValue.THEME_COLOR, FontSize = ConstantValue.SIZE_LARGE, VerticalOptions = LayoutOptions.FillAndExpand, YAlign = TextAlignment.Center, Text = ConstantValue.LABEL_ASSIGNMENT_QUESTION_TYPE }, 0, 0);

            // This StackLayout holds one row per group in ExamGroups and is placed in the middle
            // row of _grid.
            var scroll = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, Orientation = StackOrientation.Vertical, Spacing = 0, Padding = new Thickness(4, 0, 4, 0) };
            foreach (var q in _viewModel.ExamGroups)
            {
                // Each type row has 3-unit rows at the top and bottom for the lines, with the text
                // between them. It has a 15-unit left margin, two equal columns for the name and
                // the count, and a 5-unit right margin.
                var gridRow = new Grid()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = ConstantValue.LIST_VIEW_CELL_HEIGHT,
                    BackgroundColor = ConstantValue.BG_GRAY,
                    RowSpacing = 0,
                };
                gridRow.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3) });
                gridRow.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                gridRow.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3) });
                gridRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15) });
                gridRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });

                // Both lines span all four columns: a theme-colored line on top and a white line
                // at the bottom.
                BoxView lineTop = Utility.DrawLine(ConstantValue.THEME_COLOR, Utility.ScreenWidth, 3);
                BoxView lineMiddle = Utility.DrawLine(ConstantValue.BG_WHITE, Utility.ScreenWidth, 3);
                gridRow.Children.Add(lineTop, 0, 0);
                Grid.SetColumnSpan(lineTop, 4);
                gridRow.Children.Add(lineMiddle, 0, 2);
                Grid.SetColumnSpan(lineMiddle, 4);

                // Only the group whose Id equals CurrentTypeId gets the theme color, which marks
                // the selected type.
                Label labelQuestionType = new Label { TextColor = q.Id == _viewModel.CurrentTypeId ? ConstantValue.THEME_COLOR : ConstantValue.TEXT_DARK_GRAY, FontSize = ConstantValue.SIZE_LARGE, VerticalOptions = LayoutOptions.FillAndExpand, YAlign = TextAlignment.Center, HorizontalOptions = LayoutOptions.StartAndExpand, Text = q.QuestionType };
                // The count shown is the number of questions in that group.
                Label labelCount = new Label { TextColor = ConstantValue.TEXT_LIGHT_GRAY, FontSize = ConstantValue.SIZE_LARGE, VerticalOptions = LayoutOptions.FillAndExpand, YAlign = TextAlignment.Center, HorizontalOptions = LayoutOptions.End, Text = q.Questions.Count.ToString() };
                gridRow.Children.Add(labelQuestionType, 1, 1);
                gridRow.Children.Add(labelCount, 2, 1);

                var gesture = new TapGestureRecognizer();
                // The tap sets the current type, dims the row briefly as feedback, then calls
                // RefreshPage. That rebuilds this column, so the highlight moves to the tapped
                // type.
                gesture.Tapped += async (sender, e) =>
                {
                    //更换问题分类
                    _viewModel.CurrentTypeId = q.Id;
                    gridRow.Opacity = 0.6;
                    await Task.Delay(ConstantValue.TASK_DELAY_MILLISECOND);
                    gridRow.Opacity = 1;
                    RefreshPage();
                };
                gridRow.GestureRecognizers.Add(gesture);
                scroll.Children.Add(gridRow);
            }
            _grid.Children.Add(scroll, 0, 1);

            // A RelativeLayout in the bottom row of _grid, where the two buttons are placed by
            // hand.
            var grid_operation = new RelativeLayout
            {
                BackgroundColor = ConstantValue.BG_GRAY,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Button button_submit = new Button()
            {
                WidthRequest = ConstantValue.BUTTON_WIDTH,
                HeightRequest = ConstantValue.BUTTON_HEIGHT,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = ConstantValue.THEME_COLOR,
                TextColor = ConstantValue.TEXT_WHITE,
                FontSize = ConstantValue.SIZE_LARGE,
                Text = ConstantValue.LABEL_ASSIGNMENT_SUBMIT_CORRECT_ANSWER,
            };
            button_submit.Clicked += async (sender, e) =>
            {
                // The button stays disabled while SaveAnswers runs, so the user cannot start a
                // second save before the first one finishes.
                button_submit.IsEnabled = false;
                await _viewModel.SaveAnswers();
                button_submit.IsEnabled = true;
            };

            var button_save = new Button()
            {
                WidthRequest = ConstantValue.BUTTON_WIDTH,
                HeightRequest = ConstantValue.BUTTON_HEIGHT,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = ConstantValue.THEME_COLOR,
                TextColor = ConstantValue.TEXT_WHITE,
                FontSize = ConstantValue.SIZE_LARGE,
                Text = ConstantValue.LABEL_SAVE
            };

            button_save.Clicked += async (sender, e) =>
            {
                // This handler only navigates and does not call SaveAnswers. It removes any
                // ExamListPage already in the stack and pushes a fresh one. It then removes this
                // page type, so going back from the new list does not return here.
                Page examListPageTemp = Navigation.NavigationStack.Where(p => p is ExamListPage).FirstOrDefault();
                if (examListPageTemp != null)
                    Navigation.RemovePage(examListPageTemp);
                await Navigation.PushAsync(new ExamListPage());
                Page answerPageTemp = Navigation.NavigationStack.Where(p => p is SetupAssignmentAnswerPage).FirstOrDefault();
                if (answerPageTemp != null)
                    Navigation.RemovePage(answerPageTemp);
            };

            // Both buttons are centered horizontally. Save sits at y = (H - 2h) * 0.3, and submit
            // sits 0.4 * H lower. For example, H = 300 and h = 50 put save at 60 and submit at
            // 180.
            grid_operation.Children.Add(button_save, Constraint.RelativeToParent(parent => (parent.Width - button_save.WidthRequest) * 0.5), Constraint.RelativeToParent(parent => (parent.Height - 2 * button_save.HeightRequest) * 0.3));
            grid_operation.Children.Add(button_submit, Constraint.RelativeToParent(parent => (parent.Width - button_submit.WidthRequest) * 0.5), Constraint.RelativeToParent(parent => (parent.Height - 2 * button_submit.HeightRequest) * 0.3 + parent.Height * 0.4));

            _grid.Children.Add(grid_operation, 0, 2);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Both answer subscriptions are dropped when the page leaves the screen.
            MessagingCenter.Unsubscribe<SingleSelectionListView, Question>(this, ConstantValue.MSG_QUESTION_SINGLE_SELECTION);
            MessagingCenter.Unsubscribe<TrueFalseListview, Question>(this, ConstantValue.MSG_QUESTION_TRUEFALSE);
        }

        protected override async void BackTap_Tapped(object sender, EventArgs e)
        {
            // The user is asked yes or no before leaving.
            bool result = await DisplayAlert(ConstantValue.ALERT_REMINDER, ConstantValue.ALERT_YESNO_MSG, ConstantValue.ALERT_YES, ConstantValue.ALERT_NO);
            if (result)
            {
                // Yes takes the same route as the save button: replace any list page with a new
                // one, then remove this page type from the stack.
                Page activationListPageTemp = Navigation.NavigationStack.Where(p => p is ExamListPage).FirstOrDefault();
                if (activationListPageTemp != null)
                    Navigation.RemovePage(activationListPageTemp);
                await Navigation.PushAsync(new ExamListPage());
                Page setupAssignmentAnswerPageTemp = Navigation.NavigationStack.Where(p => p is SetupAssignmentAnswerPage).FirstOrDefault();
                if (setupAssignmentAnswerPageTemp != null)
                    Navigation.RemovePage(setupAssignmentAnswerPageTemp);
            }
            else
            {
                // No calls DeleteExamFromListByExamId on the view model and stays on this page.
                await _viewModel.DeleteExamFromListByExamId();
            }
        }
    }
}
