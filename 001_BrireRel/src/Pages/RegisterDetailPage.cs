/*
 * Shows the profile as a column of tappable rows bound to a RegisterDetailViewModel, with the
 * photo and the name-and-number rows filled by a refresh action rather than by bindings. Rows open
 * their editors in dependency order: area before school, school before grade and grade before
 * class, with a reminder when the earlier choice is missing. A PropertyChanged handler marks the
 * page as changed, so back offers to save, and a save leaves the page only when it succeeds.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using ImageCircle.Forms.Plugin.Abstractions;
using Xamarin.Forms;
using BrireRel.Helpers;
using BrireRel.ViewModels;

namespace BrireRel.Pages
{
    /// <summary>
    /// 个人资料: photo, name (student number), gender, area, school, grade, class and role, each
    /// row opening its editor; 保存 saves them. With changeSchool false (opened from the side
    /// panel) area and school cannot be changed there.
    /// </summary>
    public class RegisterDetailPage : BaseContentPage
    {
        private RegisterDetailViewModel _viewModel;
        /// <summary>
        /// False blocks the area and school rows with an alert.
        /// </summary>
        private bool _changeSchool;
        /// <summary>
        /// Set by property changes on the view model and cleared only by a successful save.
        /// </summary>
        private bool _changed;

        public RegisterDetailPage(bool changeSchool)
        {
            _changeSchool = changeSchool;
            using (AppContainer.Container.BeginLifetimeScope())
            {
                // The view model subscribes to the editors' messages as it is built.
                _viewModel = AppContainer.Container.Resolve<RegisterDetailViewModel>();
            }
            // Attached after resolution, so values set while the view model is built do not count
            // as changes.
            BindingContext = _viewModel;

            _viewModel.PropertyChanged += (sender, e) =>
            {
                // Loading, avatar uploads and fetching the gender list do not count as edits;
                // "Genders" is matched by its literal name.
                if (e.PropertyName != ViewModelBase.IsLoadingPropertyName && e.PropertyName != RegisterDetailViewModel.AvatarPropertyName && e.PropertyName != "Genders")
                    _changed = true;
            };

            InitializeNavbar(ConstantValue.LABEL_PERSON_INFO);
            InitializeComponents();
        }

        void InitializeComponents()
        {
            var save_button = new Button
            {
                Text = ConstantValue.LABEL_SAVE,
                Style = (Style)Application.Current.Resources[ConstantValue.THEME_BUTTON_STYLE],
                HeightRequest = 30,
                WidthRequest = 60,
                FontSize = ConstantValue.SIZE_MEDIUM,
                VerticalOptions = LayoutOptions.Center
            };
            save_button.Clicked += async (sender, e) => await Save();
            _baseNavbar.Children.Add(save_button, 2, 0);

            var avatar = new CircleImage
            {
                BorderColor = ConstantValue.BORDER_GRAY,
                BorderThickness = ConstantValue.BORDER_SIZE_THIN,
                HeightRequest = ConstantValue.NAV_BAR_IMAGE_HEIGHT,
                WidthRequest = ConstantValue.NAV_BAR_IMAGE_HEIGHT,
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            var name = CreateValueLabel(null);
            // Rebuilds the photo and the name together; an empty Avatar shows the placeholder, and
            // FullName "Li" with StudentNo "12" shows "Li(12)".
            Action refresh = () =>
            {
                avatar.Source = string.IsNullOrEmpty(_viewModel.Avatar) ? ImageSource.FromFile("Images/user_big") : ImageSource.FromUri(new Uri(_viewModel.Avatar));
                name.Text = _viewModel.FullName + "(" + _viewModel.StudentNo + ")";
            };
            // Called once here so that the current values show before any property changes.
            refresh();
            // Runs on every property change, including those the changed flag ignores.
            _viewModel.PropertyChanged += (sender, e) => refresh();

            var rows = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = ConstantValue.BG_WHITE,
                Children =
                {
                    CreateRow(ConstantValue.LABEL_TAKE_PHOTO, avatar, async () =>
                    {
                        // The photo appears through the PropertyChanged refresh, not by setting
                        // the source here.
                        var bytes = await SelectPhotoAsync();
                        if (bytes != null)
                            await _viewModel.UploadAvatar(bytes);
                    }),
                    CreateRow(ConstantValue.LABEL_NAME_STUDENTNO, name, () =>
                        Navigation.PushAsync(new EditRegisterNameDetailPage(_viewModel.FullName, _viewModel.StudentNo))),
                    CreateRow(ConstantValue.LABEL_GENDER, CreateValueLabel(RegisterDetailViewModel.GenderPropertyName), async () =>
                    {
                        // The genders are fetched on every tap, and the editor opens only when a
                        // list came back.
                        await _viewModel.LoadGenders();
                        if (_viewModel.Genders != null)
                            await Navigation.PushAsync(new EditRegisterGenderDetailPage(_viewModel.Genders));
                    }),
                    CreateRow(ConstantValue.LABEL_LOCATION, CreateValueLabel(RegisterDetailViewModel.AreaPropertyName), async () =>
                    {
                        if (!_changeSchool)
                            await DisplayAlert(ConstantValue.ALERT_REMINDER, ConstantValue.ALERT_CANNOT_CHANGE_AREA, ConstantValue.LABEL_CONFIRM);
                        else
                            await Navigation.PushAsync(new EditRegisterProvinceDetailPage());
                    }),
                    CreateRow(ConstantValue.LABEL_SCHOOL, CreateValueLabel(RegisterDetailViewModel.SchoolPropertyName), async () =>
                    {
                        if (!_changeSchool)
                            await DisplayAlert(ConstantValue.ALERT_REMINDER, ConstantValue.ALERT_CANNOT_CHANGE_SCHOOL, ConstantValue.LABEL_CONFIRM);
                        else if (string.IsNullOrEmpty(_viewModel.District))
                            await DisplayAlert(ConstantValue.ALERT_REMINDER, ConstantValue.ALERT_ERROR_ENTER_AREA, ConstantValue.LABEL_CONFIRM);
                        else
                            await Navigation.PushAsync(new EditRegisterSchoolDetailPage(_viewModel.City, _viewModel.District));
                    }),
                    CreateRow(ConstantValue.LABEL_GRADE, CreateValueLabel(RegisterDetailViewModel.GradePropertyName), async () =>
                    {
                        // Grades come from the chosen school, so SchoolId must be set first.
                        if (string.IsNullOrEmpty(_viewModel.SchoolId))
                            await DisplayAlert(ConstantValue.ALERT_REMINDER, ConstantValue.ALERT_ERROR_ENTER_SCHOOL, ConstantValue.LABEL_CONFIRM);
                        else
                            await Navigation.PushAsync(new EditRegisterGradeDetailPage(_viewModel.SchoolId));
                    }),
                    CreateRow(ConstantValue.LABEL_CLASS, CreateValueLabel(RegisterDetailViewModel.ClassPropertyName), async () =>
                    {
                        // Classes need both the school and the grade.
                        if (string.IsNullOrEmpty(_viewModel.GradeId))
                            await DisplayAlert(ConstantValue.ALERT_REMINDER, ConstantValue.ALERT_ERROR_ENTER_GRADE, ConstantValue.LABEL_CONFIRM);
                        else
                            await Navigation.PushAsync(new EditRegisterClassDetailPage(_viewModel.SchoolId, _viewModel.GradeId));
                    }),
                    CreateRow(ConstantValue.LABEL_ROLE, new Label
                    {
                        Text = ConstantValue.APP_ROLE_CHN,
                        TextColor = ConstantValue.TEXT_GRAY,
                        FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center
                    }, null)
                }
            };

            _page_layout.Children.Add(new ScrollView { Content = rows },
                Constraint.Constant(0),
                Constraint.Constant(ConstantValue.NAV_BAR_HEIGHT),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height - ConstantValue.NAV_BAR_HEIGHT));

            Content = CreateLoadingIndicatorRelativeLayout(_page_layout);
        }

        Label CreateValueLabel(string propertyName)
        {
            var label = new Label
            {
                TextColor = ConstantValue.TEXT_GRAY,
                FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            // A null name leaves the label unbound for the refresh action to fill.
            if (propertyName != null)
                label.SetBinding(Label.TextProperty, propertyName);
            return label;
        }

        /// <summary>
        /// A row with its title, the value view and, when it opens something, an arrow.
        /// </summary>
        Grid CreateRow(string title, View value, Func<Task> tapped)
        {
            // The title and value split the width 3 to 6 beside a fixed icon column; a row height
            // of 50 gives a 49-unit content row and a 1-unit row for the divider.
            var grid = new Grid
            {
                HeightRequest = ConstantValue.LIST_VIEW_CELL_HEIGHT,
                Padding = new Thickness(ConstantValue.PADDING_VALUE, 0, ConstantValue.PADDING_VALUE, 0),
                ColumnSpacing = ConstantValue.CONTROL_SPACING_SMALL,
                RowSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(ConstantValue.ICON_HEIGHT, GridUnitType.Absolute) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(ConstantValue.LIST_VIEW_CELL_HEIGHT - 1, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) }
                }
            };
            grid.Children.Add(new Label
            {
                Text = title,
                TextColor = ConstantValue.TEXT_GRAY,
                FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
                VerticalOptions = LayoutOptions.Center
            }, 0, 0);
            grid.Children.Add(value, 1, 0);
            var line = Utility.DrawLine(ConstantValue.GRAY_LINE, Utility.ScreenWidth, 1);
            grid.Children.Add(line, 0, 1);
            // The divider spans all three columns under the row.
            Grid.SetColumnSpan(line, 3);

            // The arrow and the tap are added only for rows that open something, and the tap
            // covers the whole grid.
            if (tapped != null)
            {
                grid.Children.Add(new Image
                {
                    Source = "Images/arrow_right",
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                }, 2, 0);
                var tap = new TapGestureRecognizer();
                tap.Tapped += async (sender, e) => await tapped();
                grid.GestureRecognizers.Add(tap);
            }
            return grid;
        }

        async Task Save()
        {
            // A failed save keeps the user on the page and leaves the changed flag as it is.
            if (await _viewModel.SaveUserDetail())
            {
                // Cleared before the pop.
                _changed = false;
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Unsaved changes are offered for saving first.
        /// </summary>
        protected override async void BackTap_Tapped(object sender, EventArgs e)
        {
            // If the user confirms, the page saves and leaves only when the save succeeds; if the
            // user cancels, or nothing changed, the page pops and the edits are dropped.
            if (_changed && await DisplayAlert(ConstantValue.ALERT_REMINDER, ConstantValue.ALERT_REMINDER_SAVE_INFO, ConstantValue.LABEL_CONFIRM, ConstantValue.LABEL_CANCEL))
                await Save();
            else
                await Navigation.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            // The hardware back runs the same check, and returning true stops the default pop.
            BackTap_Tapped(this, EventArgs.Empty);
            return true;
        }
    }
}
