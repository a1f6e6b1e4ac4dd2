/*
 * Builds the settings screen: a white panel of tappable rows framed by separator bands, with a
 * logout button centred beneath it. The constructor resolves the register service and then builds
 * the navbar and the components. InitializeComponents creates the switch image and the version
 * label, builds each row through one of the two CreateRowGrid overloads, and attaches tap handlers
 * that push other pages. It then places the panel and the button on the base page's relative
 * layout. The logout button calls the service, clears Settings and pops to the root page.
 */
using System;
using Xamarin.Forms;
using BrireRel.Helpers;
using Autofac;
using BrireRel.Repository.Abstract;
using BrireRel.Dependency;

namespace BrireRel.Pages
{
    public class SettingPage : BaseContentPage
    {
        /// <summary>
        /// Resolved once in the constructor; it is used only by the logout handler.
        /// </summary>
        private readonly IRegisterService _service;

        /// <summary>
        /// Starts true to match the initial "icon_switch_on" image. On this page it only decides
        /// which switch icon is shown.
        /// </summary>
        private bool _switchOn = true;

        /// <summary>
        /// This must be assigned before the CreateRowGrid overload without an arrow runs, because
        /// that overload adds this field to the grid.
        /// </summary>
        private Image _image_switch;
        private Label _label_version;

        public SettingPage()
        {
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                // The service comes from the root container, not from the scope opened above, so
                // disposing the scope does not touch it.
                _service = AppContainer.Container.Resolve<IRegisterService>();
            }

            // The navbar is set up before the components, and the panel's top offset leaves room
            // for NAV_BAR_HEIGHT.
            InitializeNavbar(ConstantValue.LABEL_SETTING);
            InitializeComponents();
        }

        /// <summary>
        /// Returns a band 12 units tall: a 1-unit gray line, a 10-unit light-gray fill and another
        /// 1-unit line. The panel height below counts two of these as 24.
        /// </summary>
        View CreateSeparatorLine()
        {
            StackLayout add_users_view_layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 12f,
                Orientation = StackOrientation.Vertical,
                Padding = 0f,
                Spacing = 0f
            };

            add_users_view_layout.Children.Add(Utility.DrawLine(ConstantValue.GRAY_LINE, Utility.ScreenWidth, 1f));
            add_users_view_layout.Children.Add(Utility.DrawLine(ConstantValue.BG_LIGHT_GRAY, Utility.ScreenWidth, 10f));
            add_users_view_layout.Children.Add(Utility.DrawLine(ConstantValue.GRAY_LINE, Utility.ScreenWidth, 1f));

