/*
 * Lets the user pick a grade for a given school. The constructor resolves a
 * RegisterDetailGradeViewModel, sets its SchoolId and binds it. The list's items are bound to the
 * view model's grade property. OnAppearing starts LoadData on a background task each time the page
 * shows. Selecting a row sends the grade's Text and Value under MSG_EDIT_GRADE and pops back to
 * the previous page.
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
	public class EditRegisterGradeDetailPage:BaseContentPage
	{
		private RegisterDetailGradeViewModel _viewModel;

		public EditRegisterGradeDetailPage (string schoolId)
		{
			using (var scope = AppContainer.Container.BeginLifetimeScope ()) {
				_viewModel = AppContainer.Container.Resolve <RegisterDetailGradeViewModel>();
			}
			// SchoolId is set here so that it is already in place when OnAppearing starts
			// LoadData.
			_viewModel.SchoolId = schoolId;
			this.BindingContext = _viewModel;

			InitializeNavbar (ConstantValue.LABEL_CHANGE_GRADE);
			InitializeComponents ();
		}

		void InitializeComponents ()
		{
			DataTemplate template = new DataTemplate(typeof(FullWidthTextCell));
			ListView list_grade = new ListView ();
			list_grade.ItemTemplate = template;
			list_grade.SeparatorVisibility = SeparatorVisibility.None;

			// Binding by property name lets the list refresh whenever the view model replaces its
			// grade collection.
			list_grade.SetBinding (ItemsView<Cell>.ItemsSourceProperty, RegisterDetailGradeViewModel.GradePropertyName);
			list_grade.RowHeight = ConstantValue.LIST_VIEW_CELL_HEIGHT;
			list_grade.ItemSelected += async (object sender, SelectedItemChangedEventArgs e) => {
				// The payload array holds the display text at index 0 and the value at index 1.
				MessagingCenter.Send(this,ConstantValue.MSG_EDIT_GRADE,new string[]{ (e.SelectedItem as Grade).Text, (e.SelectedItem as Grade).Value });
				await Navigation.PopAsync ();
			};
			_page_layout.Children.Add (list_grade, 
				Constraint.Constant (0), 
				Constraint.Constant (ConstantValue.NAV_BAR_HEIGHT), 
				Constraint.RelativeToParent ((parent) => {
				return parent.Width;
			}),
				Constraint.RelativeToParent ((parent) => {
				// The list fills everything below the navbar.
				return parent.Height -  ConstantValue.NAV_BAR_HEIGHT;
			}));

			this.Content = CreateLoadingIndicatorRelativeLayout (_page_layout);
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			// LoadData runs on a worker task, so OnAppearing returns without waiting for it.
			Task.Run (async () => {
				await _viewModel.LoadData ();
			});
		}
	}
}
