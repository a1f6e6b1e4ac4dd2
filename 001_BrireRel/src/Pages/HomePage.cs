/*
 * Builds the home dashboard once at construction and fills it every time the page appears. The
 * controls bind to a HomeViewModel: header labels, a message list whose height follows its row
 * count, and a two-column grid of six tiles, four of them with counts. OnAppearing subscribes to
 * the redirect message first, stops when no cookie is stored, and pushes the login page when the
 * cookie fails validation. Otherwise it refreshes the side panel, copies the header from Settings,
 * and awaits the status, the counts and the messages in that order. A Tapped flag on the view
 * model lets only one tile act at a time.
 */
using System;
using System.Linq;
using Autofac;
using Xamarin.Forms;
using BrireRel.CustomControls;
using BrireRel.Helpers;
using BrireRel.Model;
using BrireRel.ViewModels;

namespace BrireRel.Pages
{
    /// <summary>
    /// The root page: the student, unread exam notices, the four exam and homework counts, and
    /// tiles to the subjects and the incorrect-answer book. Without a session it shows the login
    /// page; each time it appears after log in it refreshes.
    /// </summary>
    public class HomePage : BaseContentPage
    {
        // The lists the counts count, as /Exam/GetExamListByType takes them: request type Y
        // lists exams and P homework; pending ones can still be answered, finished ones not.
        static readonly string TYPE_EXAM = EnumExamRequestType.Y.ToString();
        static readonly string TYPE_HOMEWORK = EnumExamRequestType.P.ToString();
        /// <summary>
        /// Pending means released and not yet submitted.
        /// </summary>
        static readonly string STATUS_PENDING = EnumExamStatus.Released.ToString();
        /// <summary>
        /// string.Join calls ToString on each enum value, which gives
        /// "Submitted,Marked,Freezed,NotAnswer".
        /// </summary>
        static readonly string STATUS_FINISHED = string.Join(",", EnumExamStatus.Submitted, EnumExamStatus.Marked, EnumExamStatus.Freezed, EnumExamStatus.NotAnswer);

        private HomeViewModel _viewModel;

        public HomePage()
        {
            using (AppContainer.Container.BeginLifetimeScope())
            {
                // Resolved from the root container with this page's Navigation passed by name.
                _viewModel = AppContainer.Container.Resolve<HomeViewModel>(new NamedParameter(ConstantValue.PARAMETER_NAVIGATION, Navigation));
            }
            BindingContext = _viewModel;

            InitializeNavbar(string.Empty);
            // The root has nothing to go back to.
            _baseNavbar.Children.First().IsVisible = false;
            // Runs before InitializeComponents, which ends by making _popupLayout the page
            // content.
            InitializePopup();
            InitializeComponents();
        }

        void InitializeComponents()
        {
            var name = new Label { FontSize = ConstantValue.SIZE_LARGE, TextColor = ConstantValue.TEXT_DARK_GRAY };
            name.SetBinding(Label.TextProperty, HomeViewModel.LoginNamePropertyName);
            var school = new Label { FontSize = ConstantValue.SIZE_MEDIUM, TextColor = ConstantValue.TEXT_GRAY };
            school.SetBinding(Label.TextProperty, HomeViewModel.SchoolNamePropertyName);
            var className = new Label { FontSize = ConstantValue.SIZE_MEDIUM, TextColor = ConstantValue.TEXT_GRAY };
            className.SetBinding(Label.TextProperty, HomeViewModel.ClassNamePropertyName);

            // Starts at height 0, so the list takes no space until messages arrive.
            var messages = new ListView
            {
                ItemTemplate = new DataTemplate(typeof(HomeMessageListCell)),
                RowHeight = ConstantValue.MESSAGE_LIST_HEIGHT,
                SeparatorVisibility = SeparatorVisibility.None,
                HeightRequest = 0
            };
            messages.SetBinding(ListView.ItemsSourceProperty, HomeViewModel.MessagesPropertyName);
            // The list is as tall as its rows.
            _viewModel.PropertyChanged += (sender, e) =>
            {
                // A null list counts as no rows; for example, 3 messages with a row height of 60
                // give 180.
                if (e.PropertyName == HomeViewModel.MessagesPropertyName)
                    messages.HeightRequest = (_viewModel.Messages == null ? 0 : _viewModel.Messages.Count) * ConstantValue.MESSAGE_LIST_HEIGHT;
            };

            // Two equal star columns; the tiles fill rows 0 to 2.
            var tiles = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = ConstantValue.PADDING_VALUE_SMALL,
                ColumnSpacing = ConstantValue.PADDING_VALUE_SMALL,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };
            // Children.Add takes the column before the row: exams are on row 0, homework on row 1,
            // statistics and incorrect answers on row 2, and pending items sit in column 0. Each
            // target is a factory, so a page is built only when its tile is tapped.
            tiles.Children.Add(CreateTile(ConstantValue.BLOCK_BLUE, HomeViewModel.PendingExamsNumberPropertyName, ConstantValue.LABEL_PENDING_EXAMS, true,
                () => new ExamListWithTypePage(STATUS_PENDING, TYPE_EXAM, ConstantValue.LABEL_PENDING_EXAMS)), 0, 0);
            tiles.Children.Add(CreateTile(ConstantValue.BLOCK_YELLOW, HomeViewModel.ParticipatedExamsNumberPropertyName, ConstantValue.LABEL_COMPELETED_EXAMS, true,
                () => new ExamListWithTypePage(STATUS_FINISHED, TYPE_EXAM, ConstantValue.LABEL_COMPELETED_EXAMS)), 1, 0);
            tiles.Children.Add(CreateTile(ConstantValue.BLOCK_PINK, HomeViewModel.PendingHwsNumberPropertyName, ConstantValue.LABEL_PENDING_HOMEWORKS, true,
                () => new ExamListWithTypePage(STATUS_PENDING, TYPE_HOMEWORK, ConstantValue.LABEL_PENDING_HOMEWORKS)), 0, 1);
            tiles.Children.Add(CreateTile(ConstantValue.BLOCK_GREEN, HomeViewModel.ParticipatedHwsNumberPropertyName, ConstantValue.LABEL_COMPELETED_HOMEWORKS, true,
                () => new ExamListWithTypePage(STATUS_FINISHED, TYPE_HOMEWORK, ConstantValue.LABEL_COMPELETED_HOMEWORKS)), 1, 1);
            tiles.Children.Add(CreateTile(ConstantValue.THEME_COLOR, null, ConstantValue.LABEL_EXAM_STATISTICS, true,
                () => new SubjectListPage()), 0, 2);
            // Not class content, so this tile opens even for a student the class has not approved.
            tiles.Children.Add(CreateTile(ConstantValue.TEXT_BLUE, null, ConstantValue.LABEL_INCORRECT_ANSWER, false,
                () => new IncorrectAnswerListPage()), 1, 2);

