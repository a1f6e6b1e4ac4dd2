/*
 * Page listing subjects for a school; picking one reports it back and closes the page. The
 * constructor resolves the view model, gives it the school id and binds to it, and OnAppearing
 * then starts the load that fills the bound Subjects list.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Xamarin.Forms;
using BrireRel.Helpers;
using BrireRel.CustomControls;
using BrireRel.ViewModels;
using BrireRel.Model;

namespace BrireRel.Pages
{
    public class EditRegisterSubjectDetailPage : BaseContentPage
    {

        private RegisterDetailSubjectViewModel _viewModel;

        public EditRegisterSubjectDetailPage (string schoolId)
        {
            using (AppContainer.Container.BeginLifetimeScope()) {
                _viewModel = AppContainer.Container.Resolve<RegisterDetailSubjectViewModel> ();
            }

            _viewModel.SchoolId = schoolId;

            BindingContext = _viewModel;

            InitializeNavbar (ConstantValue.LABEL_CHANGE_SUBJECT);
            InitializeComponents ();

        }

        void InitializeComponents()
        {

            var template = new DataTemplate (typeof(FullWidthTextCell));

            var list_view = new ListView ();
            list_view.ItemTemplate = template;
            list_view.SeparatorVisibility = SeparatorVisibility.None;
            list_view.SetBinding (ListView.ItemsSourceProperty, RegisterDetailSubjectViewModel.SubjectPropertyName);

            list_view.RowHeight = ConstantValue.LIST_VIEW_CELL_HEIGHT;
            list_view.ItemSelected += async (sender, e) => {
                
                // Listeners subscribed to MSG_EDIT_SUBJECT with this page type receive a two-item
                // array, text first and value second, before the page is popped.
                MessagingCenter.Send (this, ConstantValue.MSG_EDIT_SUBJECT, new[] { (e.SelectedItem as SubjectFilter).Text, (e.SelectedItem as SubjectFilter).Value });
                await Navigation.PopAsync ();
            };

            // The list starts below the navigation bar and its height is the parent's height minus
            // that bar, so the two do not overlap.
            _page_layout.Children.Add (list_view,
                Constraint.Constant (0),
                Constraint.Constant (ConstantValue.NAV_BAR_HEIGHT),
                Constraint.RelativeToParent ((parent) => {
                    return parent.Width;
                }),
                Constraint.RelativeToParent ((parent) => {
                    return parent.Height - ConstantValue.NAV_BAR_HEIGHT;
                })
            );

            Content = CreateLoadingIndicatorRelativeLayout(_page_layout);

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The load runs on a separate task, and it repeats each time the page appears,
            // replacing the list.
            Task.Factory.StartNew(async() => await _viewModel.LoadData ());
        }

    }
}
