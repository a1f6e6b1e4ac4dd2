/*
 * Builds the page for creating or editing a group of class members on top of
 * MyClassGroupViewModel, which holds all the state. The constructor must fill ClassMembers, Group,
 * ClassId and MemberIds before InitializeComponents runs, because the three builders read them.
 * The layout is a three-row grid: a group name entry, a scrollable grid of member avatars, and a
 * count label with a save button. Tapping a member flips its id in viewmodel.MemberIds, and the
 * dot and count label change with it. The button's binding to SaveCommand sends the final
 * selection.
 */
using System;
using Xamarin.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using BrireRel.Network;
using BrireRel.Repository.Abstract;
using Autofac;
using BrireRel.Helpers;
using BrireRel.ViewModels;
using BrireRel.Model;
using System.Collections.Generic;
using BrireRel.CustomControls;

namespace BrireRel.Pages
{
	public class MyClassGroupPage : BaseContentPage
	{
		/// <summary>
		/// The only store of page state: group name, members and selected ids all live here, and
		/// the bindings and tap handlers both read and write it.
		/// </summary>
		MyClassGroupViewModel viewmodel;

		Grid grid;

		XLabs.Forms.Controls.ExtendedEntry txt_group_name;

		Label lbl_selected_num;

		Button btn_ok;

		/// <summary>
		/// True only when the constructor got a null group; it picks the create or save text for
		/// the button.
		/// </summary>
		bool is_new_group;

		/// <summary>
		/// classmembers must not be null, since building the member grid reads its Length through
		/// UserRowCount.
		/// </summary>
		public MyClassGroupPage(UserDetail[] classmembers, Group group, string classid)
		{
			using (AppContainer.Container.BeginLifetimeScope())
			{
				// Passes this page's Navigation as a named parameter so that a successful save in
				// the viewmodel can pop this page.
				viewmodel = AppContainer.Container.Resolve<MyClassGroupViewModel>(new NamedParameter(ConstantValue.PARAMETER_NAVIGATION, Navigation));
			}

			BindingContext = this.viewmodel;
			viewmodel.ClassMembers = classmembers;
			// With a null group the viewmodel keeps the empty Group from its own constructor, so
			// viewmodel.Group is never null below.
			is_new_group = group == null;
			if (group != null)
			{
				viewmodel.Group = group;
			}
			viewmodel.ClassId = classid;

			if (viewmodel.Group.MemberIds != null)
			{
				// Copies the ids into the viewmodel's own list, so later taps add and remove there
				// and leave the group's list unchanged.
				viewmodel.MemberIds.AddRange(viewmodel.Group.MemberIds);
			}
			InitializeNavbar(ConstantValue.LABEL_GROUP_CREATE_TITLE);
			InitializeComponents ();
			Content = _page_layout;
		}

