/*
 * Handles the registration step where the user picks a photo, and the avatar starts as a bundled
 * placeholder. The select button gets bytes from the base's SelectPhotoAsync and uploads them
 * through a RegisterDetailViewModel; on success it shows the image from the view model's Avatar
 * URL. Next pushes the profile page with school changes allowed and removes every page between the
 * root and that profile. Both the navbar back and the hardware back pop to the root.
 */
using System;
using System.Linq;
using Autofac;
using ImageCircle.Forms.Plugin.Abstractions;
using Xamarin.Forms;
using BrireRel.Helpers;
using BrireRel.ViewModels;

namespace BrireRel.Pages
{
    /// <summary>
    /// The registration step after the account: pick and upload a photo, then 下一步 to the
    /// profile; back goes home, as the new account is already logged in.
    /// </summary>
    public class PhotoUploadPage : BaseContentPage
    {
        private RegisterDetailViewModel _viewModel;
        /// <summary>
        /// Kept in a field because the click handler replaces its Source.
        /// </summary>
        private CircleImage _avatar;

        public PhotoUploadPage()
        {
            using (AppContainer.Container.BeginLifetimeScope())
            {
                _viewModel = AppContainer.Container.Resolve<RegisterDetailViewModel>();
            }
            BindingContext = _viewModel;

            InitializeNavbar(ConstantValue.LABEL_TAKE_PHOTO);
            InitializeComponents();
        }

        void InitializeComponents()
        {
            _avatar = new CircleImage
            {
                BorderColor = ConstantValue.BORDER_GRAY,
                BorderThickness = ConstantValue.BORDER_SIZE_THICK,
                HeightRequest = ConstantValue.HOME_ICON_HEIGHT,
                WidthRequest = ConstantValue.HOME_ICON_HEIGHT,
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.Center,
                Source = ImageSource.FromFile("Images/user_big")
            };

            var select_button = new Button
            {
                Style = (Style)Application.Current.Resources[ConstantValue.THEME_BUTTON_STYLE],
                Text = ConstantValue.LABEL_SELECT_PIC,
                WidthRequest = ConstantValue.ENTRY_WIDTH,
                HorizontalOptions = LayoutOptions.Center
            };
            select_button.Clicked += async (sender, e) =>
            {
                var bytes = await SelectPhotoAsync();
                // Null bytes mean nothing was chosen, and the image changes only when the upload
                // returns true; new Uri needs an absolute address in Avatar.
                if (bytes != null && await _viewModel.UploadAvatar(bytes))
                    _avatar.Source = ImageSource.FromUri(new Uri(_viewModel.Avatar));
            };

            var next_button = new Button
            {
                Style = (Style)Application.Current.Resources[ConstantValue.THEME_BUTTON_STYLE],
                Text = ConstantValue.LABEL_NEXT,
                WidthRequest = ConstantValue.ENTRY_WIDTH,
                HorizontalOptions = LayoutOptions.Center
            };
            next_button.Clicked += async (sender, e) =>
            {
                // The profile is pushed before the stack is trimmed, so it is already the top page
                // when the removal runs.
                await Navigation.PushAsync(new RegisterDetailPage(true));
                // Only home stays below the profile, so saving it returns home.
                var stack = Navigation.NavigationStack.ToList();
                // Keeps the first and the last page; with [Home, Register, PhotoUpload, Profile],
                // Skip(1).Take(2) removes Register and PhotoUpload and leaves [Home, Profile].
                foreach (var page in stack.Skip(1).Take(stack.Count - 2))
                    Navigation.RemovePage(page);
            };

            var layout = new StackLayout
            {
                Padding = new Thickness(0, ConstantValue.PADDING_VALUE * 2, 0, 0),
                Spacing = 20,
                Children = { _avatar, select_button, next_button }
            };

            _page_layout.Children.Add(layout,
                Constraint.Constant(0),
                Constraint.Constant(ConstantValue.NAV_BAR_HEIGHT),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height - ConstantValue.NAV_BAR_HEIGHT));

            Content = CreateLoadingIndicatorRelativeLayout(_page_layout);
        }

        protected override async void BackTap_Tapped(object sender, EventArgs e)
        {
            await Navigation.PopToRootAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            // The hardware back takes the same route, and returning true stops the default pop.
            BackTap_Tapped(this, EventArgs.Empty);
            return true;
        }
    }
}
