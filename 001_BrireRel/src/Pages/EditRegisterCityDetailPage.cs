/*
 * Serves two levels of the area choice with one page class, and the level depends on whether a
 * city is passed: the cities of a province, or the districts of a city. Each level resolves its
 * own view model, binds a list to it and reloads the data every time the page appears. Picking a
 * city pushes a second instance of this page that carries the province and that city. Picking a
 * district publishes the three names and then unwinds the stack.
 */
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
    /// The area choice after the province: without a city it lists the province's cities and a
    /// tap opens the districts of that city; a district tap sends { province, city, district }
    /// under MSG_GPS_RETURN_LOCATION, as the GPS choice does, and returns past the province page
    /// to the profile.
    /// </summary>
    public class EditRegisterCityDetailPage : BaseContentPage
    {
        /// <summary>
        /// Only one of the two view models is set, and which one follows _city.
        /// </summary>
        private string _province;
        private string _city;
        private RegisterDetailCityViewModel _cityViewModel;
        private RegisterDetailAreaViewModel _areaViewModel;

        public EditRegisterCityDetailPage(string province, string city = null)
        {
            _province = province;
            _city = city;
            // Resolved from the root container, so disposing the scope leaves the view model
            // alive.
            using (AppContainer.Container.BeginLifetimeScope())
            {
                if (city == null)
                    _cityViewModel = AppContainer.Container.Resolve<RegisterDetailCityViewModel>();
                else
                    _areaViewModel = AppContainer.Container.Resolve<RegisterDetailAreaViewModel>();
            }
            if (city == null)
            {
                _cityViewModel.Province = province;
                BindingContext = _cityViewModel;
            }
            else
            {
                _areaViewModel.City = city;
                BindingContext = _areaViewModel;
            }

            InitializeNavbar(city == null ? ConstantValue.LABEL_CHANGE_CITY : ConstantValue.LABEL_CHANGE_AREA);
            InitializeComponents();
        }

        void InitializeComponents()
        {
            var listView = new ListView
            {
                ItemTemplate = new DataTemplate(typeof(FullWidthTextCell)),
                SeparatorVisibility = SeparatorVisibility.None,
                RowHeight = ConstantValue.LIST_VIEW_CELL_HEIGHT
            };

            if (_city == null)
            {
                listView.SetBinding(ListView.ItemsSourceProperty, RegisterDetailCityViewModel.CityPropertyName);
                listView.ItemSelected += async (sender, e) =>
                {
                    var item = e.SelectedItem as City;
                    if (item == null)
                        return;
                    // Cleared so that the same city can be chosen again after coming back.
                    listView.SelectedItem = null;
                    // The province is carried forward so the district level can send all three
                    // names.
                    await Navigation.PushAsync(new EditRegisterCityDetailPage(_province, item.Text));
                };
            }
            else
            {
                listView.SetBinding(ListView.ItemsSourceProperty, RegisterDetailAreaViewModel.DistrictPropertyName);
                listView.ItemSelected += async (sender, e) =>
                {
                    var item = e.SelectedItem as District;
                    if (item == null)
                        return;
                    // Sent before the stack changes, so subscribers get the location while this
                    // page is still open.
                    MessagingCenter.Send<EditRegisterCityDetailPage, string[]>(this, ConstantValue.MSG_GPS_RETURN_LOCATION, new[] { _province, _city, item.Text });

                    // The city list and the province page below this one go too.
                    var stack = Navigation.NavigationStack.ToList();
                    // The loop works on a snapshot, so indexes stay valid while pages are removed,
                    // and it stops at the first page of another type. With the stack [Home,
                    // Profile, Province, Cities, Districts], i starts at 3, removes Cities and
                    // then Province, stops at Profile, and the pop leaves [Home, Profile].
                    for (int i = stack.Count - 2; i >= 0 && (stack[i] is EditRegisterCityDetailPage || stack[i] is EditRegisterProvinceDetailPage); i--)
                        Navigation.RemovePage(stack[i]);
                    await Navigation.PopAsync();
                };
            }

            _page_layout.Children.Add(listView,
                Constraint.Constant(0),
                Constraint.Constant(ConstantValue.NAV_BAR_HEIGHT),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height - ConstantValue.NAV_BAR_HEIGHT));

            Content = CreateLoadingIndicatorRelativeLayout(_page_layout);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so returning from the district list reloads the cities.
            if (_city == null)
                await _cityViewModel.LoadData();
            else
                await _areaViewModel.LoadData();
        }
    }
}
