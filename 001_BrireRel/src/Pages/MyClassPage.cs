/*
 * Shows a teacher's classes as a four-column grid of tappable tiles, with a final tile for adding
 * a class. The constructor resolves the view model, builds the empty grid inside the base page
 * layout, and binds the page. Each time the page appears, RefreshPage reloads the classes off the
 * UI thread, then clears the grid and rebuilds every tile on the main thread. Class tiles open the
 * class detail page, and the add tile opens the class registration page. A login page is pushed
 * when no session cookie is stored.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Xamarin.Forms;
using BrireRel.Helpers;
using BrireRel.ViewModels;
using BrireRel.Model;
using XLabs.Forms.Controls;
using BrireRel.CustomControls;

namespace BrireRel.Pages
{
    public class MyClassPage : BaseContentPage
    {
        /// <summary>
        /// Resolved once in the constructor and kept for the page's lifetime; RefreshPage reads
        /// TeacherClasses and RowCount from it after each load.
        /// </summary>
        private MyClassViewModel _viewModel;//ViewModel
        /// <summary>
        /// Created once by InitializeComponents; RefreshPage only empties and refills it, so the
        /// grid stays attached to the page layout.
        /// </summary>
        private Grid _grid;
        public MyClassPage()
        {
			using (AppContainer.Container.BeginLifetimeScope())
			{
                // The page's own Navigation is passed as a named parameter, so the view model can
                // navigate on this page's stack.
                this._viewModel = AppContainer.Container.Resolve<MyClassViewModel>(new Autofac.Core.Parameter[] { new Autofac.NamedParameter(ConstantValue.PARAMETER_NAVIGATION, this.Navigation) });
			}
			BindingContext = _viewModel;
            //导航栏
            InitializeNavbar(ConstantValue.LABEL_MY_CLASS);
            // Must run after InitializeNavbar, because the grid is placed below the navigation bar
            // area inside _page_layout, which the base page provides.
            InitializeComponents();
			RegisterMessage();
        }

		protected override void RegisterMessage()
		{
			base.RegisterMessage();
		}

        private void RefreshPage()
		{
            // Loading runs on a background task; the grid is touched only inside
            // BeginInvokeOnMainThread, because UI elements must change on the main thread.
            Task t = Task.Factory.StartNew(async () =>
			{
                await this._viewModel.LoadClasses();
				Device.BeginInvokeOnMainThread(() =>
				{
                    //清空年级所有功能块
                	this._grid.Children.Clear();
					//所有列定义
					this._grid.ColumnDefinitions.Clear();
                    // Children, columns and rows are all cleared first, so repeated refreshes from
                    // OnAppearing replace the tiles instead of stacking them.
                    this._grid.RowDefinitions.Clear();
                    //班级数量
                    var elemCount = this._viewModel.TeacherClasses.Count;
                    // Copied to an array so tiles can be taken by index in the loop below.
                    var tClasses = this._viewModel.TeacherClasses.ToArray();
                    //列定义
					this._grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
					this._grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
					this._grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
					this._grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
					//行定义
					for (int l = 0; l < this._viewModel.RowCount; l++)
					{
                        // Each row has a fixed height, scaled by the screen height ratio. The
                        // number of rows comes from the view model's RowCount, not from elemCount
                        // here.
                        this._grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(ConstantValue.MYCLASS_BLOCK_HEIGHT * Utility.ScreenHeightRatio, GridUnitType.Absolute) });
					}
					// The loop runs elemCount + 1 times, and the extra last slot holds the
					// add-class tile. With 5 classes, i runs 0..5: classes fill row 0 columns 0–3
					// and row 1 column 0, and i = 5 gives row floor(5/4) = 1, column 5 % 4 = 1 for
					// the add tile.
					int count_row = 0;
                    int count_column = 0;
					//创建功能布局，最后添加“添加班级”块
					for (int i = 0; i <= elemCount; i++)
					{
						count_row = (int)Math.Floor(i / (double)4);
						// This works out to i % 4 in both branches.
						count_column = (i % 4 == 0) ? 0 : i % 4;
						if (i == elemCount)
						{
                            this._grid.Children.Add(CreateAddClassBlock(), count_column, count_row);
						}
						else
						{
                            this._grid.Children.Add(CreateClassBlock(tClasses[i]), count_column, count_row);
						}
					}
				});
			});
		}

        private void InitializeComponents()
		{
            this._grid = new Grid
			{
				//功能，尺寸和形状
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = ConstantValue.PADDING_VALUE,
                ColumnSpacing = ConstantValue.PADDING_VALUE,
                Padding = ConstantValue.PADDING_VALUE
                
			};
            // The grid is offset down by twice the navigation bar height and takes the remaining
            // parent height, so it never overlaps the bar.
            _page_layout.Children.Add(_grid, Constraint.Constant(0), Constraint.Constant(ConstantValue.NAV_BAR_HEIGHT * 2), Constraint.RelativeToParent(parent => parent.Width), Constraint.RelativeToParent(parent => parent.Height - ConstantValue.NAV_BAR_HEIGHT * 2));
            this._page_layout.BackgroundColor = ConstantValue.BG_WHITE;
			this.Content = _page_layout;
		}

		//添加班级的样式
        private RelativeLayout CreateAddClassBlock()
		{
            // The tile is split horizontally: the left 75% holds the caption and the right 25%
            // holds a gray panel with the add icon.
            RelativeLayout _block_layout = new RelativeLayout()
			{
				//功能，尺寸和形状
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = 0,
                BackgroundColor = ConstantValue.BG_LIGHT_GRAY
				//以色彩来识别功能区域
			};
  			Label label_add = new Label()
			{
                Text = ConstantValue.LABEL_JOIN_CLASS,
				//样式
				TextColor = ConstantValue.TEXT_DARK_GRAY,
				FontSize = ConstantValue.SIZE_LARGE,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                YAlign = TextAlignment.Center
			};
			Image image_add = new Image
			{
                Source = "Images/icon_add",
				Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = ConstantValue.ICON_HEIGHT + 10,
                WidthRequest = ConstantValue.ICON_HEIGHT + 10
			};
            RelativeLayout _relative_layout = new RelativeLayout
			{
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = ConstantValue.TEXT_GRAY
			};
			TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
			// Opens the class registration page for the school and grade ids stored in Settings.
			tapGestureRecognizer.Tapped += async(object sender, EventArgs e) =>
			{
                await Navigation.PushAsync(new EditRegisterClassDetailPage(Settings.UserSchoolIdSettings, Settings.UserGradeIdSettings));
			};
            _block_layout.GestureRecognizers.Add(tapGestureRecognizer);
            // Centers the icon in the right panel. The x position is half the panel width minus
            // half the icon size. For example, a panel 80 wide with a 40-wide icon puts the icon
            // at x = 40 − 20 = 20.
            _relative_layout.Children.Add(image_add, Constraint.RelativeToParent(parent => parent.Width * 0.5 - (ConstantValue.ICON_HEIGHT + 10) * 0.5), Constraint.RelativeToParent(parent => parent.Height * 0.5 -  (ConstantValue.ICON_HEIGHT + 10) * 0.5), Constraint.Constant(ConstantValue.ICON_HEIGHT + 10), Constraint.Constant(ConstantValue.ICON_HEIGHT + 10));
			//添加基本文字（班级）
            _block_layout.Children.Add(label_add, Constraint.Constant(ConstantValue.PADDING_VALUE), Constraint.Constant(0), Constraint.RelativeToParent(parent => parent.Width * 0.75), Constraint.RelativeToParent(parent => parent.Height));
			//添加基本底色（班级）
            _block_layout.Children.Add(_relative_layout, Constraint.RelativeToParent(parent => parent.Width * 0.75), Constraint.Constant(0), Constraint.RelativeToParent(parent => parent.Width * 0.25), Constraint.RelativeToParent(parent => parent.Height));
            return _block_layout;
		}

		//班级的样式
        private RelativeLayout CreateClassBlock(TeacherClass tClass)
		{
			// Same 75/25 split as the add tile. The name fills the top 60% and the class number
			// the bottom 40%, and the right quarter shows the student count.
			RelativeLayout _block_layout = new RelativeLayout()
			{
				//功能，尺寸和形状
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = 0,
				BackgroundColor = ConstantValue.BG_LIGHT_GRAY
			};
			Label label_class_name = new Label()
			{
				Text = tClass.ClassName,
				FontSize = ConstantValue.SIZE_LARGE,
				YAlign = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                TextColor = ConstantValue.TEXT_DARK_GRAY
			};
			Label label_class_id = new Label()
			{
                Text = ConstantValue.LABEL_CLASS_NO + tClass.ClassId.ToString(),
                FontSize = ConstantValue.SIZE_MEDIUM,
                TextColor = ConstantValue.TEXT_GRAY,
                VerticalOptions = LayoutOptions.StartAndExpand,
                YAlign = TextAlignment.Start
			};
            Label label_student_count = new Label()
			{
				Text = tClass.StudentCount.ToString(),
				FontSize = ConstantValue.SIZE_LARGE,
				TextColor = ConstantValue.TEXT_WHITE,
                XAlign = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Start
			};
            Label label_message_count = new Label()
			{
                Text = tClass.MessageCount.ToString(),
                FontSize = ConstantValue.SIZE_SMALL,
                TextColor = ConstantValue.TEXT_WHITE,
                WidthRequest = ConstantValue.ICON_HEIGHT,
                HeightRequest = ConstantValue.ICON_HEIGHT,
                XAlign = TextAlignment.Center,
                YAlign = TextAlignment.Center
			};
            // The corner radius is half the side length, which makes the square box a circle used
            // as the unread-message badge.
            LocalRoundedBoxView roundBoxView = new LocalRoundedBoxView 
            {
                HeightRequest = ConstantValue.ICON_HEIGHT,
                WidthRequest = ConstantValue.ICON_HEIGHT,
                CornerRadius = ConstantValue.ICON_HEIGHT * 0.5,
                BackgroundColor = ConstantValue.TEXT_ORANGE
            };
            Image image_student_count = new Image 
            {
                Source = "Images/icon_group",
				Aspect = Aspect.AspectFit,
                WidthRequest = ConstantValue.ICON_HEIGHT * 1.5,
                HeightRequest = ConstantValue.ICON_HEIGHT * 1.5,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End
            };
            Grid grid_student_count = new Grid
            {
                BackgroundColor = ConstantValue.THEME_COLOR
            };
            // Gives a 3:2 height split, with the group icon on top and the student count below.
            grid_student_count.RowDefinitions.Add(new RowDefinition{Height = new GridLength(3,GridUnitType.Star)});
			grid_student_count.RowDefinitions.Add(new RowDefinition{Height = new GridLength(2,GridUnitType.Star)});
			grid_student_count.Children.Add(image_student_count, 0, 0);
			grid_student_count.Children.Add(label_student_count, 0, 1);
            var stapGestureRecognizer = new TapGestureRecognizer();
            stapGestureRecognizer.Tapped += async(object sender, EventArgs e) => {
                // The class id is recovered by stripping the LABEL_CLASS_NO prefix from the label
                // text. For example, the prefix followed by 12 becomes "12". Changing how
                // label_class_id's text is built changes what is passed here.
                await Navigation.PushAsync(new MyClassDetailPage(label_class_id.Text.Replace(ConstantValue.LABEL_CLASS_NO,string.Empty)));
            };
            _block_layout.GestureRecognizers.Add(stapGestureRecognizer);
			//添加基本文字（班级）
			_block_layout.Children.Add(label_class_name, Constraint.Constant(ConstantValue.PADDING_VALUE), Constraint.Constant(0), Constraint.RelativeToParent(parent => parent.Width * 0.75), Constraint.RelativeToParent(parent => parent.Height * 0.6));
			_block_layout.Children.Add(label_class_id, Constraint.Constant(ConstantValue.PADDING_VALUE), Constraint.RelativeToParent(parent => parent.Height * 0.6), Constraint.RelativeToParent(parent => parent.Width * 0.75), Constraint.RelativeToParent(parent => parent.Height * 0.4));
			//添加基本底色（班级）
			_block_layout.Children.Add(grid_student_count, Constraint.RelativeToParent(parent => parent.Width * 0.75), Constraint.Constant(0), Constraint.RelativeToParent(parent => parent.Width * 0.25), Constraint.RelativeToParent(parent => parent.Height));
            // The badge is added only when there are unread messages. Badge and count label share
            // the same rectangle at the top-right corner, raised by half the icon height so they
            // straddle the tile's top edge.
            if(tClass.MessageCount>0)
            {
                _block_layout.Children.Add(roundBoxView, Constraint.RelativeToParent(parent=>parent.Width-ConstantValue.ICON_HEIGHT),Constraint.Constant(0-ConstantValue.ICON_HEIGHT*0.5),Constraint.Constant(ConstantValue.ICON_HEIGHT),Constraint.Constant(ConstantValue.ICON_HEIGHT));
                _block_layout.Children.Add(label_message_count, Constraint.RelativeToParent(parent => parent.Width - ConstantValue.ICON_HEIGHT), Constraint.Constant(0 - ConstantValue.ICON_HEIGHT * 0.5), Constraint.Constant(ConstantValue.ICON_HEIGHT), Constraint.Constant(ConstantValue.ICON_HEIGHT));
            }
            return _block_layout;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// An empty or missing cookie is treated as logged out. The login push is not awaited.
			if (string.IsNullOrEmpty(Settings.ApplicationCookieSettings))
			{
				Navigation.PushAsync(new LoginPage());
			}
			// The refresh runs even when the login page was just pushed, so the grid is rebuilt on
			// every appearance.
			this.RefreshPage();
		}
    }
}
