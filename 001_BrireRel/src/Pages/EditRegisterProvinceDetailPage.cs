/*
 * Builds a province picker. The top of the page shows the device's GPS location, with a button
 * that asks the view model to refresh it, then a header and a list of provinces bound to the view
 * model. The constructor resolves RegisterDetailProvinceViewModel through Autofac, passing it this
 * page's Navigation, and makes it the BindingContext so that the location label and the list read
 * its properties. Choosing a province pushes EditRegisterCityDetailPage with that province's Text.
 * Each time the page appears, province data and then GPS data are loaded on a background task.
 */
using System;
using Autofac;
using Xamarin.Forms;
using BrireRel.Helpers;
using BrireRel.ViewModels;
using BrireRel.CustomControls;
using BrireRel.Model;
using System.Threading.Tasks;

namespace BrireRel.Pages
{
    public class EditRegisterProvinceDetailPage : BaseContentPage
    {
        /// <summary>
        /// The one view model behind the bindings, the GPS button and OnAppearing; it is assigned
        /// once, in the constructor.
        /// </summary>
        RegisterDetailProvinceViewModel _viewModel;

        public EditRegisterProvinceDetailPage()
        {
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                // Resolve is called on the container itself. The page's Navigation is supplied as
                // a named constructor argument, keyed by PARAMETER_NAVIGATION.
                _viewModel = AppContainer.Container.Resolve<RegisterDetailProvinceViewModel>(new NamedParameter(ConstantValue.PARAMETER_NAVIGATION, Navigation));
            }

            // Child views created in InitializeComponents inherit this context, so their bindings
            // by property name resolve against the view model.
            BindingContext = _viewModel;

            InitializeNavbar(ConstantValue.LABEL_CHANGE_PROVINCE);
            InitializeComponents();
        }

        void InitializeComponents()
        {
            #region 第一排

            Grid _table_row_one = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = ConstantValue.BG_WHITE
            };

            // The 1:6:3 ratio splits the width into 10 parts: 10% for the icon column, 60% for the
            // location text and 30% for the button.
            _table_row_one.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            _table_row_one.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
            _table_row_one.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

