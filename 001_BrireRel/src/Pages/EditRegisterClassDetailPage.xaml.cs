/*
 * Lets the user pick a class for a given school and grade. The constructor resolves a
 * RegisterDetailClassViewModel, gives it both ids and makes it the binding context. The list's
 * items are bound to the view model's class property, which LoadData fills in the background each
 * time the page appears. Tapping a row sends that class's Text and Value through MessagingCenter
 * and pops back to the previous page.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Autofac;
using BrireRel.ViewModels;
using BrireRel.Model;
using BrireRel.CustomControls;
using BrireRel.Helpers;

namespace BrireRel.Pages
{
	public class EditRegisterClassDetailPage:BaseContentPage
	{
		private RegisterDetailClassViewModel _viewModel;
		private ListView _listview;

		public EditRegisterClassDetailPage (string schoolId, string gradeId)
		{
			using (var scope = AppContainer.Container.BeginLifetimeScope ()) {
				_viewModel = AppContainer.Container.Resolve<RegisterDetailClassViewModel> ();
			}
			// The ids are stored on the view model before OnAppearing ever calls LoadData.
			_viewModel.SchoolId = schoolId;
			_viewModel.GradeId = gradeId;
			this.BindingContext = _viewModel;

			InitializeNavbar (ConstantValue.LABEL_CHANGE_CLASS);
			InitializeComponents ();
		}

		void InitializeComponents ()
		{
			DataTemplate template = new DataTemplate(typeof(FullWidthTextCell));
			_listview = new ListView ();
			_listview.ItemTemplate = template;
			_listview.SeparatorVisibility = SeparatorVisibility.None;

			this._listview.SetBinding (ItemsView<Cell>.ItemsSourceProperty, RegisterDetailClassViewModel.ClassPropertyName);
			this._listview.RowHeight = ConstantValue.LIST_VIEW_CELL_HEIGHT;
			this._listview.ItemSelected += async (object sender, SelectedItemChangedEventArgs e) => {
				// The payload is a two-element array: display text first, then value.
				MessagingCenter.Send (this, ConstantValue.MSG_EDIT_CLASS, new string[]{ (e.SelectedItem as Class).Text, (e.SelectedItem as Class).Value });
				await Navigation.PopAsync();
			};

			_page_layout.Children.Add (this._listview, 
				Constraint.Constant (0), 
				Constraint.Constant (ConstantValue.NAV_BAR_HEIGHT),
				Constraint.RelativeToParent ((parent) => {
				return parent.Width;
			}),
				Constraint.RelativeToParent ((parent) => {
				// The list fills the whole height left below the navbar.
				return parent.Height - ConstantValue.NAV_BAR_HEIGHT;
			}));

			// Wraps the layout in the base page's loading-indicator layout rather than using
			// _page_layout directly.
			this.Content = CreateLoadingIndicatorRelativeLayout (_page_layout);
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			Task.Run (async () => {
				await _viewModel.LoadData ();
			});
		}
	}
}
