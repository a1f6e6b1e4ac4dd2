/*
 * Builds a registration screen in code. It layers a full-page background image under a grid that
 * holds account-name, cellphone, password and verification-code entries, a fetch-code link with a
 * countdown label, and back and next buttons. The constructor resolves a RegisterViewModel and
 * sets it as BindingContext, so every property-name binding below resolves against it.
 * InitializeComponents builds the inner layout and wraps it in an outer RelativeLayout that
 * overlays an activity indicator bound to IsLoading. Focusing any entry slides the inner layout
 * up, and unfocusing slides it back.
 */
namespace BrireRel.Pages
{
    using System;

    using Autofac;
    using XLabs.Forms.Controls;

    using BrireRel.CustomControls;
    using BrireRel.Helpers;

    using Xamarin.Forms;
    using ViewModels;

    public class RegisterPage : ContentPage
    {
        /// <summary>
        /// Resolved once in the constructor. It is also called directly by the fetch-code tap
        /// handler, not only through bindings.
        /// </summary>
        private RegisterViewModel _viewModel;

        /// <summary>
        /// Inner layout holding the background and form. The focus handlers translate this layout,
        /// not the outer wrapper, so the loading indicator does not move with it.
        /// </summary>
        private RelativeLayout _page_layout;

        private Image _image_eye;

        /// <summary>
        /// Kept as a field so the eye tap handler and OnAppearing can flip its IsPassword flag
        /// after construction.
        /// </summary>
        private UnderlineEntry _password;

        public RegisterPage()
        {
            using (AppContainer.Container.BeginLifetimeScope())
            {
                // Passes this page's Navigation to the view model as a named constructor parameter
                // under the key ConstantValue.PARAMETER_NAVIGATION.
                this._viewModel = AppContainer.Container.Resolve<RegisterViewModel>(
                    new NamedParameter(ConstantValue.PARAMETER_NAVIGATION, this.Navigation));
            }

            // The SetBinding calls in InitializeComponents name view-model properties, including
            // the indicator's "IsLoading", and they resolve against this context.
            this.BindingContext = this._viewModel;
            NavigationPage.SetHasNavigationBar(this, false);
            this.InitializeComponents();
            this.BackgroundColor = ConstantValue.NAVIGATION_BAR_COLOR;
        }

        private void InitializeComponents()
        {
            this._page_layout = new RelativeLayout
                                    {
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        VerticalOptions = LayoutOptions.FillAndExpand,
                                        BackgroundColor = ConstantValue.BG_WHITE
                                    };

            // Added first so every later child draws above it. It is pinned at (0,0) and sized to
            // the parent, and AspectFill crops the image to cover the whole area instead of
            // letterboxing it.
            this._page_layout.Children.Add(
                new Image
                    {
                        Source = ImageSource.FromFile("Images/landing2"),
                        Aspect = Aspect.AspectFill
                    },
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));

            var label_account_name_entry = new UnderlineEntry
                {
                    Placeholder = ConstantValue.LABEL_ENTER_ACCOUNTNAME,
                    Style = (Style)Application.Current.Resources[ConstantValue.HOME_ENTRY_STYLE],
                    Keyboard = Keyboard.Text,
                    FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
                };
            // Entry.Text binds two-way by default, so typed text flows back into the view model's
            // Email property.
            label_account_name_entry.SetBinding(Entry.TextProperty, RegisterViewModel.EmailPropertyName);
            label_account_name_entry.Focused += this.Entry_Focused;
            label_account_name_entry.Unfocused += this.Entry_UnFocused;

            var label_cellphone_entry = new UnderlineEntry()
                {
                    Placeholder = ConstantValue.LABEL_ENTER_CELLNUMBER,
                    Style = (Style)Application.Current.Resources[ConstantValue.HOME_ENTRY_STYLE],
                    Keyboard = Keyboard.Numeric,
                    FontSize = ConstantValue.SIZE_EXTRA_MEDIUM
                };
            label_cellphone_entry.SetBinding(Entry.TextProperty, RegisterViewModel.TelephonePropertyName);
            label_cellphone_entry.Focused += this.Entry_Focused;
            label_cellphone_entry.Unfocused += this.Entry_UnFocused;

            this._password = new UnderlineEntry
            {
                Placeholder = ConstantValue.LABEL_PASSWORD + " (" + ConstantValue.LABEL_PASSWORD_RULE + ")",
                Style = (Style)Application.Current.Resources[ConstantValue.HOME_ENTRY_STYLE],
                Keyboard = Keyboard.Text,
                IsPassword = true,
                FontSize = ConstantValue.SIZE_EXTRA_MEDIUM
            };

