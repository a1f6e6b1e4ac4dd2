/*
 * Builds a class detail screen with a banner, a class member section and a group section. The
 * banner shows school, class and kdb names bound to MyClassDetailViewModel. The member section can
 * start with a strip of pending join requests that have accept and reject buttons. The group
 * section is a horizontal list that ends in an add block. The constructor resolves the view model,
 * builds the popup and then the grid, and wraps the grid in a PopupLayout that becomes the page
 * content. The member and group sections are filled only after LoadClassDetail completes on a
 * background task; RefreshMember and RefreshGroup reload the same view model and rebuild one
 * section each. The app-wide REFRESH_FLAG property decides in OnAppearing whether the group list
 * is rebuilt when the page is shown again.
 */
namespace BrireRel.Pages
{
    using Autofac;
    using ImageCircle.Forms.Plugin.Abstractions;
    using BrireRel.Helpers;
    using BrireRel.Model;
    using BrireRel.ViewModels;
    using System;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using XLabs.Forms.Controls;

    /// <summary>
    /// Keeps the built sections in fields so that the refresh methods and tap handlers can clear
    /// them, rebuild them or position the popup against them after construction.
    /// </summary>
    public class MyClassDetailPage : BaseContentPage
    {
        /// <summary>
        /// My class view model
        /// </summary>
        MyClassDetailViewModel _viewModel;

        /// <summary>
        /// Main container
        /// </summary>
        Grid _grid;

        /// <summary>
        /// List of class members
        /// </summary>
        StackLayout _layout_class_members;

        /// <summary>
        /// List of class groups
        /// </summary>
        StackLayout _layout_group;

        /// <summary>
        /// Popup layout
        /// </summary>
        StackLayout _popup_content;

        /// <summary>
        /// popup layout
        /// </summary>
        PopupLayout _popupLayout;

        public MyClassDetailPage(string classId)
        {
            // The view model is resolved from AppContainer.Container and kept in _viewModel for
            // the page's lifetime; the lifetime scope opened here is disposed when the block ends.
            using (AppContainer.Container.BeginLifetimeScope())
            {
                _viewModel = AppContainer.Container.Resolve<MyClassDetailViewModel>();
            }

            // ClassId is set before InitializeComponents starts the background load, and the
            // banner's class_id label shows it through the binding context set next.
            _viewModel.ClassId = classId;

            // Every SetBinding in BuildTopView names a view model property by string and resolves
            // against this context, so the labels fill in whenever the view model raises changes
            // for those names.
            this.BindingContext = _viewModel;

            // The popup content must exist before any member tap passes it to ShowPopup; it is
            // built once here and reused for every tap, with only its position changing.
            this.SetUpPopup();

            this.InitializeComponents();

            // The PopupLayout is created after InitializeComponents because it wraps _grid; in the
            // reverse order its Content would be null. Member taps later show _popup_content on
            // top of this layout.
            _popupLayout = new PopupLayout()
            {
                Content = _grid,
            };

            this.Content = _popupLayout;
        }

        #region private method

