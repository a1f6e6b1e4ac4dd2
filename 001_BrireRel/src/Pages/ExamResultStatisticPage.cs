/*
 * Shows the statistics of one exam, for all classes together or for one class picked from a
 * horizontal strip of class blocks. The constructor resolves the view model, stores the exam id
 * and builds an empty layout. A background task then loads the statistics and, on the main thread,
 * InitList fills the strip and the two grid columns: a summary chart on the left and
 * per-question-type answer blocks on the right. Tapping a class block sets the view model's
 * ClassId, reloads, and swaps the two grid children for freshly built ones, so every Build method
 * reads whatever the view model last loaded.
 */
using System;
using System.Threading.Tasks;
using System.Linq;

using Xamarin.Forms;

using OxyPlot.Xamarin.Forms;
using OxyPlot.Series;
using OxyPlot;
using BrireRel.Model;
using BrireRel.ViewModels;
using BrireRel.Helpers;
using Autofac;
using BrireRel.CustomControls;
using Math = System.Math;
using Debug = System.Diagnostics.Debug;
namespace BrireRel.Pages
{
	/// <summary>
	/// Uses _page_layout, InitializeNavbar and SetTitle from the base page, so the nav bar must be
	/// set up before the content is placed below it.
	/// </summary>
	public class ExamResultStatisticPage : BaseContentPage
	{
		/// <summary>
		/// Holds the loaded statistics that every Build method reads; the views built from it are
		/// only correct after LoadExamStatistics has finished.
		/// </summary>
		private ExamResultStatisticViewModel _viewmodel;

		/// <summary>
		/// Holds the class strip (scroll_top) above the statistics grid.
		/// </summary>
		private StackLayout stack_page;
		private ScrollView scroll_top;
		/// <summary>
		/// Column 0 holds the summary chart and column 1 the detail list; the tap handler replaces
		/// exactly these two children.
		/// </summary>
		private Grid grid;

		/// <summary>
		/// Label of the class currently shown; it starts as the all-classes label, matching the
		/// block built with no class.
		/// </summary>
		private string title;

		public ExamResultStatisticPage (string examId)
		{
			title = "所有班级";

			// The page's Navigation is passed by name into the view model's constructor when it is
			// resolved inside this short lifetime scope.
			using (var scope = AppContainer.Container.BeginLifetimeScope ()) {
				_viewmodel = scope.Resolve<ExamResultStatisticViewModel> (
					new NamedParameter (ConstantValue.PARAMETER_NAVIGATION, Navigation)
				);
			}
			// Set before InitializeComponents, which starts the first load.
			_viewmodel.ExamId = examId;

			InitializeNavbar (ConstantValue.LABEL_EXAM_RESULT);

			InitializeComponents ();
		}

		/// <summary>
		/// Builds the empty page skeleton and starts the first load without waiting for it, so the
		/// page can appear before any data arrives.
		/// </summary>
		void InitializeComponents ()
		{
			stack_page = new StackLayout () {
				Spacing = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};

			scroll_top = new ScrollView () {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = ScrollOrientation.Horizontal,
				HeightRequest = 60,
			};

			grid = new Grid {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				ColumnSpacing = 0,
			};
			// The 1:2 star widths split the grid so that, on a 300-wide grid, the chart column
			// gets 100 and the list column 200.
			grid.ColumnDefinitions.Add (new ColumnDefinition {
				Width = new GridLength (1, GridUnitType.Star)
			});
			grid.ColumnDefinitions.Add (new ColumnDefinition {
				Width = new GridLength (2, GridUnitType.Star)
			});

			// The load runs on a thread-pool task and the constructor does not wait for it;
			// InitList is posted back to the main thread because it creates and attaches views.
			Task.Factory.StartNew (async () => {
				await _viewmodel.LoadExamStatistics ();
				Device.BeginInvokeOnMainThread (InitList);
			});

			stack_page.Children.Add (scroll_top);
			stack_page.Children.Add (grid);

			// Places stack_page below the nav bar at full width; with a 640-high parent and a
			// 44-high bar its height is 596.
			_page_layout.Children.Add (stack_page, 
				Constraint.Constant (0),
				Constraint.Constant (ConstantValue.NAV_BAR_HEIGHT), 
				Constraint.RelativeToParent ((parent) => {
					return parent.Width;
				}), Constraint.RelativeToParent ((parent) => {
					return parent.Height - ConstantValue.NAV_BAR_HEIGHT;
				}));

			_page_layout.BackgroundColor = ConstantValue.BG_WHITE;

			// Content is set at once, so the nav bar and empty strip show while the statistics
			// load.
			Content = _page_layout;
		}