		void InitializeComponents()
		{
			grid = new Grid 
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = ConstantValue.BG_WHITE,
				RowSpacing = 0,
				ColumnSpacing = 0,
				Padding = new Thickness(ConstantValue.PADDING_VALUE, 0, ConstantValue.PADDING_VALUE, 0)
			};
			// Rows get fixed pixel heights of 10%, 70% and 18% of the space under the nav bar,
			// leaving 2% unassigned; for example 600 gives 60, 420 and 108.
			int conent_height = Utility.ScreenHeight - ConstantValue.NAV_BAR_HEIGHT;
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(conent_height * 0.1, GridUnitType.Absolute) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(conent_height * 0.7, GridUnitType.Absolute) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(conent_height * 0.18, GridUnitType.Absolute) });
			// The builders run in a delegate queued to the main thread, so lbl_selected_num,
			// btn_ok and txt_group_name stay null until it runs.
			Device.BeginInvokeOnMainThread(() =>
				{
					grid.Children.Add(BuildTopLayout(), 0, 0);
					grid.Children.Add(BuildClassMemberView(), 0, 1);
					grid.Children.Add(BuildBottomLayout(), 0, 2);
					;});
			// Puts the grid just below the nav bar, as wide as the parent and as tall as the
			// parent minus the nav bar.
			_page_layout.Children.Add(grid, Constraint.Constant(0), Constraint.Constant(ConstantValue.NAV_BAR_HEIGHT), Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.RelativeToParent((parent) => { return parent.Height - ConstantValue.NAV_BAR_HEIGHT; }));
			_page_layout.BackgroundColor = ConstantValue.BG_WHITE;
		}

		StackLayout BuildBottomLayout()
		{
			var layout = new StackLayout 
			{
				Orientation = StackOrientation.Vertical,
				Padding = ConstantValue.PADDING_VALUE,
				HorizontalOptions = LayoutOptions.Center
			};

			// The starting count already includes the existing members copied in the constructor.
			lbl_selected_num = new Label {Text = string.Format(ConstantValue.LABEL_FORMAT_TEXT_SELECTED_MEMBER, viewmodel.MemberIds.Count), HorizontalOptions = LayoutOptions.Center };
			layout.Children.Add(lbl_selected_num);
			layout.Children.Add(Utility.DrawLine(ConstantValue.GRAY_LINE, Utility.ScreenWidth, 1));
			btn_ok = new Button { Style = (Style)Application.Current.Resources[ConstantValue.THEME_BUTTON_STYLE], WidthRequest = ConstantValue.BUTTON_WIDTH, HeightRequest = ConstantValue.BUTTON_HEIGHT, TextColor = ConstantValue.TEXT_WHITE, FontSize = ConstantValue.SIZE_EXTRA_MEDIUM, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.CenterAndExpand, Text = is_new_group ? ConstantValue.LABEL_GROUP_CREATE_BUTTON : ConstantValue.LABEL_SAVE };
			// Binds by property name against the viewmodel, which is the BindingContext.
			btn_ok.SetBinding (Button.CommandProperty, MyClassGroupViewModel.SaveCommandPropertyName);
			layout.Children.Add(btn_ok);
			return layout;
		}

		StackLayout BuildTopLayout()
		{
			txt_group_name = new BorderEntry { Placeholder = ConstantValue.LABEL_INPUT_GROUP_NAME, HeightRequest = ConstantValue.ENTRY_HEIGHT, WidthRequest = ConstantValue.ENTRY_WIDTH, HorizontalOptions = LayoutOptions.Center, TextColor = ConstantValue.TEXT_DARK_GRAY, XAlign = TextAlignment.Center };
			// Entry text binds two-way by default, so typing updates GroupName for the save, and
			// the assignment below fills the box from the group.
			txt_group_name.SetBinding (Entry.TextProperty, MyClassGroupViewModel.GroupNamePropertyName);
			viewmodel.GroupName = viewmodel.Group == null? string.Empty : viewmodel.Group.GroupName;
			var layout = new StackLayout 
			{
				Padding = ConstantValue.PADDING_VALUE,
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.Center
			};
			layout.Children.Add(txt_group_name);
			return layout;
		}

		/// <summary>
		/// Lays members out row by row, UserColumnCount per row, at index i * columns + j; with 7
		/// members and 3 columns there are 3 rows and the last holds only index 6.
		/// </summary>
		View BuildClassMemberView()
		{
			var member_layout = new StackLayout 
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				Spacing = ConstantValue.PADDING_VALUE * 2,
				Padding = ConstantValue.PADDING_VALUE
			};
			for (int i = 0; i < viewmodel.UserRowCount; i++)
			{
				StackLayout row = new StackLayout 
				{
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Start,
					Spacing = ConstantValue.PADDING_VALUE,
					HeightRequest = ConstantValue.USER_ICON_LIST_HEIGHT * Utility.ScreenHeightRatio
				};
				for (int j = 0; j < viewmodel.UserColumnCount; j++)
				{
					// Skips cells past the end of the array, so the last row may be short.
					if (i * viewmodel.UserColumnCount + j < viewmodel.ClassMembers.Length)
					{
						var user = viewmodel.ClassMembers [i * viewmodel.UserColumnCount + j];
						// A selected member shows the green check with no border, any other the
						// gray circle with a thin border; the tap handler must set the same pairs.
						var image_dot = new CircleImage { BorderColor = ConstantValue.BORDER_GRAY, BorderThickness = viewmodel.MemberIds.Contains(user.UserId)? 0 : ConstantValue.BORDER_SIZE_THIN, HeightRequest = 20 * Utility.ScreenHeightRatio, WidthRequest = 20 * Utility.ScreenHeightRatio, Aspect = Aspect.AspectFill, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.CenterAndExpand, Source = viewmodel.MemberIds.Contains(user.UserId)? "Images/icon_correct_green" : "Images/circle_gray" };
						// A non-null avatar is treated as a path appended to the server host; a
						// null one falls back to a local image.
						var image_icon = new CircleImage { BorderColor = ConstantValue.BORDER_GRAY, BorderThickness = ConstantValue.BORDER_SIZE_THIN, HeightRequest = ConstantValue.USER_ICON_HEIGHT * Utility.ScreenHeightRatio, WidthRequest = ConstantValue.USER_ICON_HEIGHT * Utility.ScreenHeightRatio, Aspect = Aspect.AspectFill, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.CenterAndExpand, Source = user.Avatar == null ? "Images/user_big" : ImageSource.FromUri(new Uri(ConstantValue.SERVER_HOST + user.Avatar))};
						var lbl_name = new Label { Text = user.FullName ?? string.Empty, HorizontalOptions = LayoutOptions.CenterAndExpand, YAlign = TextAlignment.Center, XAlign = TextAlignment.Center, HeightRequest = (ConstantValue.USER_ICON_LIST_HEIGHT - ConstantValue.USER_ICON_HEIGHT) * Utility.ScreenHeightRatio, TextColor = ConstantValue.TEXT_DARK_GRAY, FontSize = ConstantValue.SIZE_EXTRA_MEDIUM * Utility.ScreenHeightRatio };
						var layout = new StackLayout 
						{
							VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.Start, Orientation = StackOrientation.Vertical, Padding = 0, Spacing = 5, Children = 
							{
								image_dot,
								image_icon,
								lbl_name
							}
						};
						// Each closure captures its own user and image_dot, since both are
						// declared inside the loop body.
						var tap_profile = new TapGestureRecognizer();
						tap_profile.Tapped += (object sender, EventArgs e) => {
							if (viewmodel.MemberIds.Contains(user.UserId))
							{
								image_dot.Source = "Images/circle_gray";
								image_dot.BorderThickness = ConstantValue.BORDER_SIZE_THIN;
								viewmodel.MemberIds.Remove(user.UserId);
							}
							else
							{
								image_dot.Source = "Images/icon_correct_green";
								image_dot.BorderThickness = 0;
								viewmodel.MemberIds.Add(user.UserId);
							}

							// Refreshes the count after every toggle so it always matches
							// MemberIds.Count.
							lbl_selected_num.Text = string.Format(ConstantValue.LABEL_FORMAT_TEXT_SELECTED_MEMBER, (viewmodel.MemberIds.Count));
						};
						layout.GestureRecognizers.Add(tap_profile);
						row.Children.Add(layout);
					}
				}
				member_layout.Children.Add(row);
			}
			// Scrolling lets the member grid grow taller than its 70% row.
			var scroll = new ScrollView {HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Padding = 0};
			scroll.Content = member_layout;
			return scroll;
		}


	}
}