            return add_users_view_layout;
        }

        /// <summary>
        /// Row with a caller-supplied view in the right column. It has the same layout as the other
        /// overload.
        /// </summary>
        Grid CreateRowGrid(string title, View view, bool hasUnderline)
        {
            Grid grid = new Grid()
            {
                HeightRequest = ConstantValue.LIST_VIEW_CELL_HEIGHT,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(ConstantValue.PADDING_VALUE, 0, ConstantValue.PADDING_VALUE, 0),
                RowSpacing = 0,
                ColumnSpacing = 0
            };

            // The 6:4 star widths give the title 60% of the row and the right-hand view 40%.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(6, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Star) });

            // The content row is one unit shorter than LIST_VIEW_CELL_HEIGHT_SMALL, so with the
            // 1-unit underline row the two rows add up to exactly LIST_VIEW_CELL_HEIGHT_SMALL.
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(ConstantValue.LIST_VIEW_CELL_HEIGHT_SMALL - 1, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Absolute) });

            grid.Children.Add(
                new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Text = title,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = ConstantValue.TEXT_GRAY,
                    FontSize = ConstantValue.SIZE_EXTRA_MEDIUM
                },
                0,
                0
            );

            // Column 1, row 0: the right-hand cell beside the title.
            grid.Children.Add(view, 1, 0);

            if (hasUnderline)
            {
                // The line is drawn at full screen width and spans both columns, so it runs under
                // the title and the right-hand view.
                var underline = Utility.DrawLine(ConstantValue.GRAY_LINE, Utility.ScreenWidth, 1f);
                grid.Children.Add(underline, 0, 1);
                Grid.SetColumnSpan(underline, 2);
            }

            return grid;
        }

        /// <summary>
        /// With hasArrow false, the right column holds the shared _image_switch instead of an
        /// arrow. Each view can have only one parent, so the switch should appear in only one row.
        /// </summary>
        Grid CreateRowGrid(string title, bool hasArrow, bool hasUnderline)
        {
            Grid grid = new Grid()
            {
                HeightRequest = ConstantValue.LIST_VIEW_CELL_HEIGHT,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(ConstantValue.PADDING_VALUE, 0, ConstantValue.PADDING_VALUE, 0),
                RowSpacing = 0,
                ColumnSpacing = 0
            };

            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(6, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Star) });

            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(ConstantValue.LIST_VIEW_CELL_HEIGHT_SMALL - 1, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Absolute) });

            grid.Children.Add(
                new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Text = title,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = ConstantValue.TEXT_GRAY,
                    FontSize = ConstantValue.SIZE_EXTRA_MEDIUM
                },
                0,
                0
            );
            //Icon arrow
            if (hasArrow)
            {
                grid.Children.Add(
                    new Image
                    {
                        Source = "Images/arrow_right",
                        Aspect = Aspect.AspectFit,
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center
                    },
                    1,
                    0
                );
            }
            else
            { //ToggleButton
                // This relies on InitializeComponents having created _image_switch. Otherwise a
                // null child would be added.
                grid.Children.Add(_image_switch, 1, 0);
            }

            if (hasUnderline)
            {
                var underline = Utility.DrawLine(ConstantValue.GRAY_LINE, Utility.ScreenWidth, 1f);
                grid.Children.Add(underline, 0, 1);
                Grid.SetColumnSpan(underline, 2);
            }

            return grid;
        }

        void InitializeComponents()
        {
            // The width is fixed at 150 so that the centring constraint below can use
            // WidthRequest.
            var button_logout = new Button
            {
                Style = (Style)Application.Current.Resources[ConstantValue.THEME_BUTTON_STYLE],
                Text = ConstantValue.LABEL_EXIT,
                WidthRequest = 150f
            };

            _image_switch = new Image
            {
                Source = "Images/icon_switch_on",
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };

            // Shows "V" followed by the platform's version string. For example, a GetVersion
            // result of "1.2" displays as "V1.2".
            _label_version = new Label()
            {
                Text = "V" + DependencyService.Get<IAppVersion>().GetVersion(),
                TextColor = ConstantValue.TEXT_GRAY,
                FontSize = ConstantValue.SIZE_LARGE,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center
            };

            TapGestureRecognizer image_switch_tapped = new TapGestureRecognizer();
            // Each tap flips the flag and swaps the icon: on → off → on. No other state changes.
            image_switch_tapped.Tapped += (sender, e) =>
            {
                _switchOn = !_switchOn;
                _image_switch.Source = _switchOn ? "Images/icon_switch_on" : "Images/icon_switch_off";
            };
            _image_switch.GestureRecognizers.Add(image_switch_tapped);

            // This is the only row built with hasArrow false, so it hosts the switch image.
            Grid grid_notification = CreateRowGrid(ConstantValue.LABEL_ASSIGNMENT_NOTIFICATION, false, true);

            Grid grid_person_info = CreateRowGrid(ConstantValue.LABEL_PERSON_INFO, true, true);
            TapGestureRecognizer person_info_tapped = new TapGestureRecognizer();
            // Each navigation row gets its own recognizer on the whole grid, so a tap anywhere in
            // the row pushes the target page.
            person_info_tapped.Tapped += async (sender, e) =>
            {
                // The true argument is passed to RegisterDetailPage's constructor unchanged.
                await Navigation.PushAsync(new RegisterDetailPage(true));
            };
            grid_person_info.GestureRecognizers.Add(person_info_tapped);

            Grid grid_about = CreateRowGrid(ConstantValue.LABEL_ABOUT, true, true);
            TapGestureRecognizer about_tapped = new TapGestureRecognizer();
            about_tapped.Tapped += async (sender, e) =>
            {
                await Navigation.PushAsync(new AboutPage());
            };
            grid_about.GestureRecognizers.Add(about_tapped);

            Grid grid_changePassword = CreateRowGrid(ConstantValue.LABEL_CHANGE_PASSWORD, true, true);
            TapGestureRecognizer change_password_tapped = new TapGestureRecognizer();
            change_password_tapped.Tapped += async (sender, e) =>
            {
                // The change-password row opens ForgotPasswordPage.
                await Navigation.PushAsync(new ForgotPasswordPage());
            };
            grid_changePassword.GestureRecognizers.Add(change_password_tapped);

            Grid grid_modifyCell = CreateRowGrid(ConstantValue.LABEL_MODIFY_CELL, true, true);
            TapGestureRecognizer modify_cell_tapped = new TapGestureRecognizer();
            modify_cell_tapped.Tapped += async (sender, e) =>
            {
                await Navigation.PushAsync(new ChangeCellphonePage());
            };
            grid_modifyCell.GestureRecognizers.Add(modify_cell_tapped);

            // The version row has no underline because the closing separator band follows it
            // directly.
            Grid grid_version = CreateRowGrid(ConstantValue.LABEL_VERSION_CELL, _label_version, false);


            // The rows are stacked with zero spacing, so the panel's height is the sum of its
            // children. The absolute height given below must match that sum.
            StackLayout version_view_layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = ConstantValue.BG_WHITE,
                Padding = 0f,
                Spacing = 0f
            };

            // The panel's order, top to bottom: separator band, six rows, separator band.
            version_view_layout.Children.Add(CreateSeparatorLine());
            version_view_layout.Children.Add(grid_notification);
            version_view_layout.Children.Add(grid_person_info);
            version_view_layout.Children.Add(grid_about);
            version_view_layout.Children.Add(grid_changePassword);
            version_view_layout.Children.Add(grid_modifyCell);
            version_view_layout.Children.Add(grid_version);
            version_view_layout.Children.Add(CreateSeparatorLine());

            // Logoff runs first, while the cookie is still stored; then Settings are cleared and
            // the root page's login gate shows the login page.
            button_logout.Clicked += async (sender, e) =>
            {
                await _service.Logoff();
                Settings.ClearSettings();
                await Navigation.PopToRootAsync();
            };

            // The panel is pinned at x = 0, starting 12 units below the navbar plus padding, and
            // is as wide as the parent. Its height is six rows of LIST_VIEW_CELL_HEIGHT_SMALL plus
            // 24 for the two 12-unit bands. Adding or removing a row requires changing the 6 here.
            _page_layout.Children.Add(version_view_layout,
                Constraint.Constant(0),
                Constraint.Constant(ConstantValue.NAV_BAR_HEIGHT + ConstantValue.PADDING_VALUE + 12f),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.Constant(ConstantValue.LIST_VIEW_CELL_HEIGHT_SMALL * 6 + 24f)
            );

            _page_layout.Children.Add(button_logout,
                Constraint.RelativeToParent((parent) => { return parent.Width * 0.5 - button_logout.WidthRequest * 0.5f; }),
                Constraint.RelativeToView(version_view_layout, (parent, view) =>
                {
                    // The button is placed one PADDING_VALUE below the panel's bottom edge, and
                    // this is recomputed whenever the panel's layout changes.
                    return view.Y + view.Height + ConstantValue.PADDING_VALUE;
                })
            );

            // The base page's layout becomes the page content only after all children have been
            // added.
            Content = _page_layout;
        }
    }
}