		/// <summary>
		/// The first block has no class and stands for all classes; one block per ClassList entry
		/// follows in list order, so three classes give four blocks.
		/// </summary>
		View BuildTop ()
		{
			var scroll_layout = new StackLayout () {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Horizontal,
				HeightRequest = 60,
				Spacing = ConstantValue.CONTROL_SPACING,
				BackgroundColor = ConstantValue.BG_WHITE,
			};

			scroll_layout.Children.Add (BuildClassBlock ());

			for (var i = 0; i < _viewmodel.ClassList.Count; i++) {
				var item = _viewmodel.ClassList [i];
				scroll_layout.Children.Add (BuildClassBlock (item));
			}

			return scroll_layout;
		}

		View BuildClassBlock (TeacherClass tclass = null)
		{
			// Each block is one sixth of the screen width less the spacing, so about six blocks
			// fit across before the strip has to scroll.
			var pageWidth = Utility.ScreenWidth / 6 - ConstantValue.CONTROL_SPACING;
			var pageHeight = 48;

			// A null class marks the all-classes block, which gets the same label the page starts
			// with.
			var labelname = (tclass == null) ? "所有班级" : tclass.ClassName;

			var page_layout = new RelativeLayout {
				HeightRequest = pageHeight,
				WidthRequest = pageWidth,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start,
				Padding = 0,
				BackgroundColor = ConstantValue.BG_LIGHT_GRAY,
			};

			var block_name = new Label {
				Text = labelname,
				FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
				YAlign = TextAlignment.Center,
				HeightRequest = ConstantValue.TITLE_LINE_HEIGHT,
				WidthRequest = pageWidth - ConstantValue.ICON_HEIGHT * 1.5,
				XAlign = TextAlignment.Center,
				VerticalOptions = LayoutOptions.FillAndExpand,
				TextColor = ConstantValue.TEXT_DARK_GRAY,
			};

			var image = new Image {
				Source = "Images/icon_group",
				Aspect = Aspect.AspectFit,
				WidthRequest = ConstantValue.ICON_HEIGHT * 1.5,
				HeightRequest = ConstantValue.ICON_HEIGHT * 1.5,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.End
			};

			var right_bg = new BoxView () {
				BackgroundColor = ConstantValue.BLOCK_BLUE,
				HeightRequest = pageHeight,
				WidthRequest = ConstantValue.ICON_HEIGHT * 1.5,
			};

			// The name label sits at the left, vertically centred: its top is (pageHeight -
			// TITLE_LINE_HEIGHT) / 2, and its width stops short of the icon area.
			page_layout.Children.Add (
				block_name, 
				Constraint.Constant (0), 
				Constraint.Constant ((pageHeight - ConstantValue.TITLE_LINE_HEIGHT) / 2), 
				Constraint.Constant (pageWidth - ConstantValue.CONTROL_SPACING - 2 * ConstantValue.ICON_HEIGHT), 
				Constraint.Constant (ConstantValue.TITLE_LINE_HEIGHT)
			);

			// A blue strip 1.5 icon heights wide runs the full height at the right edge of the
			// block.
			page_layout.Children.Add (right_bg, 
				Constraint.Constant (pageWidth - ConstantValue.ICON_HEIGHT * 1.5), 
				Constraint.Constant (0), 
				Constraint.Constant (ConstantValue.ICON_HEIGHT * 1.5), 
				Constraint.Constant (pageHeight)
			);

			// Added after the strip so it is drawn on top; it starts at pageWidth - 1.25h and is h
			// wide, which leaves a 0.25h margin on each side inside the 1.5h strip.
			page_layout.Children.Add (image, 
				Constraint.Constant (pageWidth - ConstantValue.ICON_HEIGHT * 1.25), 
				Constraint.Constant ((pageHeight - ConstantValue.ICON_HEIGHT) / 2), 
				Constraint.Constant (ConstantValue.ICON_HEIGHT), 
				Constraint.Constant (ConstantValue.ICON_HEIGHT)
			);

			//添加点击事件
			var tabview_press = new TapGestureRecognizer ();
			tabview_press.Tapped += async (object sender, EventArgs e) => {
				// A class with no students only shows an alert and returns, leaving ClassId, the
				// title and the shown statistics unchanged; the all-classes block never takes this
				// path.
				if (tclass != null && tclass.StudentCount == 0) {
					await DisplayAlert (
						ConstantValue.ALERT_REMINDER,
						ConstantValue.ALERT_REMINDER_NO_STUDENT_IN_CLASS,
						ConstantValue.LABEL_CONFIRM);
					return;
				}
				if(tclass == null)
				{
					// ClassId 0 is what the all-classes block sends to the view model.
					_viewmodel.ClassId = 0;
				}
				else
				{
					_viewmodel.ClassId = tclass.ClassId;
				}
				// The title field keeps the label of the class now shown.
				title = labelname;
				// The title becomes the class label joined to the exam-result label, such as
				// "所有班级的" followed by that label.
				SetTitle (labelname + "的" + ConstantValue.LABEL_EXAM_RESULT);
			
				//加载信息	
				await _viewmodel.LoadExamStatistics ();
				// Rebuilding happens on the main thread and assumes the grid already holds exactly
				// the two views InitList added.
				Device.BeginInvokeOnMainThread (() => {
					// Index 1 is removed before index 0 because removing 0 first would shift the
					// second view down to index 0 and leave it in place.
					grid.Children.RemoveAt (1);
					grid.Children.RemoveAt (0);
					// Re-added at the same cells InitList used, so the chart is again in column 0
					// and the list in column 1.
					grid.Children.Add (BuildLeftBarChart (), 0, 0);
					grid.Children.Add (BuildRightDetailListView (), 1, 0);
				});
			};
			page_layout.GestureRecognizers.Add (tabview_press);

			return page_layout;
		}