            var layout = new StackLayout
            {
                Padding = ConstantValue.PADDING_VALUE,
                Spacing = ConstantValue.PADDING_VALUE_SMALL,
                Children = { name, school, className, messages, tiles }
            };

            _page_layout.Children.Add(new ScrollView { Content = layout },
                Constraint.Constant(0),
                Constraint.Constant(ConstantValue.NAV_BAR_HEIGHT),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height - ConstantValue.NAV_BAR_HEIGHT));

            // The layout is shown through _popupLayout rather than the loading-indicator wrapper
            // used by other pages.
            Content = _popupLayout;
        }

        /// <summary>
        /// A coloured tile with an optional bound count above its caption. A tile of class content
        /// opens only for a student the class has approved.
        /// </summary>
        Frame CreateTile(Color color, string countPropertyName, string caption, bool classContent, Func<Page> target)
        {
            var content = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand, Spacing = 0 };
            // Tiles with no property name show only the caption.
            if (countPropertyName != null)
            {
                var count = new Label { Style = (Style)Application.Current.Resources[ConstantValue.SUBJECT_LABEL_STYLE], FontSize = 30 };
                count.SetBinding(Label.TextProperty, countPropertyName);
                content.Children.Add(count);
            }
            content.Children.Add(new Label
            {
                Style = (Style)Application.Current.Resources[ConstantValue.SUBJECT_LABEL_STYLE],
                FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
                Text = caption
            });

            var frame = new Frame
            {
                Style = (Style)Application.Current.Resources[ConstantValue.SUBJECT_FRAME_STYLE],
                BackgroundColor = color,
                HeightRequest = ConstantValue.HOME_ICON_HEIGHT,
                Content = content
            };
            var tap = new TapGestureRecognizer();
            // The Tapped flag sits on the shared view model, so a tap on one tile also blocks the
            // other tiles until the alert or the push has finished.
            tap.Tapped += async (sender, e) =>
            {
                // Drops taps while one is being handled.
                if (_viewModel.Tapped)
                    return;
                _viewModel.Tapped = true;
                if (classContent && !_viewModel.ApprovedUser)
                    await DisplayAlert(ConstantValue.ALERT_REMINDER, ConstantValue.ALERT_INFO_JOIN_CLASS_PENDING, ConstantValue.LABEL_CONFIRM);
                else
                    await Navigation.PushAsync(target());
                _viewModel.Tapped = false;
            };
            frame.GestureRecognizers.Add(tap);
            return frame;
        }

        protected override async void OnAppearing()
        {
            // With no stored session the base shows the login page.
            base.OnAppearing();

            // Subscribed before the session checks, so it is in place even when the method returns
            // early; OnDisappearing removes it so that only the visible home page responds.
            MessagingCenter.Subscribe<HomeMessageListCell, string>(this, ConstantValue.MSG_REDIRECT_MESSAGE, async (sender, title) =>
            {
                await Navigation.PushAsync(new MessagePage());
            });

            // With no stored cookie nothing is loaded and the header stays empty.
            if (string.IsNullOrEmpty(Settings.ApplicationCookieSettings))
                return;
            // A stored cookie the server rejects sends the user to log in; when the user returns,
            // this method runs again.
            if (!await _viewModel.ValidCookie())
            {
                await Navigation.PushAsync(new LoginPage());
                return;
            }

            // Built before log in, so the panel and the header are filled from Settings here.
            RefreshPopup();
            _viewModel.StudentName = Settings.UserFullnameSettings;
            _viewModel.SchoolName = Settings.UserSchoolSettings;
            _viewModel.ClassName = Settings.UserClassSettings;

            // Each load is awaited before the next one starts.
            await _viewModel.RefreshStatus();
            await _viewModel.LoadExamCount();
            await _viewModel.RefreshMessages();
        }

        protected override void OnDisappearing()
        {
            // Uses the same sender type and message name as the subscription.
            MessagingCenter.Unsubscribe<HomeMessageListCell, string>(this, ConstantValue.MSG_REDIRECT_MESSAGE);
            base.OnDisappearing();
        }
    }
}
