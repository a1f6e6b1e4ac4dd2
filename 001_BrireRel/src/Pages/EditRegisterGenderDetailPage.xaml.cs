/*
 * Shows a gender list passed in by the caller and reports the tapped entry's Text under
 * MSG_EDIT_GENDER, then pops back. There is no view model or loading step, so the list is fixed
 * once the constructor has copied it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Autofac;
using BrireRel.ViewModels;
using BrireRel.Model;
using BrireRel.CustomControls;
using BrireRel.Helpers;

namespace BrireRel.Pages
{
	public class EditRegisterGenderDetailPage:BaseContentPage
	{
		private List<Gender> Genders;

		public EditRegisterGenderDetailPage(IEnumerable<Gender> genders)
		{
			this.Genders = genders.ToList ();

			InitializeNavbar (ConstantValue.LABEL_CHANGE_GENDER);
			InitializeComponents ();
		}

		void InitializeComponents ()
		{
			ListView list_gender = new ListView ();
			DataTemplate template = new DataTemplate (typeof(FullWidthTextCell));
			list_gender.ItemTemplate = template;
			list_gender.ItemsSource = Genders;
			list_gender.RowHeight = ConstantValue.LIST_VIEW_CELL_HEIGHT;
			list_gender.SeparatorVisibility = SeparatorVisibility.None;
			list_gender.ItemSelected += async (object sender, SelectedItemChangedEventArgs e) => {
				// Unlike the class and grade pages, this sends only the Text as a single string,
				// read from the list's SelectedItem.
				MessagingCenter.Send(this,ConstantValue.MSG_EDIT_GENDER,((Gender)list_gender.SelectedItem).Text);
				await Navigation.PopAsync();
			};
			_page_layout.Children.Add (list_gender,
				Constraint.Constant (0), 
				Constraint.Constant (ConstantValue.NAV_BAR_HEIGHT), 
				Constraint.RelativeToParent ((parent) => {
				return parent.Width;
			}),
				Constraint.Constant(Genders.Count * ConstantValue.LIST_VIEW_CELL_HEIGHT));
			this.Content = _page_layout;
		}
	}
}
