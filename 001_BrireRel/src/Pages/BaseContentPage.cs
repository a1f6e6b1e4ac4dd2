/*
 * A base page that hides the platform navigation bar and draws its own inside _page_layout: a
 * three-column bar with a back control, a title and, once InitializePopup runs, the user's avatar.
 * Tapping that avatar slides in a side panel, hosted by a PopupLayout, with profile values, links
 * to the message, setting and detail pages, and a log-off button. The panel and both avatars read
 * Settings only when they are built, so RefreshPopup must rebuild them after those values change.
 * InitializeNavbar has to run before SetTitle and InitializePopup, because both use the controls
 * it creates. OnAppearing sends the user toward the login page whenever no cookie setting is
 * stored, and SelectPhotoAsync and the loading-indicator helpers are shared tools for derived
 * pages.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Autofac;
using ExifLib;
using ImageCircle.Forms.Plugin.Abstractions;
using BrireRel.CustomControls;
using BrireRel.Dependency;
using BrireRel.Helpers;
using BrireRel.Network;
using BrireRel.Repository.Abstract;
using BrireRel.ViewModels;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using XLabs.Platform.Device;
using XLabs.Platform.Services.Media;

namespace BrireRel.Pages
{
	/// <summary>
	/// Fields are protected so derived pages can add their own content to the same layouts and bar.
	/// </summary>
	public class BaseContentPage : ContentPage
	{
		/// <summary>
		/// Created in the constructor. InitializeNavbar pins the bar to its top, and
		/// InitializePopup wraps it with a loading overlay as the popup layout's content.
		/// </summary>
		protected RelativeLayout _page_layout;
		protected Grid _baseNavbar;
		/// <summary>
		/// Assigned only by InitializeNavbar; SetTitle before that call throws
		/// NullReferenceException.
		/// </summary>
		Label _title_label;
		protected RelativeLayout _no_network_layout;
		/// <summary>
		/// _popupLayout hosts the page content and the side panel; _popupContent is the panel
		/// itself, replaced wholesale by RefreshPopup.
		/// </summary>
		protected PopupLayout _popupLayout;
		protected StackLayout _popupContent;

		/// <summary>
		/// Reassigned on every BuildPopupContent call, so they always refer to the most recently
		/// built panel.
		/// </summary>
		Label name, gender, location, role, className, schoolTop, nameTop, classTop;
		/// <summary>
		/// userIcon sits in the panel and is recreated with it; rightImage is the navbar avatar,
		/// created once in InitializePopup and afterwards only has its Source changed.
		/// </summary>
		CircleImage userIcon, rightImage;

		public BaseContentPage()
		{
			NavigationPage.SetBackButtonTitle(this, ConstantValue.LABEL_BACK);
			// The system bar is hidden, so InitializeNavbar draws the bar that derived pages show
			// instead.
			NavigationPage.SetHasNavigationBar(this, false);
			this.Padding = ConstantValue.PAGE_PADDING;
			this.BackgroundColor = ConstantValue.THEME_COLOR;
			_page_layout = new RelativeLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = ConstantValue.BG_WHITE
			};
		}

		/// <summary>
		/// Any ViewModelBase can raise an alert here by sending "DisplayAlert" with an array
		/// holding the title at index 0 and the message at index 1; a shorter array throws
		/// IndexOutOfRangeException inside the callback.
		/// </summary>
		protected virtual void RegisterMessage()
		{
			MessagingCenter.Subscribe<ViewModelBase, string[]>(this, "DisplayAlert", (sender, data) =>
			{
				DisplayAlert(data[0], data[1], "OK");
			});
		}

		/// <summary>
		/// async void because it is an event handler; derived pages can override it to run their
		/// own steps before or instead of popping.
		/// </summary>
		async protected virtual void BackTap_Tapped(object sender, EventArgs e)
		{
			await this.Navigation.PopAsync();
		}

		/// <summary>
		/// Changes the title InitializeNavbar put in the bar.
		/// </summary>
		protected void SetTitle(string title)
		{
			_title_label.Text = title;
		}

		/// <summary>
		/// Builds the bar with column 0 for back, column 1 for the title and column 2 left free for
		/// the avatar that InitializePopup adds. Each call adds another bar to _page_layout.
		/// </summary>
		protected void InitializeNavbar(string title)
		{
			_baseNavbar = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				BackgroundColor = ConstantValue.NAVIGATION_BAR_COLOR,
				HeightRequest = ConstantValue.NAV_BAR_HEIGHT,
				ColumnSpacing = 0,
				Padding = new Thickness(ConstantValue.PADDING_VALUE, 0, ConstantValue.PADDING_VALUE, 0)
			};
			// Star widths split the width left after padding in 2:6:2, e.g. 300 units gives 60,
			// 180 and 60.
			_baseNavbar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
			_baseNavbar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
			_baseNavbar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

			var back_arrow_stack = new StackLayout
			{
				Padding = 0,
				Spacing = 0,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = 
				{
					new Image
					{
						Source = ImageSource.FromFile("Images/arrow_left"),
						VerticalOptions = LayoutOptions.Center,
						HorizontalOptions = LayoutOptions.Start,
						Aspect = Aspect.AspectFit,
						WidthRequest = ConstantValue.ICON_HEIGHT,
						HeightRequest = ConstantValue.ICON_HEIGHT
					},
					new Label
					{
						TextColor = ConstantValue.THEME_COLOR,
						FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
						FontAttributes = FontAttributes.Bold,
						Text = ConstantValue.LABEL_BACK,
						VerticalOptions = LayoutOptions.CenterAndExpand,
						HorizontalOptions = LayoutOptions.StartAndExpand,
						HeightRequest = _baseNavbar.HeightRequest,
						VerticalTextAlignment = TextAlignment.Center
					}
				}
			};
			// The recognizer is on the whole stack, so tapping either the arrow or the label runs
			// BackTap_Tapped.
			var back_arrow_stack_tap = new TapGestureRecognizer();
			back_arrow_stack_tap.Tapped += BackTap_Tapped;
			back_arrow_stack.GestureRecognizers.Add(back_arrow_stack_tap);

			// Kept in a field so SetTitle can change the text later without rebuilding the bar.
			var title_label = _title_label = new Label
			{
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				Text = title,
				TextColor = ConstantValue.THEME_COLOR,
				FontSize = ConstantValue.SIZE_EXTRA_LARGE,
				WidthRequest = 150,
				HeightRequest = _baseNavbar.HeightRequest
			};

			_baseNavbar.Children.Add(back_arrow_stack, 0, 0);
			_baseNavbar.Children.Add(title_label, 1, 0);

			// Pinned at (0,0), full parent width and NAV_BAR_HEIGHT tall; views added below it
			// must offset themselves by that height.
			_page_layout.Children.Add(_baseNavbar,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent(parent => parent.Width),
				Constraint.Constant(ConstantValue.NAV_BAR_HEIGHT));
		}

		/// <summary>
		/// Builds a fresh side panel from the current Settings values and reassigns the label and
		/// avatar fields; the values are copied into the controls once and do not follow later
		/// changes.
		/// </summary>
		StackLayout BuildPopupContent()
		{
			var content = new StackLayout
			{
				BackgroundColor = Color.Black,
				Opacity = 0.8,
				Padding = 20,
				Orientation = StackOrientation.Vertical
			};

			var focusButton = new Image
			{
				Source = ImageSource.FromFile("Images/icon_alert_orange"),
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Start
			};
			var focusButton_tap = new TapGestureRecognizer();
			// Each tap pushes a new MessagePage instance.
			focusButton_tap.Tapped += async (sender, e) =>
			{
				await this.Navigation.PushAsync(new MessagePage());
			};
			focusButton.GestureRecognizers.Add(focusButton_tap);

			var settingButton = new Image
			{
				Source = ImageSource.FromFile("Images/icon_settings"),
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Start
			};
			var settingButton_tap = new TapGestureRecognizer();
			settingButton_tap.Tapped += async (sender, e) =>
			{
				await this.Navigation.PushAsync(new SettingPage());
			};
			settingButton.GestureRecognizers.Add(settingButton_tap);

			// Alert icon sits at the start of column 0, settings icon at the end of column 1, so
			// they land at opposite edges.
			var iconButtonGrid = new Grid
			{
				HeightRequest = ConstantValue.NAV_BAR_HEIGHT,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				ColumnDefinitions =
				{
					new ColumnDefinition{ Width=new GridLength(1,GridUnitType.Star) },
					new ColumnDefinition{ Width=new GridLength(1,GridUnitType.Star) }
				},
				Children =
				{
					focusButton,
					{settingButton,1,0}
				}
			};
			content.Children.Add(iconButtonGrid);

			nameTop = new Label
			{
				Text = Settings.UserFullnameSettings,
				TextColor = ConstantValue.TEXT_WHITE,
				VerticalOptions = LayoutOptions.EndAndExpand,
				FontSize = ConstantValue.SIZE_LARGE
			};
			schoolTop = new Label
			{
				Text = Settings.UserSchoolSettings,
				TextColor = ConstantValue.TEXT_WHITE,
				FontSize = ConstantValue.SIZE_LARGE,
				VerticalOptions = LayoutOptions.EndAndExpand,
			};
			classTop = new Label
			{
				Text = Settings.UserClassSettings,
				TextColor = ConstantValue.TEXT_WHITE,
				FontSize = ConstantValue.SIZE_MEDIUM,
				VerticalOptions = LayoutOptions.StartAndExpand
			};
			// Falls back to the bundled image when the avatar setting is null or empty; otherwise
			// new Uri throws UriFormatException if the setting is not an absolute URI.
			userIcon = new CircleImage
			{
				BorderColor = ConstantValue.BORDER_GRAY,
				BorderThickness = ConstantValue.BORDER_SIZE_THICK,
				HeightRequest = ConstantValue.USER_ICON_HEIGHT_LARGE,
				WidthRequest = ConstantValue.USER_ICON_HEIGHT_LARGE,
				Aspect = Aspect.AspectFill,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Source = string.IsNullOrEmpty(Settings.UserAvatarSettings) ? ImageSource.FromFile("Images/user_big") : ImageSource.FromUri(new Uri(Settings.UserAvatarSettings))
			};

			// Columns split 4:6; rows 2:1:2 hold name, school and class beside the icon.
			var userIconGrid = new Grid
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				HeightRequest = 130,
				RowDefinitions =
				{
					new RowDefinition{ Height=new GridLength(2,GridUnitType.Star)},
					new RowDefinition{ Height=new GridLength(1,GridUnitType.Star)},
					new RowDefinition{ Height=new GridLength(2,GridUnitType.Star)}
				},
				ColumnDefinitions =
				{
					new ColumnDefinition{ Width=new GridLength(4,GridUnitType.Star)},
					new ColumnDefinition{ Width=new GridLength(6,GridUnitType.Star)}
				},
				Children = 
				{
					{ userIcon,0,0 },
					{ nameTop,1,0 },
					{ schoolTop,1,1 },
					{ classTop,1,2 }
				}
			};
			// Without the span the icon would be confined to the first row and be clipped by its
			// height.
			Grid.SetRowSpan(userIcon, 3);

			content.Children.Add(userIconGrid);

			// Shows the full name followed by the student number in parentheses, e.g. "A" and "12"
			// give "A(12)"; a null part just contributes nothing.
			name = new Label
			{
				Text = Settings.UserFullnameSettings + "(" + Settings.UserStudentNumberSettings + ")",
				TextColor = ConstantValue.TEXT_GRAY,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				FontSize = ConstantValue.SIZE_LARGE,
				VerticalOptions = LayoutOptions.Center
			};
			gender = new Label
			{
				Text = Settings.UserGenderSettings,
				TextColor = ConstantValue.TEXT_GRAY,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				FontSize = ConstantValue.SIZE_LARGE,
				VerticalOptions = LayoutOptions.Center
			};
			// Parts are joined with single spaces, so empty parts leave extra spaces rather than
			// being skipped.
			location = new Label
			{
				Text = Settings.UserProvinceSettings + " " + Settings.UserCitySettings + " " + Settings.UserDistrictSettings,
				TextColor = ConstantValue.TEXT_GRAY,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				FontSize = ConstantValue.SIZE_LARGE,
				VerticalOptions = LayoutOptions.Center
			};
			role = new Label
			{
				Text = ConstantValue.APP_ROLE_CHN,
				TextColor = ConstantValue.TEXT_GRAY,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				FontSize = ConstantValue.SIZE_LARGE,
				VerticalOptions = LayoutOptions.Center
			};
			className = new Label
			{
				Text = Settings.UserClassSettings,
				TextColor = ConstantValue.TEXT_GRAY,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				FontSize = ConstantValue.SIZE_LARGE,
				VerticalOptions = LayoutOptions.Center
			};

			// Row 0 auto-sizes to the separator line; five fixed 30-unit rows hold name, gender,
			// location, role and class. Columns 2:7:1 hold caption, value and arrow.
			var userInfoGrid = new Grid
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand,
				RowDefinitions =
				{
					new RowDefinition{Height=new GridLength(1,GridUnitType.Auto)},
					new RowDefinition{Height=new GridLength(30,GridUnitType.Absolute)},
					new RowDefinition{Height=new GridLength(30,GridUnitType.Absolute)},
					new RowDefinition{Height=new GridLength(30,GridUnitType.Absolute)},
					new RowDefinition{Height=new GridLength(30,GridUnitType.Absolute)},
					new RowDefinition{Height=new GridLength(30,GridUnitType.Absolute)},
				},
				ColumnDefinitions =
				{
					new ColumnDefinition{Width=new GridLength(2,GridUnitType.Star)},
					new ColumnDefinition{Width=new GridLength(7,GridUnitType.Star)},
					new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)},
				}
			};
			// Width is taken from the 80% of screen width the panel is shown at, less 10; one unit
			// high.
			var line = Utility.DrawLine(ConstantValue.BORDER_GRAY, Utility.ScreenWidth * 0.8 - 10, 1);
			userInfoGrid.Children.Add(line, 0, 0);
			// Spans all three columns so the line runs across caption, value and arrow.
			Grid.SetColumnSpan(line, 3);
			userInfoGrid.Children.Add(new Label
			{
				Text = ConstantValue.LABEL_NAME,
				TextColor = ConstantValue.TEXT_GRAY,
				HorizontalOptions = LayoutOptions.Start,
				FontSize = ConstantValue.SIZE_LARGE,
				VerticalOptions = LayoutOptions.Center
			}, 0, 1);
			userInfoGrid.Children.Add(name, 1, 1);
			userInfoGrid.Children.Add(new Image
			{
				Source = ImageSource.FromFile("Images/arrow_right"),
				HeightRequest = 10,
				WidthRequest = 10,
				Aspect = Aspect.AspectFill,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			}, 2, 1);
			userInfoGrid.Children.Add(new Label
			{
				Text = ConstantValue.LABEL_GENDER,
				TextColor = ConstantValue.TEXT_GRAY,
				HorizontalOptions = LayoutOptions.Start,
				FontSize = ConstantValue.SIZE_LARGE,
				VerticalOptions = LayoutOptions.Center
			}, 0, 2);
			userInfoGrid.Children.Add(gender, 1, 2);
			userInfoGrid.Children.Add(new Image
			{
				Source = ImageSource.FromFile("Images/arrow_right"),
				HeightRequest = 10,
				WidthRequest = 10,
				Aspect = Aspect.AspectFill,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			}, 2, 2);
			userInfoGrid.Children.Add(new Label
			{
				Text = ConstantValue.LABEL_LOCATION,
				TextColor = ConstantValue.TEXT_GRAY,
				HorizontalOptions = LayoutOptions.Start,
				FontSize = ConstantValue.SIZE_LARGE,
				VerticalOptions = LayoutOptions.Center
			}, 0, 3);
			userInfoGrid.Children.Add(location, 1, 3);
			userInfoGrid.Children.Add(new Image
			{
				Source = ImageSource.FromFile("Images/arrow_right"),
				HeightRequest = 10,
				WidthRequest = 10,
				Aspect = Aspect.AspectFill,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			}, 2, 3);
			userInfoGrid.Children.Add(new Label
			{
				Text = ConstantValue.LABEL_ROLE,
				TextColor = ConstantValue.TEXT_GRAY,
				HorizontalOptions = LayoutOptions.Start,
				FontSize = ConstantValue.SIZE_LARGE,
				VerticalOptions = LayoutOptions.Center
			}, 0, 4);
			userInfoGrid.Children.Add(role, 1, 4);
			userInfoGrid.Children.Add(new Image
			{
				Source = ImageSource.FromFile("Images/arrow_right"),
				HeightRequest = 10,
				WidthRequest = 10,
				Aspect = Aspect.AspectFill,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			}, 2, 4);
			userInfoGrid.Children.Add(new Label
			{
				Text = ConstantValue.LABEL_CLASS,
				TextColor = ConstantValue.TEXT_GRAY,
				HorizontalOptions = LayoutOptions.Start,
				FontSize = ConstantValue.SIZE_LARGE,
				VerticalOptions = LayoutOptions.Center
			}, 0, 5);
			userInfoGrid.Children.Add(className, 1, 5);
			userInfoGrid.Children.Add(new Image
			{
				Source = ImageSource.FromFile("Images/arrow_right"),
				HeightRequest = 10,
				WidthRequest = 10,
				Aspect = Aspect.AspectFill,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			}, 2, 5);
			// The tap is on the whole grid, so touching any row opens RegisterDetailPage with
			// false.
			var userInfoGrid_tap = new TapGestureRecognizer();
			userInfoGrid_tap.Tapped += async (sender, e) =>
			{
				await this.Navigation.PushAsync(new RegisterDetailPage(false));
			};
			userInfoGrid.GestureRecognizers.Add(userInfoGrid_tap);
			// Wrapping the info grid in a GestureView makes a right swipe over it close the panel;
			// swipes elsewhere in the panel are not handled here.
			var gesture = new GestureView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Content = userInfoGrid
			};
			gesture.SwipeRight += (sender, e) =>
			{
				_popupLayout.DismissPopup();
			};
			content.Children.Add(gesture);
			var exitButton = new Button
			{
				Text = ConstantValue.LABEL_EXIT,
				BorderColor = ConstantValue.BORDER_GRAY,
				TextColor = ConstantValue.TEXT_GRAY,
				BorderWidth = 1,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.End,
				WidthRequest = 80,
				HeightRequest = 40,
				FontSize = ConstantValue.SIZE_LARGE
			};
			// Settings are cleared only after Logoff returns, whatever the response holds. If
			// Logoff throws, the reset and the navigation are skipped.
			exitButton.Clicked += async (sender, e) =>
			{
				// The service comes from a child scope that stays open until the call, the alert
				// and the navigation all finish.
				using (var scope = AppContainer.Container.BeginLifetimeScope())
				{
					var iConfigService = scope.Resolve<IRegisterService>();
					ServiceResponse<bool> json = await iConfigService.Logoff();
					Settings.ClearSettings();
					await DisplayAlert("提示", "应用注销成功！", "好的");
					// Below the root, popping to it lets the root's appearing gate push the login
					// page; pushing here as well would stack two login pages.
					if (Navigation.NavigationStack.Count > 1)
						await Navigation.PopToRootAsync();
					else
						await Navigation.PushAsync(new LoginPage());
				}
			};
			content.Children.Add(exitButton);

			return content;
		}

		/// <summary>
		/// Requires InitializeNavbar first: it adds the avatar to _baseNavbar and wraps
		/// _page_layout, and either being null throws NullReferenceException.
		/// </summary>
		protected void InitializePopup()
		{
			_popupLayout = new PopupLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = ConstantValue.TEXT_WHITE
			};

			// The tap handler below reads this field when the tap happens, so a panel replaced by
			// RefreshPopup is what gets shown.
			_popupContent = BuildPopupContent();

			rightImage = new CircleImage
			{
				BorderColor = Color.White,
				BorderThickness = ConstantValue.BORDER_SIZE_THIN,
				HeightRequest = ConstantValue.NAV_BAR_IMAGE_HEIGHT,
				WidthRequest = ConstantValue.NAV_BAR_IMAGE_HEIGHT,
				Aspect = Aspect.AspectFill,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Source = string.IsNullOrEmpty(Settings.UserAvatarSettings) ? ImageSource.FromFile("Images/user_big") : ImageSource.FromUri(new Uri(Settings.UserAvatarSettings))
			};
			var rightButton_tap = new TapGestureRecognizer();
			rightButton_tap.Tapped += (sender, e) =>
			{
				// The panel starts at 20% of the screen width and is 80% wide and screen-high, so
				// it covers the right side, e.g. 400 wide gives x 80 and width 320.
				_popupLayout.ShowPopup(_popupContent,
					Constraint.Constant(Utility.ScreenWidth * 0.2),
					Constraint.Constant(0),
					Constraint.Constant(Utility.ScreenWidth * 0.8),
					Constraint.Constant(Utility.ScreenHeight));
			};
			rightImage.GestureRecognizers.Add(rightButton_tap);
			_baseNavbar.Children.Add(rightImage, 2, 0);

			// Device.OnPlatform takes iOS, Android and Windows Phone values in that order, so only
			// iOS gets a top padding of -20.
			_popupLayout.Padding = new Thickness(0, Device.OnPlatform(-20, 0, 0), 0, 0);
			// The page layout and a centred loading indicator become the popup layout's normal
			// content, shown beneath the panel.
			_popupLayout.Content = CreateLoadingIndicatorRelativeLayout(_page_layout);
		}

		/// <summary>
		/// Closes the side panel and builds it again, with the navbar avatar, from the current
		/// Settings (e.g. after another user logged in).
		/// </summary>
		protected void RefreshPopup()
		{
			// Dismissed first so the old panel is not left on screen; the rebuilt one appears on
			// the next avatar tap.
			_popupLayout.DismissPopup();
			_popupContent = BuildPopupContent();
			rightImage.Source = string.IsNullOrEmpty(Settings.UserAvatarSettings) ? ImageSource.FromFile("Images/user_big") : ImageSource.FromUri(new Uri(Settings.UserAvatarSettings));
		}

		/// <summary>
		/// Picks a photo through the device's media picker and returns it resized for upload
		/// (turned upright by its EXIF orientation); null when nothing was picked or it failed.
		/// </summary>
		protected async Task<byte[]> SelectPhotoAsync()
		{
			try
			{
				IDevice device;
				using (AppContainer.Container.BeginLifetimeScope())
				{
					device = AppContainer.Container.Resolve<IDevice>();
				}
				// The front camera is the default, and MaxPixelDimension 1024 caps the larger side
				// of the picked image.
				var file = await device.MediaPicker.SelectPhotoAsync(new CameraMediaStorageOptions { DefaultCamera = CameraDevice.Front, MaxPixelDimension = 1024 });
				if (file == null)
					return null;
				var orientation = file.Exif.Orientation;
				// TopLeft means the image is already upright and Undefined gives nothing to act
				// on; every other EXIF orientation asks the resizer to rotate.
				bool rotate = orientation != ExifOrientation.TopLeft && orientation != ExifOrientation.Undefined;
				using (var stream = new MemoryStream())
				{
					// The picker's stream is disposed as soon as its bytes are copied; only the
					// memory copy is passed on.
					using (var source = file.Source)
						source.CopyTo(stream);
					// Width and height limits are both UPLOAD_IMAGE_HEIGHT, so the result is
					// bounded by a square; how it is scaled and rotated is up to the platform
					// IPicture service.
					return await DependencyService.Get<IPicture>().ResizeImage(stream.ToArray(), ConstantValue.UPLOAD_IMAGE_HEIGHT, ConstantValue.UPLOAD_IMAGE_HEIGHT, rotate);
				}
			}
			catch (TaskCanceledException)
			{
				// The picker was closed without a choice.
				return null;
			}
			catch (Exception ex)
			{
				// Other failures are logged and reported to the user, then return null like a
				// cancelled pick, so callers handle both cases alike.
				LogMessage.Log(ex.Message);
				await DisplayAlert(ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_SELECT_PIC, ConstantValue.LABEL_CONFIRM);
				return null;
			}
		}

		/// <summary>
		/// Both visibility and spinning follow an "IsLoading" property on the BindingContext;
		/// without such a property the bindings fail and the indicator keeps its defaults.
		/// </summary>
		protected ActivityIndicator CreateLoadingIndicator()
		{
			var loading = new ActivityIndicator
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Start,
			};
			loading.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
			loading.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
			return loading;
		}

		protected RelativeLayout CreateLoadingIndicatorRelativeLayout(View content)
		{
			var relative = new RelativeLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			var loading = CreateLoadingIndicator();

			// The content fills the whole layout; the indicator is added after it, so it is drawn
			// on top.
			relative.Children.Add(content,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent(parent => parent.Width),
				Constraint.RelativeToParent(parent => parent.Height)
			);
			// Only x and y are constrained, offset by 16 from the centre, e.g. a 400 by 600 parent
			// gives (184, 284); the indicator keeps its own measured size.
			relative.Children.Add(loading,
				Constraint.RelativeToParent(parent => parent.Width / 2 - 16),
				Constraint.RelativeToParent(parent => parent.Height / 2 - 16)
			);

			return relative;
		}

		/// <summary>
		/// async void override that runs on every appearance, including return from a pushed page,
		/// so logging off elsewhere is caught when this page is shown again.
		/// </summary>
		protected override async void OnAppearing()
		{
			base.OnAppearing();
			// An empty cookie setting is treated as having no session. Below the root, popping to
			// it lets the root's own gate push the login page; pushing here as well would stack two.
			if (string.IsNullOrEmpty(Settings.ApplicationCookieSettings))
			{
				if (this.Navigation.NavigationStack.Count > 1)
					await this.Navigation.PopToRootAsync();
				else
					await this.Navigation.PushAsync(new LoginPage());
			}
		}
	}
}
