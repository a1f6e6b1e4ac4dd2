/*
 * Lists the schools for a given city and district and passes the chosen one back to any listener.
 * The constructor resolves RegisterDetailSchoolViewModel, stores the city and district on it and
 * binds the page to it. OnAppearing then has the view model load data on a background task.
 * Selecting a school sends its Text and Value through MessagingCenter and then pops this page.
 */
using System;
using Autofac;
using Xamarin.Forms;
using BrireRel.ViewModels;
using BrireRel.Helpers;
using BrireRel.CustomControls;
using BrireRel.Model;
using System.Threading.Tasks;

namespace BrireRel.Pages
{
    public class EditRegisterSchoolDetailPage : BaseContentPage
    {
        RegisterDetailSchoolViewModel _viewModel;

        public EditRegisterSchoolDetailPage(string city, string district)
        {
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                _viewModel = AppContainer.Container.Resolve<RegisterDetailSchoolViewModel>();
            }
            // City and District are set here, before the page can appear, so they are already in
            // place when OnAppearing calls LoadData.
            _viewModel.City = city;
            _viewModel.District = district;

            BindingContext = _viewModel;

            InitializeNavbar(ConstantValue.LABEL_CHANGE_SCHOOL);
            InitializeComponents();
        }

        void InitializeComponents()
        {
            DataTemplate _template_items = new DataTemplate(typeof(BrireRel.CustomControls.FullWidthTextCell));

            ListView listView = new ListView
            {
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = _template_items,
                RowHeight = ConstantValue.LIST_VIEW_CELL_HEIGHT
            };

            listView.SetBinding(ListView.ItemsSourceProperty, RegisterDetailSchoolViewModel.SchoolPropertyName);
            listView.ItemSelected += async (sender, e) =>
            {
                //點擊以後返回
                MessagingCenter.Send<EditRegisterSchoolDetailPage, string[]>
                    (this, ConstantValue.MSG_EDIT_SCHOOL,new string[]{(e.SelectedItem as School).Text,(e.SelectedItem as School).Value });
                await this.Navigation.PopAsync();
            };

            _page_layout.Children.Add(
                listView,
                Constraint.Constant(0),
                Constraint.Constant(ConstantValue.NAV_BAR_HEIGHT),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height - ConstantValue.NAV_BAR_HEIGHT; }));

            Content = CreateLoadingIndicatorRelativeLayout(_page_layout);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The task is not awaited, so LoadData runs on the thread pool each time the page
            // appears while OnAppearing returns immediately.
            Task.Run(async () =>
            {
                await _viewModel.LoadData();
            });
        }
    }
}
