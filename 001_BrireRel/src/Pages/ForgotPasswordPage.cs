/*
 * Builds a password-reset screen entirely in code, with every control bound to a
 * ResetPasswordViewModel resolved from the Autofac container. The screen has a custom navigation
 * bar with a tappable back control, a row with a verification-code entry, a tappable retrieve link
 * and a narrow time label, then two password entries and a confirm button. The constructor sets
 * the view model as the page's binding context before any control exists. It then creates
 * _page_layout, fills it through InitializeNavbar and InitializeComponents, and finally wraps it
 * in a second RelativeLayout that overlays an activity indicator bound to IsLoading.
 */
using System;
using Xamarin.Forms;
using BrireRel.Helpers;
using XLabs.Forms.Controls;
using BrireRel.CustomControls;
using Autofac;
using BrireRel.ViewModels;

namespace BrireRel.Pages
{
    /// <summary>
    /// 找回密码界面
    /// </summary>
    public class ForgotPasswordPage : ContentPage
    {

        #region 私有变量
        private UnderlineEntry _entry_verify_code;

        private UnderlineEntry _entry_password;

        private UnderlineEntry _entry_confirm_password;

        private Button _button_confirm;

        private ResetPasswordViewModel _viewModel;

        private ExtendedLabel _retrieve_verify_code;

        private Label _verify_code_time;

        private RelativeLayout _page_layout;

        private Grid _baseNavbar;
        #endregion

        #region 构造函数
        public ForgotPasswordPage()
        {
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                // Passes this page's Navigation as a named constructor parameter, under the name
                // held in PARAMETER_NAVIGATION.
                _viewModel = AppContainer.Container.Resolve<ResetPasswordViewModel>(new Autofac.NamedParameter(ConstantValue.PARAMETER_NAVIGATION, Navigation));
            }
            // Set on the page itself, so every control added later inherits the view model as its
            // binding context, including the indicator bound to IsLoading.
            BindingContext = _viewModel;
            // Must be created here, before InitializeNavbar and InitializeComponents, because both
            // add children to it and would throw a NullReferenceException if it were still null.
            _page_layout = new RelativeLayout() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = ConstantValue.BG_WHITE };

            InitializeNavbar(ConstantValue.LABEL_RETRIEVE_PASSWORD);

            //修改原生的内边距
            Padding = ConstantValue.PAGE_PADDING;

            BackgroundColor = ConstantValue.THEME_COLOR;

            NavigationPage.SetBackButtonTitle(this, ConstantValue.LABEL_BACK);