		/// <summary>
		/// Stacks one group view per ExamGroups entry inside a vertical scroll; an empty ExamGroups
		/// gives an empty scroll area.
		/// </summary>
		View BuildRightDetailListView ()
		{
			var stack_layout = new StackLayout {
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
			};

			foreach (var item in _viewmodel.ExamGroups) {
				stack_layout.Children.Add (BuildTypeGroupView (item)
				);
			}

			var scroll = new ScrollView {
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = ScrollOrientation.Vertical,
			};
			scroll.Content = stack_layout;
			return scroll;
		}

		View BuildTypeGroupView (ExamDetailStatisticsGroup group)
		{
			var stack_layout = new StackLayout {
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
			};

			// The heading is the group's QuestionType followed by the correct-percentage label.
			var label_title = new Label {
				Text = string.Format ("{0}" + ConstantValue.LABEL_CORRECT_PERCENTAGE, group.QuestionType),
				TextColor = ConstantValue.TEXT_GRAY,
				HeightRequest = ConstantValue.TITLE_LINE_HEIGHT,
				YAlign = TextAlignment.Center,
				FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
				HorizontalOptions = LayoutOptions.Start,
			};
			stack_layout.Children.Add (label_title);
			// A 1-high divider as wide as the screen separates the heading from the blocks.
			stack_layout.Children.Add (Utility.DrawLine (ConstantValue.BG_LIGHT_GRAY, Utility.ScreenWidth, 1));
			stack_layout.Children.Add (BuildExamDetailStatisticListView (group));

			return stack_layout;
		}