            // The row stars total 0.8 × 3 + 7 = 9.4. Each of the first three rows gets about 8.5%
            // of the grid height and the province list about 74%.
            _table_row_one.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.8, GridUnitType.Star) });
            _table_row_one.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.8, GridUnitType.Star) });
            _table_row_one.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.8, GridUnitType.Star) });
            _table_row_one.RowDefinitions.Add(new RowDefinition { Height = new GridLength(7, GridUnitType.Star) });

            Label _lbl_gps = new Label
            {
                Text = ConstantValue.LABEL_GPS_LOCATION,
                TextColor = ConstantValue.TEXT_GRAY,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = ConstantValue.SIZE_LARGE
            };

            StackLayout _lbl_gps_container = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(ConstantValue.PADDING_VALUE, 0, 0, 0),
                Children = { _lbl_gps }
            };

            // Row 0 holds the heading label, spread across all three columns.
            _table_row_one.Children.Add(_lbl_gps_container, 0, 0);
            Grid.SetColumnSpan(_lbl_gps_container, 3);

            //GPS圖片
            Image _gps_image = new Image
            {
                Source = "Images/icon_gps",
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center
            };
            _table_row_one.Children.Add(_gps_image, 0, 1);

            //GPS地點
            Label _lbl_gps_location = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = ConstantValue.TEXT_GRAY,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = ConstantValue.SIZE_LARGE
            };
            // The label's Text is bound to the view model property named by LocationPropertyName,
            // so it shows whatever location value the view model publishes there.
            _lbl_gps_location.SetBinding(Label.TextProperty, RegisterDetailProvinceViewModel.LocationPropertyName);
			_table_row_one.Children.Add(_lbl_gps_location, 1, 1);

            //刷新GPS      
            Button _gps_refresh = new Button
            {
                BackgroundColor = ConstantValue.THEME_COLOR,
                TextColor = ConstantValue.TEXT_WHITE,
                WidthRequest = 80,
                HeightRequest = 30,
                Text = ConstantValue.LABEL_CONFIRM,
                FontSize = ConstantValue.SIZE_MEDIUM,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            // Although its text is the confirm label, this button refreshes the location by
            // running the view model's GPS command.
            _gps_refresh.Clicked += async (sender, e) =>
            {
                await _viewModel.ExecuteGpsCommand();
            };
            _table_row_one.Children.Add(_gps_refresh, 2, 1);

            // Row 2 is a light-gray header band framed above and below by 1-unit gray lines drawn
            // across the full screen width.
            var _area_rule_label = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children =
                {
                    //簡易分隔線
                    Utility.DrawLine(ConstantValue.TEXT_GRAY,Utility.ScreenWidth,1),
                    new StackLayout
                    {
                        Padding = ConstantValue.PADDING_VALUE,
                        BackgroundColor = ConstantValue.BG_LIGHT_GRAY,
                        Children =
                        {
                            //第一列標題
                            new Label
                            {
                                Text = ConstantValue.LABEL_ALL_AREA,
                                TextColor = ConstantValue.TEXT_DARK_GRAY,
                                FontAttributes = FontAttributes.Bold
                            }
                        }
                    },
                    //簡易分隔線
                    Utility.DrawLine(ConstantValue.TEXT_GRAY,Utility.ScreenWidth,1)
                }
            };

            _table_row_one.Children.Add(_area_rule_label, 0, 2);
            Grid.SetColumnSpan(_area_rule_label, 3);

            #endregion

            #region 第二排

            // Each province is rendered as a FullWidthTextCell, and every row has the fixed height
            // LIST_VIEW_CELL_HEIGHT.
            DataTemplate _template_items = new DataTemplate(typeof(BrireRel.CustomControls.FullWidthTextCell));

            //建立第二排的視圖
            ListView listView = new ListView
            {
                ItemTemplate = _template_items,
                SeparatorVisibility = SeparatorVisibility.None,
                RowHeight = ConstantValue.LIST_VIEW_CELL_HEIGHT,
            };

            // ItemsSource is bound to the property named by PorvincesPropertyName.
            listView.SetBinding(ListView.ItemsSourceProperty, RegisterDetailProvinceViewModel.PorvincesPropertyName);
            listView.ItemSelected += async (sender, e) =>
            {
                // The selected item is cast to Province, and its Text becomes the constructor
                // argument of the city page pushed next.
                var item = (e as SelectedItemChangedEventArgs).SelectedItem as Province;
                await this.Navigation.PushAsync(new EditRegisterCityDetailPage(item.Text));
            };

            // The list fills the tall last row across all three columns.
            _table_row_one.Children.Add(listView, 0, 3);
            Grid.SetColumnSpan(listView, 3);

            #endregion

            // The grid goes into the inherited _page_layout just below the navigation bar. It
            // takes the full parent width and the parent height minus NAV_BAR_HEIGHT, so it fills
            // the rest of the page.
            _page_layout.Children.Add(
                _table_row_one,
                Constraint.Constant(0),
                Constraint.Constant(ConstantValue.NAV_BAR_HEIGHT),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height - ConstantValue.NAV_BAR_HEIGHT; })
            );

            // The layout is wrapped with a loading indicator before it becomes the page Content.
            Content = CreateLoadingIndicatorRelativeLayout(_page_layout);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // This runs on every appearance, including a return from the city page. The task is
            // not awaited, so OnAppearing returns at once. Inside it, LoadGPS starts only after
            // LoadData has completed.
            Task.Factory.StartNew(async () =>
            {
                await _viewModel.LoadData();

                await _viewModel.LoadGPS();
            });
        }

    }
}