            // The system navigation bar is hidden, so the Grid built in InitializeNavbar is the
            // only bar shown on this page.
            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponents();
        }
        #endregion

        #region 方法
        /// <summary>
        /// Builds a three-column bar with the back control in the left column and the title in the
        /// middle, then pins it to the top of _page_layout at full width and a fixed height of
        /// NAV_BAR_HEIGHT.
        /// </summary>
        protected void InitializeNavbar(string title)
        {
            _baseNavbar = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = ConstantValue.NAVIGATION_BAR_COLOR,

                HeightRequest = ConstantValue.NAV_BAR_HEIGHT,
                ColumnSpacing = 0,
                Padding = new Thickness(ConstantValue.PADDING_VALUE, 0, ConstantValue.PADDING_VALUE, 0)
            };

            // The star widths 2, 6 and 2 sum to 10, so the columns get 20%, 60% and 20% of the
            // width left after padding. The third column stays empty, which keeps the title
            // centred opposite the back control.
            _baseNavbar.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
            _baseNavbar.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(6, GridUnitType.Star) });
            _baseNavbar.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
            var left = new StackLayout()
            {
                Padding = 0,
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    new Image()
                    {
                        Source ="Images/arrow_left",
                        VerticalOptions=LayoutOptions.Center,
                        HorizontalOptions=LayoutOptions.Start,
                        Aspect=Aspect.AspectFit,
                        WidthRequest=ConstantValue.ICON_HEIGHT,
                        HeightRequest=ConstantValue.ICON_HEIGHT,
                    }
                    ,
                    new Label()
                    {
                        TextColor=ConstantValue.THEME_COLOR,
                        FontSize=Device.GetNamedSize(NamedSize.Small,typeof(Label)),
                        FontAttributes=FontAttributes.Bold,
                        Text=ConstantValue.LABEL_BACK,
                        VerticalOptions=LayoutOptions.CenterAndExpand,
                        HorizontalOptions=LayoutOptions.StartAndExpand,
                        HeightRequest=_baseNavbar.HeightRequest,
                        VerticalTextAlignment=TextAlignment.Center

                    }
                }
            };
            var backTapGestureRecognizer = new TapGestureRecognizer();
            // The recognizer sits on the whole left stack, so tapping either the arrow or the
            // label pops this page off the navigation stack.
            backTapGestureRecognizer.Tapped += async (sender, e) => await Navigation.PopAsync();
            left.GestureRecognizers.Add(backTapGestureRecognizer);
            var center = new Label()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = title,
                TextColor = Helpers.ConstantValue.THEME_COLOR,
                FontSize = Helpers.ConstantValue.SIZE_EXTRA_LARGE,
                WidthRequest = 150,
                HeightRequest = _baseNavbar.HeightRequest
            };

            _baseNavbar.Children.Add(left, 0, 0);
            _baseNavbar.Children.Add(center, 1, 0);

            // Pinned at the origin, with a width that follows the parent and a constant height, so
            // the bar stretches on rotation but never grows taller.
            _page_layout.Children.Add(_baseNavbar,
                                    Constraint.Constant(0),
                                    Constraint.Constant(0),
                                    Constraint.RelativeToParent(parent =>
                                    {
                                        return parent.Width;
                                    }),
                                    Constraint.Constant(ConstantValue.NAV_BAR_HEIGHT)
                                    );
        }
        //初始化控件 
        private void InitializeComponents()
        {
            // Width is half the screen minus two spacings so the row still fits the retrieve link
            // (0.3 screen minus 20) and the 20-wide time label. With a 360 screen and a spacing of
            // 10, that gives 160 + 88 + 20 plus the gaps.
            _entry_verify_code = new UnderlineEntry
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources[ConstantValue.HOME_ENTRY_STYLE],
                Placeholder = ConstantValue.LABEL_VERIFY_CODE,
                WidthRequest = Utility.ScreenWidth * 0.5 - 2 * ConstantValue.CONTROL_SPACING,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = ConstantValue.SIZE_LARGE,
                Keyboard = Keyboard.Numeric
            };
            // Entry.Text binds two-way by default, so typed digits flow into the view model
            // property named by VerifyCodePropertyName.
            _entry_verify_code.SetBinding(Entry.TextProperty, ResetPasswordViewModel.VerifyCodePropertyName);


            _entry_password = new UnderlineEntry
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources[ConstantValue.HOME_ENTRY_STYLE],
                Placeholder = ConstantValue.LABEL_ENTER_PASSWORD_SHORT,
                Keyboard = Keyboard.Default,
                FontSize = ConstantValue.SIZE_LARGE,
                WidthRequest = Utility.ScreenWidth * 0.8,
                HorizontalOptions = LayoutOptions.Center,
                IsPassword = true,
            };
            // Like the code entry, the password and confirm entries push their text into the view
            // model; the comparison of the two values is left to the view model.
            _entry_password.SetBinding(Entry.TextProperty, ResetPasswordViewModel.PasswordPropertyName);

            _entry_confirm_password = new UnderlineEntry
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources[ConstantValue.HOME_ENTRY_STYLE],
                Placeholder = ConstantValue.LABEL_CONFIRM_PASSWORD,
                Keyboard = Keyboard.Default,
                FontSize = ConstantValue.SIZE_LARGE,
                WidthRequest = Utility.ScreenWidth * 0.8,
                HorizontalOptions = LayoutOptions.Center,
                IsPassword = true,
            };
            _entry_confirm_password.SetBinding(Entry.TextProperty, ResetPasswordViewModel.ConfirmPasswordPropertyName);

            _retrieve_verify_code = new ExtendedLabel
            {
                Text = ConstantValue.LABEL_RETRIEVE_VERIFY_CODE,
                IsUnderline=true,
                TextColor = ConstantValue.THEME_COLOR,
                WidthRequest = Utility.ScreenWidth * 0.3 - 20,
                FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
                
            };
            // The link's enabled state follows the view model's RetrieveButtonEnabled property.
            _retrieve_verify_code.SetBinding(ExtendedLabel.IsEnabledProperty, ResetPasswordViewModel.RetrieveButtonEnabledPropertyName);
            var tapGestureRecognizer = new TapGestureRecognizer();
            // The tap calls ExecuteRetrieveCode on the view model directly instead of going
            // through a bound command.
            tapGestureRecognizer.Tapped += async (sender, e) => await _viewModel.ExecuteRetrieveCode();
            _retrieve_verify_code.GestureRecognizers.Add(tapGestureRecognizer);
            // Shows whatever the view model exposes under TimePropertyName, next to the retrieve
            // link.
            _verify_code_time = new Label { TextColor = ConstantValue.THEME_COLOR, FontSize = ConstantValue.SIZE_EXTRA_MEDIUM, WidthRequest = 20 };
            _verify_code_time.SetBinding(Label.TextProperty, ResetPasswordViewModel.TimePropertyName);

            _button_confirm = new Button
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources[ConstantValue.THEME_BUTTON_STYLE],
                WidthRequest = ConstantValue.ENTRY_WIDTH,
                Text = ConstantValue.LABEL_CONFIRM
            };
            // Bound by a literal string rather than a name constant. If the view model property is
            // renamed, the binding fails silently and the button stops doing anything.
            _button_confirm.SetBinding(Button.CommandProperty, "ConfirmCommand");


            // Stacks the code row, both password entries and the button vertically, 20 apart, with
            // a top padding of twice PADDING_VALUE below the navigation bar.
            var loginGrid = new StackLayout
            {
                Padding = new Thickness(0, ConstantValue.PADDING_VALUE * 2, 0, 0),
                Spacing = 20,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Children = { 
                    new StackLayout{
                        Spacing=ConstantValue.CONTROL_SPACING,
                        Orientation=StackOrientation.Horizontal,
                        HorizontalOptions=LayoutOptions.CenterAndExpand,
                        VerticalOptions=LayoutOptions.Center,
                        Children={_entry_verify_code,_retrieve_verify_code,_verify_code_time}
                    },_entry_password,_entry_confirm_password,_button_confirm
                }
            };
            // Placed directly under the bar so the form fills the remaining space. For example, a
            // 640-high parent with a 44-high bar gives y = 44 and a height of 596.
            _page_layout.Children.Add(
                loginGrid,
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent =>
                {
                    return ConstantValue.NAV_BAR_HEIGHT;
                }),
                Constraint.RelativeToParent(parent =>
                {
                    return parent.Width;
                }),
                Constraint.RelativeToParent(parent =>
                {
                    return parent.Height - ConstantValue.NAV_BAR_HEIGHT;
                })

            );
            // The page shows the wrapper, not _page_layout itself, so the loading indicator can
            // float above the form.
            Content = CreateLoadingIndicatorRelativeLayout(_page_layout);
        }
        /// <summary>
        /// 自定义加载控件
        /// </summary>
        /// <returns>The loading indicator.</returns>
        private ActivityIndicator CreateLoadingIndicator()
        {
            ActivityIndicator indicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
            };
            indicator.SetBinding(ActivityIndicator.IsVisibleProperty, "IsLoading");
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");

            return indicator;
        }
        /// <summary>
        /// Adds the content first at full parent size, then the indicator. In a RelativeLayout,
        /// children added later are drawn on top, so the indicator appears over the form.
        /// </summary>
        private RelativeLayout CreateLoadingIndicatorRelativeLayout(View content)
        {
            RelativeLayout indicatorLayout;

            indicatorLayout = new RelativeLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var indicator = CreateLoadingIndicator();

            indicatorLayout.Children.Add(
                content,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent =>
                {
                    return parent.Width;
                }),
                Constraint.RelativeToParent(parent =>
                {
                    return parent.Height;
                })
            );

            indicatorLayout.Children.Add(
                indicator,
                Constraint.RelativeToParent(parent =>
                {
                    // Only x and y are constrained; the indicator keeps its own measured size and
                    // is offset 16 up and left from the centre point. For a 360 by 640 parent, it
                    // sits at (164, 304).
                    return parent.Width / 2 - 16;
                }),
                Constraint.RelativeToParent(parent =>
                {
                    return parent.Height / 2 - 16;
                })
            );

            return indicatorLayout;
        }
        #endregion
    }
}