		/// <summary>
		/// Lays a group's details out as rows of 60-square numbered blocks, wrapping so that the
		/// rows fit the list column.
		/// </summary>
		View BuildExamDetailStatisticListView (ExamDetailStatisticsGroup group)
		{
			var stack_layout = new StackLayout {
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Padding = new Thickness (ConstantValue.PADDING_VALUE, 0, 0, 0),
				Orientation = StackOrientation.Vertical,
			};

			int spacing = 10, blockSize = 60, blockTextSize = 18;

			//每行的个数
			var everyRowCount = (int)Math.Floor ((decimal)(Utility.ScreenWidth * 2 / 3) / (blockSize + spacing));
			//总行数
			var rowCount = (int)Math.Ceiling ((decimal)group.ExamDetails.Count / (decimal)everyRowCount);

			for (var i = 0; i < rowCount; i++) {
				var type_stack = new StackLayout {
					Padding = new Thickness (0, spacing, 0, 0),
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Start,
				};

				for (var j = 0; j < everyRowCount; j++) {
					// Skips cells past the end in the last row: with 20 details, row 2 column 2
					// gives 2*9+2+1 = 21 > 20.
					if (i * everyRowCount + j + 1 <= group.ExamDetails.Count) {
						var item = group.ExamDetails [i * everyRowCount + j];
						var block_layout = new RelativeLayout {
							WidthRequest = blockSize,
							HeightRequest = blockSize,
						};

						// The background takes the item's colour, with a corner radius of 12 (0.2
						// of 60).
						var block_bg = new LocalRoundedBoxView () {
							HeightRequest = blockSize,
							WidthRequest = blockSize,
							Color = item.BgColor,
							CornerRadius = blockSize * 0.2,
						};

						// An 18-wide white circle (radius 9) at (3,3) sits behind the number label
						// drawn at the same spot.
						var block2 = new LocalRoundedBoxView () {
							HeightRequest = blockTextSize,
							WidthRequest = blockTextSize,
							Color = ConstantValue.BG_WHITE,
							CornerRadius = blockTextSize * 0.5,
						};

						// The number is 1-based and continues across rows, so row 1 column 0 shows
						// 10.
						var block_number = new Label () {
							Text = (i * everyRowCount + j + 1) + string.Empty,
							FontSize = ConstantValue.SIZE_MEDIUM,
							XAlign = TextAlignment.Center,
							YAlign = TextAlignment.Center,
							TextColor = item.BgColor
						};

						// Width and Height here are the page's own properties; the constraints
						// below fix the label's actual bounds.
						var block_text = new Label {
							Text = item.BlockText,
							WidthRequest = Width,
							HeightRequest = Height,
							XAlign = TextAlignment.Center,
							YAlign = TextAlignment.Center,
							FontSize = ConstantValue.SIZE_MEDIUM,
							TextColor = ConstantValue.TEXT_WHITE
						};

						block_layout.Children.Add (
							block_bg, 
							Constraint.Constant (0), 
							Constraint.Constant (0), 
							Constraint.Constant (blockSize), 
							Constraint.Constant (blockSize)
						);

						block_layout.Children.Add (
							block2, 
							Constraint.Constant (3), 
							Constraint.Constant (3), 
							Constraint.Constant (blockTextSize), 
							Constraint.Constant (blockTextSize)
						);

						block_layout.Children.Add (
							block_number, 
							Constraint.Constant (3), 
							Constraint.Constant (3), 
							Constraint.Constant (blockTextSize), 
							Constraint.Constant (blockTextSize)
						);

						// The text starts 18 down (0.3 of 60) and is 40 high, ending at 58 inside
						// the 60 block, below the number circle.
						block_layout.Children.Add (
							block_text, 
							Constraint.Constant (0), 
							Constraint.Constant (blockSize * 0.3), 
							Constraint.Constant (blockSize), 
							Constraint.Constant (40)
						);

						type_stack.Children.Add (block_layout);
					}
				}
				stack_layout.Children.Add (type_stack);
			}

			return stack_layout;
		}