            this._password.SetBinding(Entry.TextProperty, RegisterViewModel.PasswordPropertyName);
            this._password.Focused += this.Entry_Focused;
            this._password.Unfocused += this.Entry_UnFocused;

            this._image_eye = new Image()
            {
                Source = ImageSource.FromFile("Images/icon_eye"),
                HeightRequest = 15,
                WidthRequest = 15,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.End,
            };

            var show_password = new TapGestureRecognizer();
            // Each tap inverts the masking, so taps alternate masked, plain, masked, and so on.
            show_password.Tapped += (sender, e) =>
            {
                this._password.IsPassword = !this._password.IsPassword;
            };

            this._image_eye.GestureRecognizers.Add(show_password);

            var label_verify_entry = new UnderlineEntry()
                {
                    Placeholder = ConstantValue.LABEL_VERIFY_CODE,
                    Style = (Style)Application.Current.Resources[ConstantValue.HOME_ENTRY_STYLE],
                    Keyboard = Keyboard.Numeric,
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = ConstantValue.SIZE_EXTRA_MEDIUM
                };
            // Unlike the three entries above, this entry gets no column span, so it occupies only
            // the first column of its row.
            label_verify_entry.SetBinding(Entry.TextProperty, RegisterViewModel.VerifyCodePropertyName);
            label_verify_entry.Focused += this.Entry_Focused;
            label_verify_entry.Unfocused += this.Entry_UnFocused;

            var verify_code_button = new ExtendedLabel
                                         {
                                             Text = ConstantValue.LABEL_RETRIEVE_VERIFY_CODE,
                                             IsUnderline = true,
                                             TextColor = ConstantValue.THEME_COLOR,
                                             HorizontalOptions = LayoutOptions.Center,
                                             FontSize = ConstantValue.SIZE_MEDIUM
                                         };
            // The link's enabled state follows EnableFetchCode in the view model.
            verify_code_button.SetBinding(IsEnabledProperty, RegisterViewModel.EnableFetchCodePropertyName);

            var timer = new Label
            {
                TextColor = ConstantValue.THEME_COLOR,
                FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
                WidthRequest = 20
            };

            // Shows the view model's Time value in a narrow 20-unit-wide label beside the link.
            timer.SetBinding(Label.TextProperty, RegisterViewModel.TimePropertyName);

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (sender, e) =>
                {
                    // The link is a label, not a button, so it invokes the view model method
                    // through a tap gesture instead of a bound Command.
                    await this._viewModel.ExecuteSendVerifyCommand();
                };

            verify_code_button.GestureRecognizers.Add(tapGestureRecognizer);

            var backButton = new Button
                                 {
                                     Text = ConstantValue.LABEL_BACK,
                                     Style = (Style)Application.Current.Resources[ConstantValue.THEME_BUTTON_STYLE],
                                     HorizontalOptions = LayoutOptions.FillAndExpand,
                                     FontSize = ConstantValue.SIZE_MEDIUM
                                 };

            // Binding Command lets the button's enabled state follow the command's CanExecute.
            backButton.SetBinding(Button.CommandProperty, RegisterViewModel.BackCommandPropertyName);

            var sendButton = new Button
                                 {
                                     Text = ConstantValue.LABEL_NEXT,

                                     Style = (Style)Application.Current.Resources[ConstantValue.THEME_BUTTON_STYLE],
                                     HorizontalOptions = LayoutOptions.FillAndExpand,
                                     FontSize = ConstantValue.SIZE_MEDIUM
                                 };
            sendButton.SetBinding(Button.CommandProperty, RegisterViewModel.RegisterCommandPropertyName);

            var grid = new Grid
                           {
                               VerticalOptions = LayoutOptions.CenterAndExpand,
                               HorizontalOptions = LayoutOptions.Center,
                               ColumnSpacing = 5,
                               RowSpacing = 10,
                               WidthRequest = ConstantValue.ENTRY_WIDTH + 20,
                               Padding = ConstantValue.PADDING_VALUE
                           };

