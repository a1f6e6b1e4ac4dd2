/*
 * Builds a login screen in code: a full-page background image, then username and password entries,
 * an eye icon that shows or hides the password, a login button, and register and forgot-password
 * links. All of these are bound to a LoginViewModel resolved from the Autofac container and set as
 * BindingContext before the controls are built. Focusing either entry slides the whole page layout
 * up, and unfocusing slides it back. The finished layout is wrapped in an outer RelativeLayout
 * that draws an activity indicator, bound to the view model's IsLoading, over the centre of the
 * page.
 */
using System;
using Autofac;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using BrireRel.ViewModels;
using BrireRel.Helpers;
using Toasts.Forms.Plugin.Abstractions;
using Toasts.Forms.Plugin;
using ImageCircle.Forms.Plugin.Abstractions;
using BrireRel.CustomControls;
using BrireRel.Dependency;

namespace BrireRel.Pages
{
	public class LoginPage : ContentPage
	{
		UnderlineEntry _password;
		UnderlineEntry _userName;
		StackLayout _login_layout;
		Button _login;
		ExtendedLabel _register;
		ExtendedLabel _forgot_password;
		/// <summary>
		/// Used directly by the register and forgot-password tap handlers, and also set as the
		/// page's BindingContext.
		/// </summary>
		LoginViewModel _viewModel;

        Image _image_eye;
        /// <summary>
        /// Kept as a field so the focus handlers can animate the whole form, background included.
        /// </summary>
        RelativeLayout _page_layout;

		public LoginPage()
		{
			using (AppContainer.Container.BeginLifetimeScope())
			{
                // The named parameter passes this page's Navigation to the view model's
                // constructor under the name ConstantValue.PARAMETER_NAVIGATION.
                _viewModel = AppContainer.Container.Resolve<LoginViewModel>(new Autofac.NamedParameter(ConstantValue.PARAMETER_NAVIGATION, Navigation));
			}

			// Hiding the navigation bar lets the background image reach the top of the screen.
			NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = _viewModel;
			InitializeComponents();
            BackgroundColor = ConstantValue.NAVIGATION_BAR_COLOR;
		}

        void InitializeComponents()
		{
            _page_layout = new RelativeLayout(){ HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = ConstantValue.BG_WHITE };

            // Pinned at (0,0) and sized to the parent's full width and height; it is added first
            // so every later child draws on top of it.
            _page_layout.Children.Add(
                new Image{ 
                    Source = "Images/landing2", 
                    Aspect = Aspect.AspectFill
                }, 
                Constraint.Constant(0), 
                Constraint.Constant(0), 
                Constraint.RelativeToParent(parent=>parent.Width), 
                Constraint.RelativeToParent(parent=>parent.Height)
            );

			_userName = new UnderlineEntry
			{
                Style = (Style)Application.Current.Resources[ConstantValue.HOME_ENTRY_STYLE],
                Placeholder = ConstantValue.LABEL_USERNAME,
				Keyboard = Keyboard.Default,
                FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
                PlaceholderColor = ConstantValue.THEME_COLOR,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Start
			};
			// Entry.Text binds two-way by default, so typing updates LoginName on the view model.
			_userName.SetBinding(Entry.TextProperty, "LoginName");
			_userName.Focused += Entry_Focused;
			_userName.Unfocused += Entry_UnFocused;

            _password = new UnderlineEntry
            {
                Style = (Style)Application.Current.Resources[ConstantValue.HOME_ENTRY_STYLE],
                Placeholder = ConstantValue.LABEL_PASSWORD + " (" + ConstantValue.LABEL_PASSWORD_RULE + ")",
                IsPassword = true,
                FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
                PlaceholderColor = ConstantValue.THEME_COLOR,
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };
            _password.SetBinding(Entry.TextProperty, "Password");
            _password.Focused += Entry_Focused;
            _password.Unfocused += Entry_UnFocused;

            _image_eye = new Image{ 
                Source = "Images/icon_eye",
                HeightRequest = 15,
                WidthRequest = 15,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.End
            };
            var show = new TapGestureRecognizer();
            // Each tap flips masking; OnAppearing restores it to masked.
            show.Tapped += (sender, e) => { _password.IsPassword = !_password.IsPassword; };
            _image_eye.GestureRecognizers.Add(show);

			_login = new Button
			{
                Style = (Style)Application.Current.Resources[ConstantValue.THEME_BUTTON_STYLE],
                Text = ConstantValue.LABEL_LOGIN,
                FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = ConstantValue.ENTRY_WIDTH
			};
			// The button has no click handler of its own, so login runs only through LoginCommand
			// on the binding context.
			_login.SetBinding(Button.CommandProperty, new Binding("LoginCommand"));

			_register = new ExtendedLabel
			{
                TextColor = ConstantValue.THEME_COLOR,
                FontSize = ConstantValue.SIZE_MEDIUM,
                IsUnderline = true,
                Text = ConstantValue.LABEL_REGISTER,
				VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
			};
			var tapREG = new TapGestureRecognizer ();
			tapREG.Tapped += async (sender, e) => {
				await _viewModel.RegisterClick();
			}; 
			_register.GestureRecognizers.Add (tapREG);

			_forgot_password = new ExtendedLabel
			{
                FontSize = ConstantValue.SIZE_MEDIUM,
                TextColor = ConstantValue.THEME_COLOR,
                IsUnderline = true,
                Text = ConstantValue.LABEL_FORGOT_PASSWORD,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.EndAndExpand
			};
			var tapFP = new TapGestureRecognizer ();
			tapFP.Tapped += async (sender, e) => {
				await _viewModel.ForgotPasswordClick();
			}; 
			_forgot_password.GestureRecognizers.Add (tapFP);

			// The extra 20 units over ENTRY_WIDTH leave room for the password entry and the eye
			// icon on one row.
			_login_layout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                WidthRequest = (ConstantValue.ENTRY_WIDTH+20),
                Spacing = 5,
				Children = 
				{
					_userName,
                    new StackLayout
                    { 
                        WidthRequest = (ConstantValue.ENTRY_WIDTH+20),
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Padding = new Thickness(0, 0, 0, ConstantValue.CONTROL_SPACING_SMALL),
                        Children = { 
                            _password,
                            _image_eye
                        }
                    },
					_login,
                    new StackLayout
                    { 
                        WidthRequest = (ConstantValue.ENTRY_WIDTH),
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Children = { 
                            _register,
                            _forgot_password
                        }
                    }
				}
			};