        /// <summary>
        /// SetUps the popup.
        /// </summary>
        private void SetUpPopup()
        {
            // The label fills the whole popup and is centred both ways, so the text sits in the
            // middle of the fixed 100 by 40 box below.
            var label = new Label()
            {
                Text = ConstantValue.LABEL_KDB_SELECT,
                TextColor = ConstantValue.TEXT_GRAY,
                FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
                YAlign = TextAlignment.Center,
                XAlign = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var tapGestureRecognizer = new TapGestureRecognizer();

            // The tap dims the content from its resting 0.8 to 0.6 for TASK_DELAY_MILLISECOND and
            // then restores 0.8. It then awaits SetKdb and dismisses only after that, so the popup
            // stays visible while the call runs. If SetKdb throws, DismissPopup is not reached.
            tapGestureRecognizer.Tapped += async (sender, e) =>
            {
                // animation
                _popup_content.Opacity = 0.6;
                await Task.Delay(ConstantValue.TASK_DELAY_MILLISECOND);
                _popup_content.Opacity = 0.8;

                await _viewModel.SetKdb();

                _popupLayout.DismissPopup();
            };

            // The fixed 100 by 40 size is not multiplied by ScreenHeightRatio, unlike most sizes
            // on this page; the 0.8 opacity is the value the tap handler restores after its flash.
            _popup_content = new StackLayout()
            {
                BackgroundColor = ConstantValue.TEXT_BLACK,
                WidthRequest = 100,
                HeightRequest = 40,
                Opacity = 0.8,
                Children = { label }
            };

            // The recognizer is attached to the stack rather than the label, so the whole popup
            // area responds to a tap.
            _popup_content.GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// Initializes the components.
        /// </summary>
        private void InitializeComponents()
        {
            // create main container of the page
            _grid = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = ConstantValue.BG_WHITE,
            };

            // create grid row define
            _grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
            // The three star rows split the height 3:6:2, out of 11 parts in all. On a page 1100
            // units tall the banner gets 300, the member section 600 and the group section 200.
            _grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(6, GridUnitType.Star) });
            _grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });

            // The banner is added immediately because it needs no loaded data; its labels fill in
            // later through bindings.
            _grid.Children.Add(this.BuildTopView(), 0, 0);

            // configure layout
            _layout_class_members = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(ConstantValue.PADDING_VALUE, 0, ConstantValue.PADDING_VALUE, 0)
            };

            // Unlike _layout_class_members, which fills its row, _layout_group is centred
            // vertically and aligned left within its row.
            _layout_group = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(ConstantValue.PADDING_VALUE, 0, ConstantValue.PADDING_VALUE, 0)
            };

            // The load runs on a task that is started here and not awaited, so the constructor
            // returns with only the banner visible. Both sections are filled while still detached
            // from the grid, and only attaching them is marshalled to the main thread. Rows 1 and
            // 2 stay empty until then.
            Task.Factory.StartNew(async () =>
            {
                await _viewModel.LoadClassDetail();

                this.BuildClassMemberView();

                this.BuildClassGroup();

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Row 1 takes the members and row 2 the groups, matching the 6-star and 2-star
                    // rows defined above.
                    _grid.Children.Add(_layout_class_members, 0, 1);
                    _grid.Children.Add(_layout_group, 0, 2);
                });
            });
        }

        /// <summary>
        /// Refreshs the member.
        /// </summary>
        public void RefreshMember()
        {
            // Reloads the whole class detail but rebuilds only the member section. The clear and
            // the rebuild both run on the main thread because _layout_class_members is already
            // attached to the grid by now. Clearing first keeps the new pending strip, title, line
            // and list from being appended after the old ones.
            Task.Factory.StartNew(async () =>
            {
                await _viewModel.LoadClassDetail();

                Device.BeginInvokeOnMainThread(() =>
                {
                    _layout_class_members.Children.Clear();

                    this.BuildClassMemberView();
                });
            });
        }

        /// <summary>
        /// Refreshs the group.
        /// </summary>
        public void RefreshGroup()
        {
            // Follows the same pattern as RefreshMember for the group section. BuildClassGroup
            // recreates the title, the line, one block for each reloaded group and the trailing
            // add block.
            Task.Factory.StartNew(async () =>
            {
                await _viewModel.LoadClassDetail();

                Device.BeginInvokeOnMainThread(() =>
                {
                    _layout_group.Children.Clear();

                    this.BuildClassGroup();
                });
            });
        }

        /// <summary>
        /// Builds the top view.
        /// </summary>
        /// <returns>The top view.</returns>
        private View BuildTopView()
        {
            // A RelativeLayout lets the banner image stretch behind the back control and the name
            // labels, with their positions given as fractions of the banner's size.
            var result = new RelativeLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // background banner
            var bg_top = new Image()
            {
                Source = ImageSource.FromFile("Images/class_bg"),
                Aspect = Aspect.AspectFill
            };

            // go back button
            var img_back = new Image()
            {
                Source = ImageSource.FromFile("Images/arrow_left_white"),
                Aspect = Aspect.AspectFit
            };

            // Only this label carries the back tap; the arrow image beside it has no recognizer.
            var back = new Label()
            {
                Text = ConstantValue.LABEL_BACK,
                TextColor = ConstantValue.TEXT_WHITE,
                FontSize = ConstantValue.SIZE_LARGE,
            };

            var backGestureRecognizer = new TapGestureRecognizer();

            backGestureRecognizer.Tapped += async (sender, e) =>
            {
                await Navigation.PopAsync();
            };

            back.GestureRecognizers.Add(backGestureRecognizer);

            // create school name component
            var school_name = new Label()
            {
                TextColor = ConstantValue.TEXT_WHITE,
                FontSize = ConstantValue.SIZE_LARGE * Utility.ScreenHeightRatio
            };

            // The name labels multiply their font sizes by ScreenHeightRatio so that they scale
            // with screen height, while the back label above uses the unscaled SIZE_LARGE.
            school_name.SetBinding(Label.TextProperty, MyClassDetailViewModel.SchoolNamePropertyName);

            // class_num shows the class name in the larger SIZE_EXTRA_LARGE font and is placed
            // second, between the school name and the class id.
            var class_num = new Label()
            {
                TextColor = ConstantValue.TEXT_WHITE,
                FontSize = ConstantValue.SIZE_EXTRA_LARGE * Utility.ScreenHeightRatio
            };

            class_num.SetBinding(Label.TextProperty, MyClassDetailViewModel.ClassNamePropertyName);

            // create class number component
            var class_id = new Label()
            {
                TextColor = ConstantValue.TEXT_WHITE,
                FontSize = ConstantValue.SIZE_LARGE * Utility.ScreenHeightRatio
            };

            class_id.SetBinding(Label.TextProperty, MyClassDetailViewModel.ClassIdPropertyName);

            // create kdb name component
            var kdb_name = new Label()
            {
                TextColor = ConstantValue.TEXT_WHITE,
                FontSize = ConstantValue.SIZE_LARGE * Utility.ScreenHeightRatio
            };

            kdb_name.SetBinding(Label.TextProperty, MyClassDetailViewModel.KdbNamePropertyName);

            // Spacing 0 stacks the four labels tightly in this order: school, class name, class
            // id, kdb name.
            var names = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children = { school_name, class_num, class_id, kdb_name },
            };

            // The banner image is sized to the full RelativeLayout and added first so that later
            // children draw over it; AspectFill crops the image to fill the area rather than
            // stretching it.
            result.Children.Add(bg_top, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(parent => parent.Width), Constraint.RelativeToParent(parent => parent.Height));

            // The back row is placed PADDING_VALUE in from the top-left corner with no width or
            // height constraint, so it takes its requested size.
            result.Children.Add(new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Children = { img_back, back }
            }, Constraint.Constant(ConstantValue.PADDING_VALUE), Constraint.Constant(ConstantValue.PADDING_VALUE));

            // The name stack starts at 70% of the width and 40% of the height and takes the
            // remaining 30% by 60%, which is the lower-right corner. On a 400 by 200 banner it
            // sits at (280, 80) with a size of 120 by 120.
            result.Children.Add(names, Constraint.RelativeToParent(parent => parent.Width * 0.7), Constraint.RelativeToParent(parent => parent.Height * 0.4), Constraint.RelativeToParent(parent => parent.Width * 0.3), Constraint.RelativeToParent(parent => parent.Height * 0.6));

            return result;
        }

        /// <summary>
        /// build the pending student reuqest.
        /// </summary>
        private View BuildPendingMemberView()
        {
            // Lays out one block per pending request side by side in a horizontal StackLayout,
            // inside a horizontal ScrollView so that any number of requests can be scrolled
            // through. The loop reads PendingMembers.Length directly, so the caller must ensure it
            // is non-null, as BuildClassMemberView does.
            var main_layout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
            };

            for (int i = 0; i < _viewModel.PendingMembers.Length; i++)
            {
                // layout_accept, layout_reject and user are declared inside the loop, so each tap
                // handler created below captures the instances of its own iteration, not those of
                // the last one.
                StackLayout layout_accept;
                StackLayout layout_reject;
                UserDetail user = _viewModel.PendingMembers[i];

                var stack_pending_member = new Grid()
                {
                    HeightRequest = ConstantValue.MYCLASS_BLOCK_HEIGHT * Utility.ScreenHeightRatio,
                    WidthRequest = ConstantValue.PENDING_MEMBER_BLOCK_WIDTH,
                    BackgroundColor = ConstantValue.BG_LIGHT_GRAY,
                    Padding = new Thickness(ConstantValue.PADDING_VALUE_SMALL, 0, 0, 0),
                    RowSpacing = 0,
                };

                // The avatar column is exactly as wide as the scaled avatar, the text column takes
                // the rest and the button column is a fixed 80 units. The two equal star rows
                // split the block height in half for accept and reject.
                stack_pending_member.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(ConstantValue.USER_ICON_HEIGHT * Utility.ScreenHeightRatio, GridUnitType.Absolute) });
                stack_pending_member.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                stack_pending_member.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(80, GridUnitType.Absolute) });

                stack_pending_member.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                stack_pending_member.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

                // Only a null Avatar falls back to the bundled image. Any other value, including
                // an empty string, is appended to SERVER_HOST and parsed as a Uri, whose
                // constructor throws if the result is not a valid absolute URI.
                var img_user = new CircleImage()
                {
                    BorderColor = ConstantValue.BORDER_GRAY,
                    BorderThickness = ConstantValue.BORDER_SIZE_THIN,
                    HeightRequest = ConstantValue.USER_ICON_HEIGHT * Utility.ScreenHeightRatio,
                    WidthRequest = ConstantValue.USER_ICON_HEIGHT * Utility.ScreenHeightRatio,
                    Aspect = Aspect.AspectFill,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Source = user.Avatar == null ? "Images/user_big" : ImageSource.FromUri(new Uri(ConstantValue.SERVER_HOST + user.Avatar))
                };

                // The join-request text sits beside the name in row 0, both aligned to the bottom,
                // so they meet the student number, which is aligned to the top of row 1.
                var request_info = new Label()
                {
                    Text = ConstantValue.LABEL_JOIN_REQUEST,
                    FontSize = ConstantValue.SIZE_LARGE * Utility.ScreenHeightRatio,
                    TextColor = ConstantValue.TEXT_PINK,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    YAlign = TextAlignment.End
                };

                var user_name = new Label()
                {
                    Text = user.FullName,
                    FontSize = ConstantValue.SIZE_LARGE * Utility.ScreenHeightRatio,
                    TextColor = ConstantValue.TEXT_DARK_GRAY,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    YAlign = TextAlignment.End
                };

                var user_number = new Label()
                {
                    Text = user.StudentNo,
                    FontSize = ConstantValue.SIZE_EXTRA_MEDIUM * Utility.ScreenHeightRatio,
                    TextColor = ConstantValue.TEXT_LIGHT_GRAY,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    YAlign = TextAlignment.Start
                };

                var img_accept = new Image()
                {
                    Source = ImageSource.FromFile("Images/icon_accept"),
                    Aspect = Aspect.AspectFill,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = ConstantValue.ICON_HEIGHT,
                    WidthRequest = ConstantValue.ICON_HEIGHT,
                };

                var img_reject = new Image()
                {
                    Source = ImageSource.FromFile("Images/icon_reject"),
                    Aspect = Aspect.AspectFill,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = ConstantValue.ICON_HEIGHT,
                    WidthRequest = ConstantValue.ICON_HEIGHT,
                };

                layout_accept = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = ConstantValue.TEXT_GREEN,
                    Orientation = StackOrientation.Horizontal,
                    Children = 
                    { 
                        img_accept,
                        new Label() 
                        { 
                            Text = ConstantValue.LABEL_ACCEPT,
                            TextColor =  ConstantValue.TEXT_WHITE,
                            FontSize = ConstantValue.SIZE_EXTRA_MEDIUM * Utility.ScreenHeightRatio,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            YAlign = TextAlignment.Center
                        }
                    }
                };

                var acceptTap = new TapGestureRecognizer();

                // Each tap dims the button for TASK_DELAY_MILLISECOND as feedback and then waits
                // for ProcessStudentRequest with true for accept. RefreshMember then reloads and
                // rebuilds the member section, so whether this block reappears depends on the
                // reloaded PendingMembers.
                acceptTap.Tapped += async (sender, e) =>
                {
                    // animation
                    layout_accept.Opacity = 0.6;
                    await Task.Delay(ConstantValue.TASK_DELAY_MILLISECOND);
                    layout_accept.Opacity = 1;

                    await _viewModel.ProcessStudentRequest(user, true);

                    this.RefreshMember();
                };

                layout_accept.GestureRecognizers.Add(acceptTap);

                layout_reject = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = ConstantValue.TEXT_ORANGE,
                    Orientation = StackOrientation.Horizontal,
                    Children = 
                    { 
                        img_reject,
                        new Label() 
                        { 
                            Text = ConstantValue.LABEL_REGECT, 
                            TextColor =  ConstantValue.TEXT_WHITE, 
                            FontSize = ConstantValue.SIZE_EXTRA_MEDIUM * Utility.ScreenHeightRatio, 
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            YAlign = TextAlignment.Center
                        }
                    }
                };
                
                var rejectTap = new TapGestureRecognizer();

                // Follows the same sequence as accept but passes false to ProcessStudentRequest,
                // and then also rebuilds through RefreshMember.
                rejectTap.Tapped += async (sender, e) =>
                {
                    // animation
                    layout_reject.Opacity = 0.6;
                    await Task.Delay(ConstantValue.TASK_DELAY_MILLISECOND);
                    layout_reject.Opacity = 1;

                    await _viewModel.ProcessStudentRequest(user, false);

                    this.RefreshMember();
                };

                layout_reject.GestureRecognizers.Add(rejectTap);

                // The avatar fills column 0 across both rows. The name and request text share row
                // 0 of column 1, with the student number below, and accept sits over reject in
                // column 2.
                stack_pending_member.Children.Add(img_user, 0, 0);
                Grid.SetRowSpan(img_user, 2);

                stack_pending_member.Children.Add(new StackLayout() { Orientation = StackOrientation.Horizontal, Children = { user_name, request_info } }, 1, 0);
                stack_pending_member.Children.Add(user_number, 1, 1);
                stack_pending_member.Children.Add(layout_accept, 2, 0);
                stack_pending_member.Children.Add(layout_reject, 2, 1);

                main_layout.Children.Add(stack_pending_member);
            }

            // Horizontal orientation lets the blocks, each PENDING_MEMBER_BLOCK_WIDTH wide, extend
            // past the screen width.
            return new ScrollView()
            {
                Orientation = ScrollOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = main_layout,
            };
        }

        /// <summary>
        /// Builds the class member view.
        /// </summary>
        private void BuildClassMemberView()
        {
            // create title and line
            var label_class_member_title = new Label()
            {
                TextColor = ConstantValue.TEXT_GRAY,
                Text = ConstantValue.LABEL_CLASS_MEMBER_LIST,
                FontSize = ConstantValue.SIZE_EXTRA_MEDIUM * Utility.ScreenHeightRatio
            };

            // Appends to _layout_class_members without clearing it, so it relies on the layout
            // being empty: new at the first build and cleared by RefreshMember later. The pending
            // strip is added only when there is at least one request and
            // Settings.UserIsBzrSettings is true, and it goes in first so that it sits above the
            // title.
            if (_viewModel.PendingMembers != null && _viewModel.PendingMembers.Length > 0 && Helpers.Settings.UserIsBzrSettings)
            {
                _layout_class_members.Children.Add(this.BuildPendingMemberView());
            }

            _layout_class_members.Children.Add(label_class_member_title);
            _layout_class_members.Children.Add(Utility.DrawLine(ConstantValue.GRAY_LINE, Utility.ScreenWidth, 1));

            // members layout
            var class_member_layout = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(ConstantValue.PADDING_VALUE, 0, ConstantValue.PADDING_VALUE, 0)
            };

            // The scroll view is created before the rows are filled so that the member tap
            // handlers can read its Y and ScrollY when they place the popup.
            var scrollView = new ScrollView()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // create member table
            for (int i = 0; i < _viewModel.UserRowCount; i++)
            {
                // create new row
                var stackRow = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    Spacing = ConstantValue.PADDING_VALUE,
                    HeightRequest = ConstantValue.USER_ICON_LIST_HEIGHT * Utility.ScreenHeightRatio
                };

                // Members are placed row by row at index i * UserColumnCount + j. With 7 members,
                // 3 columns and 3 rows, row 2 takes index 6 and stops at j = 1 because 7 >= 7,
                // leaving one member in the last row. Rows past the end of ClassMembers are still
                // added, empty, if UserRowCount is larger than needed.
                for (int j = 0; j < _viewModel.UserColumnCount; j++)
                {
                    if ((i * _viewModel.UserColumnCount + j) >= _viewModel.ClassMembers.Length)
                    {
                        break;
                    }
                    else
                    {
                        UserDetail user = _viewModel.ClassMembers[i * _viewModel.UserColumnCount + j];

                        // create user icon
                        var img_user = new CircleImage()
                        {
                            BorderColor = ConstantValue.BORDER_GRAY,
                            BorderThickness = ConstantValue.BORDER_SIZE_THIN,
                            HeightRequest = ConstantValue.USER_ICON_HEIGHT * Utility.ScreenHeightRatio,
                            WidthRequest = ConstantValue.USER_ICON_HEIGHT * Utility.ScreenHeightRatio,
                            Aspect = Aspect.AspectFill,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Source = user.Avatar == null ? "Images/user_big" : ImageSource.FromUri(new Uri(ConstantValue.SERVER_HOST + user.Avatar))
                        };

                        // create user name
                        var lab_user_name = new Label()
                        {
                            Text = user.FullName ?? string.Empty,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            YAlign = TextAlignment.Center,
                            XAlign = TextAlignment.Center,
                            HeightRequest = (ConstantValue.USER_ICON_LIST_HEIGHT - ConstantValue.USER_ICON_HEIGHT) * Utility.ScreenHeightRatio,
                            TextColor = ConstantValue.TEXT_DARK_GRAY,
                            FontSize = ConstantValue.SIZE_EXTRA_MEDIUM * Utility.ScreenHeightRatio
                        };

                        // The name label's height is the row height minus the avatar height, both
                        // scaled, so the avatar and the name together fill the row's
                        // HeightRequest. FullName falls back to an empty string here, while the
                        // pending blocks use it unchanged.
                        var stack_user = new StackLayout()
                        {
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            HorizontalOptions = LayoutOptions.Start,
                            Orientation = StackOrientation.Vertical,
                            Padding = 0,
                            Spacing = 0,
                            Children = 
                            { 
                                img_user, 
                                lab_user_name,
                            }
                        };

                        var tapGestureRecognizer = new TapGestureRecognizer();

                        // A member tap stores that member's id and name in NewKdbId and NewKdbName
                        // before showing the popup. The popup's own tap then calls SetKdb on the
                        // same view model, so the member tapped last is the one stored when SetKdb
                        // runs.
                        tapGestureRecognizer.Tapped += (sender, e) =>
                        {
                            // show the kdb select popup
                            _viewModel.NewKdbId = user.UserId;
                            _viewModel.NewKdbName = user.FullName;
                            // The popup is placed 50 units right of the tapped cell and 50 units
                            // below the row top as shown: below the pending strip, title and line
                            // above the scroll view, less how far it is scrolled. X and Y are
                            // read at tap time, after layout, so they reflect actual positions.
                            _popupLayout.ShowPopup(
                                _popup_content,
                                Constraint.Constant(stack_user.X + 50),
                                Constraint.Constant(_layout_class_members.Y + scrollView.Y + stackRow.Y - scrollView.ScrollY + 50));
                        };

                        // The recognizer sits on the whole avatar-and-name stack, so tapping
                        // either part opens the popup.
                        stack_user.GestureRecognizers.Add(tapGestureRecognizer);

                        stackRow.Children.Add(stack_user);
                    }
                }

                class_member_layout.Children.Add(stackRow);
            }

            // The scroll view is appended last, after the optional pending strip, the title and
            // the line. Only the member rows scroll, and the content above takes its space from
            // the 6-star row.
            scrollView.Content = class_member_layout;

            _layout_class_members.Children.Add(scrollView);
        }

        /// <summary>
        /// Builds the class group.
        /// </summary>
        private void BuildClassGroup()
        {
            // create title and line
            var label_class_member_title = new Label()
            {
                TextColor = ConstantValue.TEXT_GRAY,                
                Text = ConstantValue.LABEL_CLASS_GROUP_LIST,
                FontSize = ConstantValue.SIZE_EXTRA_MEDIUM * Utility.ScreenHeightRatio
            };

            // Like BuildClassMemberView, this method only appends, so RefreshGroup clears
            // _layout_group before calling it.
            _layout_group.Children.Add(label_class_member_title);
            _layout_group.Children.Add(Utility.DrawLine(ConstantValue.GRAY_LINE, Utility.ScreenWidth, 1));

            // members layout
            var class_member_layout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = ConstantValue.PADDING_VALUE,
                HeightRequest = ConstantValue.MYCLASS_BLOCK_HEIGHT 
            };

            // ClassGroups is read without a null check, so the load must have set it; an empty
            // array still yields the add block on its own.
            for (int i = 0; i < _viewModel.ClassGroups.Length; i++)
            {
                class_member_layout.Children.Add(this.CreateGroupBlock(_viewModel.ClassGroups[i]));
            }

            // The add block is appended after every group block, so it always ends the horizontal
            // list.
            class_member_layout.Children.Add(this.CreateAddClassBlock());
            
            var scrollView = new ScrollView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = ScrollOrientation.Horizontal,
            };

            scrollView.Content = class_member_layout;

            _layout_group.Children.Add(scrollView);
        }

        /// <summary>
        /// Creates the group block.
        /// </summary>
        /// <returns>The group block.</returns>
        private View CreateGroupBlock(Group group)
        {
            // Each block is a light gray tile MYCLASS_BLOCK_WIDTH wide whose height scales with
            // ScreenHeightRatio. The group name takes the left 75% and a theme-coloured panel with
            // the icon and member count takes the right 25%.
            var layout = new RelativeLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = 0,
                BackgroundColor = ConstantValue.BG_LIGHT_GRAY,
                WidthRequest = ConstantValue.MYCLASS_BLOCK_WIDTH,
                HeightRequest = ConstantValue.MYCLASS_BLOCK_HEIGHT * Utility.ScreenHeightRatio,
            };

            // generate the text of group name
            var lab_group_name = new Label()
            {
                Text = group.GroupName,
                TextColor = ConstantValue.TEXT_DARK_GRAY,
                FontSize = ConstantValue.SIZE_LARGE * Utility.ScreenHeightRatio,
                VerticalOptions = LayoutOptions.Start,
                YAlign = TextAlignment.Center,
            }; 

            // generate the icon
            var img_user = new Image()
            {
                Source = ImageSource.FromFile("Images/icon_group"),
                Aspect = Aspect.AspectFit,
                WidthRequest = ConstantValue.ICON_HEIGHT * 1.5,
                HeightRequest = ConstantValue.ICON_HEIGHT * 1.5,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End
            };

            var label_count = new Label()
            {
                Text = group.MemberCount.ToString(),
                TextColor = ConstantValue.TEXT_WHITE,
                FontSize = ConstantValue.SIZE_LARGE,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center
            };

            var icon_layout = new Grid()
            {
                BackgroundColor = ConstantValue.THEME_COLOR
            };

            // The panel's 3:2 star rows give the group icon the top 60% and the member count the
            // bottom 40%; on a tile 100 units tall that is 60 and 40.
            icon_layout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(3, GridUnitType.Star) });
            icon_layout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2, GridUnitType.Star) });

            icon_layout.Children.Add(img_user, 0, 0);
            icon_layout.Children.Add(label_count, 0, 1);

            // add view to layout
            layout.Children.Add(lab_group_name, Constraint.Constant(ConstantValue.PADDING_VALUE), Constraint.Constant(0), Constraint.RelativeToParent(parent => parent.Width * 0.75), Constraint.RelativeToParent(parent => parent.Height));
            // On a tile 200 units wide, the icon panel starts at x = 150 and is 50 wide and full
            // height.
            layout.Children.Add(icon_layout, Constraint.RelativeToParent(parent => parent.Width * 0.75), Constraint.Constant(0), Constraint.RelativeToParent(parent => parent.Width * 0.25), Constraint.RelativeToParent(parent => parent.Height));

            var tapGestureRecognizer = new TapGestureRecognizer();

            // The group page receives all class members, this group and ClassId with every
            // occurrence of LABEL_CLASS_NO removed by Replace.
            tapGestureRecognizer.Tapped += async (sender, e) =>
            {
                await Navigation.PushAsync(new MyClassGroupPage(_viewModel.ClassMembers, group, _viewModel.ClassId.Replace(ConstantValue.LABEL_CLASS_NO, string.Empty)));
            };

            layout.GestureRecognizers.Add(tapGestureRecognizer);
            return layout;
        }

        /// <summary>
        /// create add class ui
        /// </summary>
        /// <returns>The add class block.</returns>
        private RelativeLayout CreateAddClassBlock()
        {
            // Has the same tile shape as a group block, except that its height is the unscaled
            // MYCLASS_BLOCK_HEIGHT.
            var layout = new RelativeLayout()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Padding = 0,
                BackgroundColor = ConstantValue.BG_LIGHT_GRAY,
                HeightRequest = ConstantValue.MYCLASS_BLOCK_HEIGHT,
                WidthRequest = ConstantValue.MYCLASS_BLOCK_WIDTH,
            };

            var btn_add_group = new Label()
            {
                Text = ConstantValue.LABEL_ADD_GROUP,
                TextColor = ConstantValue.TEXT_DARK_GRAY,
                FontSize = ConstantValue.SIZE_LARGE,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                YAlign = TextAlignment.Center
            };

            var addClassImage = new Image()
            {
                Source = ImageSource.FromFile("Images/icon_add"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = ConstantValue.ICON_HEIGHT + 10,
                WidthRequest = ConstantValue.ICON_HEIGHT + 10
            };

            var imgLayout = new RelativeLayout()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = ConstantValue.TEXT_GRAY
            };

            // The add icon is centred by subtracting half its fixed size from half the panel's
            // size. In a 50 by 100 panel with a 30-unit icon, it lands at (10, 35).
            imgLayout.Children.Add(addClassImage, Constraint.RelativeToParent(parent => (parent.Width * 0.5) - ((ConstantValue.ICON_HEIGHT + 10) * 0.5)), Constraint.RelativeToParent(parent => (parent.Height * 0.5) - (((ConstantValue.ICON_HEIGHT + 10) * 0.5))), Constraint.Constant(ConstantValue.ICON_HEIGHT + 10), Constraint.Constant(ConstantValue.ICON_HEIGHT + 10));

            layout.Children.Add(btn_add_group, Constraint.Constant(ConstantValue.PADDING_VALUE), Constraint.Constant(0), Constraint.RelativeToParent(parent => parent.Width * 0.75), Constraint.RelativeToParent(parent => parent.Height));
            layout.Children.Add(imgLayout, Constraint.RelativeToParent(parent => parent.Width * 0.75), Constraint.Constant(0), Constraint.RelativeToParent(parent => parent.Width * 0.25), Constraint.RelativeToParent(parent => parent.Height));

            var tapGestureRecognizer = new TapGestureRecognizer();

            // Passing null in place of a group is the only difference from a group block's tap;
            // the members and the stripped ClassId are built the same way.
            tapGestureRecognizer.Tapped += async (sender, e) =>
            {
                // open the new group view
                await Navigation.PushAsync(new MyClassGroupPage(_viewModel.ClassMembers, null, _viewModel.ClassId.Replace(ConstantValue.LABEL_CLASS_NO, string.Empty)));
            };

            layout.GestureRecognizers.Add(tapGestureRecognizer);
            return layout;
        }
        #endregion

        /// <summary>
        /// The stored flag must be a bool, because the cast throws otherwise. When it is true, only
        /// the group section is reloaded, not the members. RefreshGroup returns as soon as its task
        /// starts, so the flag is reset to false before the reload finishes, and later appearances
        /// do not reload again.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // judge whether page need to refresh
            if (Application.Current.Properties.ContainsKey(ConstantValue.REFRESH_FLAG) && (bool)Application.Current.Properties[ConstantValue.REFRESH_FLAG])
            {
                this.RefreshGroup();

                // reset refresh flag
                Application.Current.Properties[ConstantValue.REFRESH_FLAG] = false;
            }
        }

        /// <summary>
        /// Clearing the flag when the page is left means that only a true value written after this
        /// page disappeared, for example while a pushed page is shown, triggers the group reload
        /// when it reappears. If the key never existed, it stays absent.
        /// </summary>
        protected override void OnDisappearing()
        {
            // judge whether page need to refresh
            if (Application.Current.Properties.ContainsKey(ConstantValue.REFRESH_FLAG))
            {
                // reset refresh flag
                Application.Current.Properties[ConstantValue.REFRESH_FLAG] = false;
            }
        }
    }
}