            // Five fixed-height rows, top to bottom: account name, cellphone, password,
            // verification code, and buttons.
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(ConstantValue.ENTRY_HEIGHT, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(ConstantValue.ENTRY_HEIGHT, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(ConstantValue.ENTRY_HEIGHT, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(ConstantValue.ENTRY_HEIGHT, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(ConstantValue.ENTRY_HEIGHT, GridUnitType.Absolute) });

            // The three star columns share the width left after the 20-unit column and spacing in
            // a 2:1.5:0.5 ratio. For example, 200 units of star space become 100, 75 and 25.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Absolute) });

            // Children.Add takes the column first, then the row. The three text entries span the
            // star columns, which leaves column 3 for the eye icon on the password row.
            grid.Children.Add(label_account_name_entry, 0,0);
            Grid.SetColumnSpan(label_account_name_entry, 3);
            grid.Children.Add(label_cellphone_entry, 0, 1);
            Grid.SetColumnSpan(label_cellphone_entry, 3);
            grid.Children.Add(this._password, 0, 2);
            Grid.SetColumnSpan(this._password, 3);
            grid.Children.Add(this._image_eye, 3, 2);
            // Row 3 places the code entry, the fetch link and the countdown side by side. Column 3
            // of this row stays empty.
            grid.Children.Add(label_verify_entry, 0,3);
            grid.Children.Add(verify_code_button, 1, 3);
            grid.Children.Add(timer, 2, 3);
            grid.Children.Add(backButton, 0, 4);
            // Back takes column 0, and next spans columns 1 and 2.
            grid.Children.Add(sendButton, 1, 4);
            Grid.SetColumnSpan(sendButton, 2);

            // X centres the grid on Utility.ScreenWidth rather than on the parent's width. For
            // example, with a screen width of 360 and an entry width of 280, X is 180 - 150 = 30.
            // Y starts at 60% of the height on iOS and 65% on Android, and the height takes the
            // remaining 40% or 35%, so the grid ends at the parent's bottom edge. The third
            // OnPlatform argument, 0, applies on other platforms.
            this._page_layout.Children.Add(grid, Constraint.RelativeToParent((parent) => { return Utility.ScreenWidth * 0.5 - (ConstantValue.ENTRY_WIDTH + 20) * 0.5; }),
                Constraint.RelativeToParent((parent) => { return Device.OnPlatform(parent.Height * 0.6, parent.Height * 0.65, 0); }),
                Constraint.Constant(ConstantValue.ENTRY_WIDTH + 20),
                Constraint.RelativeToParent((parent) => { return Device.OnPlatform(parent.Height * 0.4, parent.Height * 0.35, 0); }));

            this.Padding = new Thickness(0);

            this.BackgroundColor = ConstantValue.NAVIGATION_BAR_COLOR;

            // The page shows the wrapper, not _page_layout itself, so the loading indicator floats
            // above the translated form.
            this.Content = this.CreateLoadingIndicatorRelativeLayout(this._page_layout);
        }

        /// <summary>
        /// Builds an indicator that inherits the page's BindingContext. IsVisible and IsRunning are
        /// both bound to IsLoading, so it is hidden and idle unless the view model is loading.
        /// </summary>
        protected ActivityIndicator CreateLoadingIndicator()
        {
            var activityIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
            };
            activityIndicator.SetBinding(ActivityIndicator.IsVisibleProperty, "IsLoading");
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");

            return activityIndicator;
        }

        /// <summary>
        /// Fills the wrapper with the given content and then adds the indicator. Because the
        /// indicator is added second, it draws above the content. Its top-left corner is placed 16
        /// units up and left of the parent's centre.
        /// </summary>
        protected RelativeLayout CreateLoadingIndicatorRelativeLayout(View content)
        {
            var relativeLayout = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            var activityIndicator = this.CreateLoadingIndicator();

            relativeLayout.Children.Add(
                content,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));
            relativeLayout.Children.Add(
                activityIndicator,
                Constraint.RelativeToParent(parent => parent.Width / 2 - 16),
                Constraint.RelativeToParent(parent => parent.Height / 2 - 16));

            return relativeLayout;
        }

        private void Entry_Focused(object sender, FocusEventArgs e)
        {
            // Starts the slide animation without awaiting it, so the move runs alongside focus
            // handling. Every entry shares this handler and uses the same -250 offset.
            this._page_layout.TranslateTo(0, -250);
        }

        private void Entry_UnFocused(object sender, FocusEventArgs e)
        {
            // Returns the form to its resting position when any entry loses focus.
            this._page_layout.TranslateTo(0, 0);
        }

        protected override void OnAppearing()
        {
            // Forces masking back on each time the page appears, so a password revealed with the
            // eye is hidden again after the user navigates away and returns.
            base.OnAppearing();
            this._password.IsPassword = true;
        }
    }
}