            _page_layout.Children.Add(
                _login_layout, 
                Constraint.Constant(Utility.ScreenWidth*0.5-(((ConstantValue.ENTRY_WIDTH+20)*0.5))),
                Constraint.RelativeToParent(parent=>Device.OnPlatform(parent.Height*.6, parent.Height*.65, 0)), 
                Constraint.RelativeToParent(parent=>ConstantValue.ENTRY_WIDTH+20), 
                Constraint.RelativeToParent(parent=>Device.OnPlatform(parent.Height*.4, parent.Height*.35, 0))
            );

            Padding = 0;
            // The page's content is the outer wrapper, so the indicator sits above the form and
            // the background.
            Content = CreateLoadingIndicatorRelativeLayout(_page_layout);
		}

        void Entry_Focused(object sender, FocusEventArgs e)
        {
            // Moves the layout up 250 units over 250 ms; the returned Task is not awaited, so the
            // animation runs on after the handler returns.
            _page_layout.TranslateTo(0, -250, 250);
        }

        /// <summary>
        /// Both entries share this handler, so leaving either one brings the layout back to its
        /// resting offset of 0.
        /// </summary>
        void Entry_UnFocused(object sender, FocusEventArgs e)
        {
            _page_layout.TranslateTo(0, 0, 250);
        }

        protected override void OnAppearing()
        {
            // Re-masks the password each time the page appears, so text revealed earlier is hidden
            // again when the user returns.
            _password.IsPassword = true;
            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed ()
        {
            // On Android the back button calls the platform CloseApp service before the base
            // handling; other platforms get only the base behaviour.
            if (Device.OS == TargetPlatform.Android)
                DependencyService.Get<IAndroidMethods>().CloseApp();
            return base.OnBackButtonPressed ();
        }

        protected  ActivityIndicator CreateLoadingIndicator ()
        {
            var indicator = new ActivityIndicator
            { 
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            // Visibility and spinning both follow IsLoading, so the indicator is hidden and
            // stopped whenever the view model is not loading.
            indicator.SetBinding (ActivityIndicator.IsVisibleProperty, "IsLoading");
            indicator.SetBinding (ActivityIndicator.IsRunningProperty, "IsLoading");
            return indicator;
        }

        protected  RelativeLayout CreateLoadingIndicatorRelativeLayout (View content)
        {
            var layout = new RelativeLayout{ HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            var indicator = CreateLoadingIndicator ();
            // The content fills the wrapper, and the indicator added after it draws on top.
            layout.Children.Add (content, Constraint.Constant (0), Constraint.Constant (0), Constraint.RelativeToParent (parent => parent.Width), Constraint.RelativeToParent (parent => parent.Height));
            // Only the position is constrained, 16 units left of and above the centre, and the
            // indicator keeps its own size; a 400x800 page places it at (184, 384).
            layout.Children.Add (indicator, Constraint.RelativeToParent (parent => parent.Width / 2 - 16), Constraint.RelativeToParent (parent => parent.Height / 2 - 16));
            return layout;
        }
    }
}