		/// <summary>
		/// Builds the left column: the finish rate with its progress bar and counts, a detail
		/// button, a ring chart of fail, distinction and pass counts with the pass rate in its
		/// centre, and three labelled bars.
		/// </summary>
		View BuildLeftBarChart ()
		{
			// The pie is a square a quarter of the screen wide and the centre disc a tenth; on a
			// 1024 screen that is 256 and 102.4, which puts the disc at an offset of (256 - 102.4)
			// / 2 = 76.8.
			var width = Utility.ScreenWidth * 0.25;
			var thirdWidth = Utility.ScreenWidth * 0.1;

			var outter_layout = new StackLayout {
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				Spacing = ConstantValue.CONTROL_SPACING,
				BackgroundColor = ConstantValue.BG_LIGHT_GRAY
			};

			var gridLayout = new Grid () {
				HeightRequest = 80,
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			gridLayout.RowDefinitions.Add (new RowDefinition {
				Height = new GridLength (2, GridUnitType.Star)
			});
			gridLayout.RowDefinitions.Add (new RowDefinition {
				Height = new GridLength (1, GridUnitType.Star)
			});
			gridLayout.RowDefinitions.Add (new RowDefinition {
				Height = new GridLength (1, GridUnitType.Star)
			});

			var label_finishRate = new Label () {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
				Text = string.Format ("完成率：{0}%", _viewmodel.FinishedRate),
				TextColor = ConstantValue.TEXT_GREEN,
				FontSize = ConstantValue.SIZE_LARGE,
			};

			gridLayout.Children.Add (label_finishRate, 0, 0);

			// A fixed 200-wide orange track; the green bar added to the same cell afterwards is
			// drawn over it, so the green part shows FinishedLength against the track.
			var bar_left = new BoxView {
				BackgroundColor = ConstantValue.TEXT_ORANGE,
				HeightRequest = 15,
				WidthRequest = 200,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
			};

			var bar_completed = new BoxView {
				BackgroundColor = ConstantValue.BLOCK_GREEN,
				HeightRequest = 15,
				WidthRequest = _viewmodel.FinishedLength,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
			};

			gridLayout.Children.Add (bar_left, 0, 1);
			gridLayout.Children.Add (bar_completed, 0, 1);

			var label_desc = new Label () {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand,
				Text = string.Format ("完成数量{0},总数量{1}.", _viewmodel.TotalFinishNum, _viewmodel.TolNum),
				TextColor = ConstantValue.TEXT_GRAY,
				FontSize = ConstantValue.SIZE_MEDIUM,
			};

			gridLayout.Children.Add (label_desc, 0, 2);

			var detail_button = new Button {
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Text = "查看详情",
				BackgroundColor = ConstantValue.THEME_COLOR,
				TextColor = ConstantValue.TEXT_WHITE,
				WidthRequest = ConstantValue.BUTTON_WIDTH,
				HeightRequest = ConstantValue.BUTTON_HEIGHT,
			};

			var barChart_layout = new RelativeLayout {
                HorizontalOptions = LayoutOptions.Center,
                Padding = 0,
			};

			//Chart
			var graph = new PlotModel ();
			// A full 360-degree pie with null label formats, so it shows no slice labels and no
			// gaps between slices.
			var series = new PieSeries {
				StrokeThickness = 0.0,
				AngleSpan = 360,
				StartAngle = 0,
				ExplodedDistance = 0.1,
				InsideLabelFormat = null,
				OutsideLabelFormat = null,
			};

			// OxyPlot sizes each slice by its share of the three counts. Colours are built from
			// RGB constants through Convert.ToByte, which throws if a constant is outside 0–255.
			series.Slices.Add (new PieSlice (ConstantValue.LABEL_EXAM_FAIL, _viewmodel.BjgNum) {
				IsExploded = false,
				Fill = OxyColor.FromRgb (
					Convert.ToByte (ConstantValue.TEXT_THEME_R), 
					Convert.ToByte (ConstantValue.TEXT_THEME_G), 
					Convert.ToByte (ConstantValue.TEXT_THEME_B)),
			});

			series.Slices.Add (new PieSlice (ConstantValue.LABEL_EXAM_DISTINCTION, _viewmodel.YxNum) {
				IsExploded = false,
				Fill = OxyColor.FromRgb (
					Convert.ToByte (ConstantValue.TEXT_THEME_GREEN_R), 
					Convert.ToByte (ConstantValue.TEXT_THEME_GREEN_G), 
					Convert.ToByte (ConstantValue.TEXT_THEME_GREEN_B)),
			});

			series.Slices.Add (new PieSlice (ConstantValue.LABEL_EXAM_PASS, _viewmodel.JgNum) {
				IsExploded = false,
				Fill = OxyColor.FromRgb (
					Convert.ToByte (ConstantValue.TEXT_THEME_BLUE_R), 
					Convert.ToByte (ConstantValue.TEXT_THEME_BLUE_G), 
					Convert.ToByte (ConstantValue.TEXT_THEME_BLUE_B)),
			});

			graph.Series.Add (series);

			var barChart = new PlotView {
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Model = graph,
				BackgroundColor = ConstantValue.BG_LIGHT_GRAY,
			};

			barChart_layout.Children.Add (barChart,
				Constraint.Constant (0),
				Constraint.Constant (0),
				Constraint.Constant (width),
				Constraint.Constant (width)
			);
			// A disc in the background colour covers the centre of the pie and turns it into a
			// ring.
			barChart_layout.Children.Add (
				new LocalRoundedBoxView {
					HeightRequest = thirdWidth,
					WidthRequest = thirdWidth,
					Color = ConstantValue.BG_LIGHT_GRAY,
					CornerRadius = thirdWidth * 0.5,
				},  
				Constraint.Constant ((width - thirdWidth) * 0.5), 
				Constraint.Constant ((width - thirdWidth) * 0.5), 
				Constraint.Constant (thirdWidth), 
				Constraint.Constant (thirdWidth)
			);

			var themeRate = new Label {
				TextColor = ConstantValue.TEXT_GREEN,
				FontSize = ConstantValue.SIZE_LARGE,
				XAlign = TextAlignment.Center,
				YAlign = TextAlignment.Start,
				HeightRequest = thirdWidth * 0.5,
				Text = string.Format ("{0}%", _viewmodel.PassedRate)
			};

			// Added last so the pass-percentage caption and PassedRate sit on top of the disc, in
			// the same square.
			barChart_layout.Children.Add (new StackLayout {
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Orientation = StackOrientation.Vertical,
				Spacing = 0,
				Children = {
					new Label {
						Text = ConstantValue.LABEL_PASS_PERCENTAGE,
						TextColor = ConstantValue.TEXT_GREEN,
						FontSize = ConstantValue.SIZE_LARGE,
						XAlign = TextAlignment.Center,
						YAlign = TextAlignment.End,
						HeightRequest = thirdWidth * 0.5,
					},
					themeRate
				}
			}, Constraint.Constant ((width - thirdWidth) * 0.5), 
				Constraint.Constant ((width - thirdWidth) * 0.5), 
				Constraint.Constant (thirdWidth), 
				Constraint.Constant (thirdWidth)
			);

			// Each bar's width comes directly from a length the view model supplies.
			var bar_excellent = new BoxView {
				BackgroundColor = ConstantValue.BLOCK_GREEN,
				HeightRequest = 15,
				WidthRequest = _viewmodel.ExcellentLength,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
			};
			var bar_pass = new BoxView {
				BackgroundColor = ConstantValue.THEME_COLOR,
				HeightRequest = 15,
				WidthRequest = _viewmodel.PassLength,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
			};
			var bar_notpass = new BoxView {
				BackgroundColor = ConstantValue.TEXT_ORANGE,
				HeightRequest = 15,
				WidthRequest = _viewmodel.NotPassLength,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
			};

			var barChart_grid = new Grid {
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
			};
			barChart_grid.RowDefinitions.Add (new RowDefinition {
				Height = new GridLength (2, GridUnitType.Star)
			});
			barChart_grid.RowDefinitions.Add (new RowDefinition {
				Height = new GridLength (1, GridUnitType.Star)
			});
			barChart_grid.RowDefinitions.Add (new RowDefinition {
				Height = new GridLength (1, GridUnitType.Star)
			});
			barChart_grid.RowDefinitions.Add (new RowDefinition {
				Height = new GridLength (1, GridUnitType.Star)
			});

			barChart_grid.ColumnDefinitions.Add (new ColumnDefinition {
				Width = new GridLength (3, GridUnitType.Star)
			});
			// The 3:7 columns put the right-aligned names on the left and the bars on the right,
			// in rows 1–3.
			barChart_grid.ColumnDefinitions.Add (new ColumnDefinition {
				Width = new GridLength (7, GridUnitType.Star)
			});

			var label_title = new Label () {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand,
				Text = "本次考试成绩统计",
				TextColor = ConstantValue.TEXT_GRAY,
				FontSize = ConstantValue.SIZE_LARGE,
				XAlign = TextAlignment.Center,
			};

			barChart_grid.Children.Add (label_title, 0, 0);
			// The title spans both columns of row 0.
			Grid.SetColumnSpan (label_title, 2);

			barChart_grid.Children.Add (new Label {
				Text = "优秀",
				TextColor = ConstantValue.BLOCK_GREEN,
				FontSize = ConstantValue.SIZE_MEDIUM,
				XAlign = TextAlignment.End,
			}, 0, 1);

			barChart_grid.Children.Add (bar_excellent, 1, 1);

			barChart_grid.Children.Add (new Label {
				Text = "及格",
				TextColor = ConstantValue.THEME_COLOR,
				FontSize = ConstantValue.SIZE_MEDIUM,
				XAlign = TextAlignment.End,
			}, 0, 2);

			barChart_grid.Children.Add (bar_pass, 1, 2);

			barChart_grid.Children.Add (new Label {
				Text = "不及格",
				TextColor = ConstantValue.TEXT_ORANGE,
				FontSize = ConstantValue.SIZE_MEDIUM,
				XAlign = TextAlignment.End,
			}, 0, 3);

			barChart_grid.Children.Add (bar_notpass, 1, 3);

			// Order from top to bottom: the finish summary, the button, the ring chart, then the
			// bars.
			outter_layout.Children.Add (gridLayout);
			outter_layout.Children.Add (detail_button);
			outter_layout.Children.Add (barChart_layout);
			outter_layout.Children.Add (barChart_grid);

			return outter_layout;
		}

		/// <summary>
		/// Runs once on the main thread after the first load; it fills the strip and adds the chart
		/// at index 0 and the list at index 1, which the tap handler later removes and replaces.
		/// </summary>
		void InitList ()
		{
			scroll_top.Content = 
				BuildTop ();

			grid.Children.Add (
				BuildLeftBarChart (), 0, 0);

			grid.Children.Add (
				BuildRightDetailListView (), 1, 0);
		}
	}
}
