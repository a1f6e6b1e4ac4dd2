/*
 * Edits a name and a student number in two underlined entries, prefilled from the constructor
 * arguments. Nothing is sent while the user types. Only pressing the save button in the navbar
 * sends both current texts under MSG_EDIT_NAME and pops the page. InitializeNavbar runs before
 * InitializeComponents, which adds that button to _baseNavbar. When the page appears, focus goes
 * to the name entry.
 */
using System;

using Xamarin.Forms;
using Autofac;
using BrireRel.ViewModels;
using BrireRel.Model;
using BrireRel.CustomControls;
using BrireRel.Helpers;

namespace BrireRel.Pages
{
	public class EditRegisterNameDetailPage:BaseContentPage
	{
		private string _name;
		private string _studentNo;
		private UnderlineEntry _entry_name;
		private UnderlineEntry _entry_studentNo;

		public EditRegisterNameDetailPage (string name, string studentNo)
		{
			this._name = name;
			this._studentNo = studentNo;

			InitializeNavbar (ConstantValue.LABEL_CHANGE_NAME);
			InitializeComponents ();
		}

		void InitializeComponents ()
		{
			var save_button = new Button{ 
				Text = ConstantValue.LABEL_SAVE, 
				Style = (Style)Application.Current.Resources [ConstantValue.THEME_BUTTON_STYLE],
				HeightRequest = 30,
				WidthRequest = 60,
				FontSize = ConstantValue.SIZE_MEDIUM,
				VerticalOptions = LayoutOptions.Center
			};
			save_button.Clicked += async (object sender, EventArgs e) => {
				// The array holds the name first and the student number second. Both are sent as
				// they stand, with no checks, and may be empty.
				MessagingCenter.Send(this,ConstantValue.MSG_EDIT_NAME,new string[]{_entry_name.Text, _entry_studentNo.Text});
				await Navigation.PopAsync ();
			};
			// The button goes at position (2, 0) within the navbar's children.
			_baseNavbar.Children.Add (save_button, 2, 0);

			// The width leaves PADDING_VALUE on each side, matching the left offset used when the
			// entry is placed.
			this._entry_name = new UnderlineEntry { 
				Style = (Style)Application.Current.Resources [ConstantValue.HOME_ENTRY_STYLE], 
				WidthRequest = Utility.ScreenWidth - ConstantValue.PADDING_VALUE * 2,
				Text = _name,
				Placeholder = ConstantValue.LABEL_NAME,
				HorizontalOptions = LayoutOptions.Center,
				Keyboard = Keyboard.Text
			};
			this._entry_studentNo = new UnderlineEntry { 
				Style = (Style)Application.Current.Resources [ConstantValue.HOME_ENTRY_STYLE], 
				WidthRequest = Utility.ScreenWidth - ConstantValue.PADDING_VALUE * 2,
				Text = _studentNo,
				Placeholder = ConstantValue.LABEL_STUDENTNO,
				HorizontalOptions = LayoutOptions.Center,
				Keyboard = Keyboard.Text
			};

			_page_layout.Children.Add (_entry_name,
				Constraint.Constant (ConstantValue.PADDING_VALUE), 
				Constraint.Constant (ConstantValue.NAV_BAR_HEIGHT * 1.5));
			_page_layout.Children.Add (_entry_studentNo,
				Constraint.Constant (ConstantValue.PADDING_VALUE), 
				Constraint.Constant (ConstantValue.NAV_BAR_HEIGHT * 3));

			this.Content = _page_layout;
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();

			// Focusing the name entry on each appearance lets typing start at once.
			_entry_name.Focus ();
		}
	}
}
