/*
 * Builds the form for changing the phone number: a numeric entry for the new number, a code entry
 * beside a tappable link that requests a code and a label for the remaining seconds, and a confirm
 * button. Every control binds by property name to a ChangeCellphoneViewModel resolved with this
 * page's Navigation, so the number, code, countdown and confirm command all live in the view model
 * and the page only arranges them. The form fills the space below the navigation bar in
 * _page_layout, and that layout is wrapped by the base's loading-indicator layout.
 */
using Autofac;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using BrireRel.CustomControls;
using BrireRel.Helpers;
using BrireRel.ViewModels;

namespace BrireRel.Pages
{
    /// <summary>
    /// 更换手机号: the new number, a code sent to it, and 确定.
    /// </summary>
    public class ChangeCellphonePage : BaseContentPage
    {
        /// <summary>
        /// Kept in a field because the code link calls the view model directly instead of going
        /// through a bound command.
        /// </summary>
        private ChangeCellphoneViewModel _viewModel;

        public ChangeCellphonePage()
        {
            // The view model pops this page through the Navigation passed by name.
            using (AppContainer.Container.BeginLifetimeScope())
            {
                // Resolved from the root container, not from the lifetime scope opened around it,
                // so disposing that scope does not dispose the view model.
                _viewModel = AppContainer.Container.Resolve<ChangeCellphoneViewModel>(new NamedParameter(ConstantValue.PARAMETER_NAVIGATION, Navigation));
            }
            BindingContext = _viewModel;

            InitializeNavbar(ConstantValue.LABEL_MODIFY_CELL);
            InitializeComponents();
        }

        private void InitializeComponents()
        {
            var entry_cellphone = new UnderlineEntry
            {
                Style = (Style)Application.Current.Resources[ConstantValue.HOME_ENTRY_STYLE],
                Placeholder = ConstantValue.LABEL_ENTER_CELLNUMBER,
                Keyboard = Keyboard.Numeric,
                FontSize = ConstantValue.SIZE_LARGE,
                WidthRequest = Utility.ScreenWidth * 0.8,
                HorizontalOptions = LayoutOptions.Center
            };
            // Entry.Text binds two-way by default, so typing updates the view model's number.
            entry_cellphone.SetBinding(Entry.TextProperty, ChangeCellphoneViewModel.CellNumberPropertyName);

            // The widths add up to the phone entry's 0.8 of the screen: 0.5W − 2S for the entry,
            // 0.3W − 20 for the link and 20 for the timer give 0.8W − 2S, and the two S gaps of
            // the horizontal stack bring the row back to 0.8W.
            var entry_verify_code = new UnderlineEntry
            {
                Style = (Style)Application.Current.Resources[ConstantValue.HOME_ENTRY_STYLE],
                Placeholder = ConstantValue.LABEL_VERIFY_CODE,
                WidthRequest = Utility.ScreenWidth * 0.5 - 2 * ConstantValue.CONTROL_SPACING,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = ConstantValue.SIZE_LARGE,
                Keyboard = Keyboard.Numeric
            };
            entry_verify_code.SetBinding(Entry.TextProperty, ChangeCellphoneViewModel.VerifyCodePropertyName);

            var retrieve_verify_code = new ExtendedLabel
            {
                Text = ConstantValue.LABEL_RETRIEVE_VERIFY_CODE,
                IsUnderline = true,
                TextColor = ConstantValue.THEME_COLOR,
                WidthRequest = Utility.ScreenWidth * 0.3 - 20,
                FontSize = ConstantValue.SIZE_EXTRA_MEDIUM
            };
            // Disabled while the 60 s countdown runs.
            retrieve_verify_code.SetBinding(IsEnabledProperty, ChangeCellphoneViewModel.RetrieveButtonEnabledPropertyName);
            var retrieve_tap = new TapGestureRecognizer();
            // The code is requested through this direct call, unlike the confirm button, which
            // uses a bound command.
            retrieve_tap.Tapped += async (sender, e) => await _viewModel.ExecuteRetrieveCode();
            retrieve_verify_code.GestureRecognizers.Add(retrieve_tap);

            // The fixed width of 20 holds the countdown digits.
            var verify_code_time = new Label { TextColor = ConstantValue.THEME_COLOR, FontSize = ConstantValue.SIZE_EXTRA_MEDIUM, WidthRequest = 20 };
            verify_code_time.SetBinding(Label.TextProperty, ChangeCellphoneViewModel.TimePropertyName);

            var button_confirm = new Button
            {
                Style = (Style)Application.Current.Resources[ConstantValue.THEME_BUTTON_STYLE],
                WidthRequest = ConstantValue.ENTRY_WIDTH,
                Text = ConstantValue.LABEL_CONFIRM
            };
            // With a command bound, the button's enabled state follows the command's CanExecute.
            button_confirm.SetBinding(Button.CommandProperty, ChangeCellphoneViewModel.ConfirmCommandPropertyName);

            var form = new StackLayout
            {
                Padding = new Thickness(0, ConstantValue.PADDING_VALUE * 2, 0, 0),
                Spacing = 20,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Children = {
                    entry_cellphone,
                    new StackLayout {
                        Spacing = ConstantValue.CONTROL_SPACING,
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Children = { entry_verify_code, retrieve_verify_code, verify_code_time }
                    },
                    button_confirm
                }
            };

            // The form starts below the bar and takes the rest of the height; for example, a
            // parent 600 tall with a bar of 50 puts the form at y 50 with height 550.
            _page_layout.Children.Add(form,
                Constraint.Constant(0),
                Constraint.Constant(ConstantValue.NAV_BAR_HEIGHT),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height - ConstantValue.NAV_BAR_HEIGHT));

            // Runs last, so the form is already inside _page_layout when it is wrapped with the
            // loading indicator.
            Content = CreateLoadingIndicatorRelativeLayout(_page_layout);
        }
    }
}
