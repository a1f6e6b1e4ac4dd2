/*
 * Builds a page where the user picks classes, or groups, to publish an exam to, and records the
 * picks in the view model's PublishExam object. The constructor resolves the view model, stores
 * the parsed exam id and binds the page. InitializeComponents then loads the data in the
 * background and, on the main thread, fills a three-row grid with a class/group segment control, a
 * tile grid, and a bottom bar holding a selection count label and a publish button. Each tile
 * toggles its id in SelectedClasses or SelectedGroups and rewrites the count label, so the bottom
 * bar must exist before any tile is built. Switching segments swaps the tile grid and bottom bar
 * and starts the matching selection list over as empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using BrireRel.ViewModels;
using BrireRel.Helpers;
using System.Threading.Tasks;
using Refractored.Xam.Settings;
using BrireRel.Model;

using XLabs.Forms.Controls;
using Autofac;
using ImageCircle.Forms.Plugin.Abstractions;
using BrireRel.CustomControls;

namespace BrireRel.Pages
{
    public class PublishExamPage : BaseContentPage
    {
        /// <summary>
        /// Outer layout with three star rows in ratio 1:8:2. Its children stay in the order top
        /// bar, bottom bar, tile grid, and the segment handler relies on that order when it removes
        /// children by index.
        /// </summary>
        private Grid grid;

        private Button btn_publish;
        /// <summary>
        /// BuildBottomLayout replaces this field on every call. Tap handlers read the field when
        /// they fire, not when they are built, so they write to the most recently created label.
        /// </summary>
        private Label lbl_selected_num;

        /// <summary>
        /// Resolved in the constructor and also set as the BindingContext, so the publish button's
        /// bindings resolve against this instance.
        /// </summary>
        private PublishExamViewModel _viewmodel;

        /// <summary>
        /// Kept as a field so it outlives BuildTopLayout. The top bar is built once and is not
        /// rebuilt when the segment changes.
        /// </summary>
        private SegmentControl segment;

        public PublishExamPage(string examId)
        {
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                // Passes the page's Navigation to the view model's constructor as a named
                // parameter.
                _viewmodel = AppContainer.Container.Resolve<PublishExamViewModel>(new NamedParameter(ConstantValue.PARAMETER_NAVIGATION, Navigation));
            }

            // The exam id arrives as text. int.Parse throws FormatException for non-numeric text
            // and ArgumentNullException for null, before any UI is built.
            this._viewmodel.PublishExam.ExamId = int.Parse(examId);
            this.BindingContext = _viewmodel;
            InitializeNavbar(ConstantValue.LABEL_MY_CLASS);
            InitializeComponents();
        }

        private void InitializeComponents()
        {
            this.grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,

                BackgroundColor = ConstantValue.BG_WHITE,
                RowSpacing = ConstantValue.PADDING_VALUE,
                ColumnSpacing = ConstantValue.PADDING_VALUE,
                Padding = ConstantValue.PADDING_VALUE,

            };
            // Rows 0, 1 and 2 get 1/11, 8/11 and 2/11 of the height left after padding and
            // spacing. For example, 1100 units left gives 100, 800 and 200.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });


            // Loading runs off the UI thread, and the grid stays empty until LoadPublishExam
            // completes. The child views are then added through BeginInvokeOnMainThread, because
            // Xamarin.Forms views are changed on the main thread.
            Task.Factory.StartNew(async () =>
            {
                await this._viewmodel.LoadPublishExam();

                Device.BeginInvokeOnMainThread(() =>
                {
                    //控件里添加内容
                    grid.Children.Add(BuildTopLayout(), 0, 0);
                    // The bottom layout is added before the class list on purpose:
                    // BuildBottomLayout creates lbl_selected_num, and every CreateClassBlock call
                    // writes to it. This order also fixes the child indexes as top 0, bottom 1,
                    // list 2.
                    grid.Children.Add(BuildBottomLayout(), 0, 2);
                    grid.Children.Add(BuildClassListView(), 0, 1);
                });

            });

            // The grid starts 1.1 nav bar heights from the top, and its height is the parent
            // height less that same offset, so it fills exactly the space below that band.
            _page_layout.Children.Add(grid
                , Constraint.Constant(0)
                , Constraint.Constant(ConstantValue.NAV_BAR_HEIGHT * 1.1)
                , Constraint.RelativeToParent((parent) => { return parent.Width; }) //获取父控件的宽度
                , Constraint.RelativeToParent((parent) => { return parent.Height - ConstantValue.NAV_BAR_HEIGHT * 1.1; }) //获取父控件的高度
            );

            this._page_layout.BackgroundColor = ConstantValue.BG_WHITE;

            this.Content = _page_layout;
        }

        Layout<View> BuildTopLayout()
        {
            // Segment 0 is classes and segment 1 is groups. The handler below matches on these
            // indexes, so adding the segments in another order would swap their meaning.
            this.segment = new SegmentControl
            {
                HeightRequest = ConstantValue.ENTRY_HEIGHT * 1.25,
                WidthRequest = ConstantValue.ENTRY_WIDTH,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            this.segment.AddSegment(ConstantValue.LABEL_SEGMENT_CLASS);
            this.segment.AddSegment(ConstantValue.LABEL_SEGMENT_GROUP);

            this.segment.SelectedSegment = 0;
            this.segment.TintColor = ConstantValue.THEME_COLOR;

            // e is the newly selected segment index. Each branch sets the selection mode and
            // resets the matching id list, so the list agrees with the freshly built, unselected
            // tiles. It then rebuilds the bottom bar and the tile grid.
            this.segment.SelectedSegmentChanged += (s, e) =>
            {
                if (e == 0)
                {
                    // when class segment was selected
                    _viewmodel.PublishExam.IsClassPublish = true;
                    this._viewmodel.PublishExam.SelectedClasses = new List<int>();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Index 2 is removed before index 1 so the first removal does not shift
                        // the second. Re-adding the bottom bar and then the list restores the
                        // order top, bottom, list for the next switch.
                        grid.Children.RemoveAt(2);
                        grid.Children.RemoveAt(1);
                        grid.Children.Add(BuildBottomLayout(), 0, 2);
                        grid.Children.Add(BuildClassListView(), 0, 1);
                    });
                }
                else if (e == 1)
                {
                    // when group segment was selected
                    _viewmodel.PublishExam.IsClassPublish = false;

                    this._viewmodel.PublishExam.SelectedGroups = new List<int>();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        grid.Children.RemoveAt(2);
                        grid.Children.RemoveAt(1);
                        grid.Children.Add(BuildBottomLayout(), 0, 2);
                        grid.Children.Add(BuildGroupListView(), 0, 1);
                    });

                }
            };

            // Class publishing is the starting mode, matching SelectedSegment = 0 set above.
            _viewmodel.PublishExam.IsClassPublish = true;

            var toptLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            toptLayout.Children.Add(this.segment);

            return toptLayout;
        }

        Layout<View> BuildClassListView()
        {
            var layout_main = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            var class_grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,

                BackgroundColor = ConstantValue.BG_WHITE,
                RowSpacing = ConstantValue.PADDING_VALUE,
                ColumnSpacing = ConstantValue.PADDING_VALUE,
                Padding = ConstantValue.PADDING_VALUE,
            };


            // AllClassCount bounds the loop below, which indexes ClassArray, so it must not exceed
            // the number of entries in ClassList.
            int allClassCount = this._viewmodel.AllClassCount;
            // ToArray takes a snapshot of ClassList at build time. Later changes to the list do
            // not reach tiles that are already built.
            TeacherClass[] ClassArray = this._viewmodel.PublishExam.ClassList.ToArray();

            class_grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            class_grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            class_grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            class_grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The row count comes from the view model's ClassRowCount rather than from
            // allClassCount. Each row has a fixed height scaled by the screen height ratio.
            for (int i = 0; i < this._viewmodel.ClassRowCount; ++i)
            {
                class_grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(ConstantValue.MYCLASS_BLOCK_OPTION_HEIGHT * Utility.ScreenHeightRatio, GridUnitType.Absolute)
                });
            }
            int current_row = 0;
            int current_column = 0;
            for (int i = 0; i < allClassCount; ++i)
            {
                // Tiles fill four per row, left to right: tile i goes to row floor(i / 4) and
                // column i % 4, since the conditional yields i % 4 in both branches. For i = 6
                // that is row 1, column 2.
                current_row = (int)Math.Floor((double)i / 4);
                current_column = (i % 4 == 0) ? 0 : i % 4;
                class_grid.Children.Add(this.CreateClassBlock(ClassArray[i]), current_column, current_row);
            }

            layout_main.Children.Add(class_grid);

            return layout_main;
        }
        Layout<View> BuildGroupListView()
        {
            var layout_main = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            var class_grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,

                BackgroundColor = ConstantValue.BG_WHITE,
                RowSpacing = ConstantValue.PADDING_VALUE,
                ColumnSpacing = ConstantValue.PADDING_VALUE,
                Padding = ConstantValue.PADDING_VALUE,
            };


            // Same layout as BuildClassListView, but fed from the view model's AllGroupCount and
            // GroupList. The local names keep the class wording.
            int allClassCount = this._viewmodel.AllGroupCount;
            Group[] ClassArray = this._viewmodel.GroupList.ToArray();

            class_grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            class_grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            class_grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            class_grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The group grid takes its row count from the group count, four tiles a row.
            for (int i = 0; i < Math.Ceiling(allClassCount / 4d); ++i)
            {
                // With 9 groups, Math.Ceiling(9 / 4d) gives 3 rows, while 8 groups give exactly 2.
                // Zero groups add no rows and no tiles.
                class_grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(ConstantValue.MYCLASS_BLOCK_OPTION_HEIGHT * Utility.ScreenHeightRatio, GridUnitType.Absolute)
                });
            }
            int current_row = 0;
            int current_column = 0;
            for (int i = 0; i < allClassCount; ++i)
            {
                // The tenth group, i = 9, lands at row 2, column 1.
                current_row = (int)Math.Floor((double)i / 4);
                current_column = (i % 4 == 0) ? 0 : i % 4;
                class_grid.Children.Add(this.CreateGroupBlock(ClassArray[i]), current_column, current_row);
            }

            layout_main.Children.Add(class_grid);

            return layout_main;
        }

        /// <summary>
        /// Builds one selectable class tile: a round selection marker stacked above a light-gray
        /// card. The card's left three quarters hold the class name in the top 60% and the class
        /// number in the bottom 40%. The right quarter is a theme-colored column with a person icon
        /// above the student count.
        /// </summary>
        View CreateClassBlock(TeacherClass tClass)
        {
            var image_dot = new CircleImage
            {
                BorderColor = ConstantValue.BORDER_GRAY,
                BorderThickness = ConstantValue.BORDER_SIZE_THIN,

                HeightRequest = 20 * Utility.ScreenHeightRatio,
                WidthRequest = 20 * Utility.ScreenHeightRatio,
                Aspect = Aspect.AspectFill,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Source = "Images/circle_gray"
            };

            var outter_layout = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = ConstantValue.MYCLASS_BLOCK_HEIGHT,
                Padding = 0,
                BackgroundColor = ConstantValue.BG_LIGHT_GRAY
            };

            Label lbl_classname = new Label
            {
                Text = tClass.ClassName,
                FontSize = ConstantValue.SIZE_LARGE,
                YAlign = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                TextColor = ConstantValue.TEXT_DARK_GRAY
            };
            Label lbl_classNo = new Label
            {
                Text = ConstantValue.LABEL_CLASS_NO + tClass.ClassId.ToString(),
                FontSize = ConstantValue.SIZE_MEDIUM,
                TextColor = ConstantValue.TEXT_GRAY,
                VerticalOptions = LayoutOptions.StartAndExpand,
                YAlign = TextAlignment.Start
            };
            Label student_num = new Label
            {
                Text = tClass.StudentCount.ToString(),
                FontSize = ConstantValue.SIZE_LARGE,
                TextColor = ConstantValue.TEXT_WHITE,
                XAlign = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Start,

            };
            Label message_num = new Label
            {
                Text = tClass.MessageCount.ToString(),
                FontSize = ConstantValue.SIZE_SMALL,
                TextColor = ConstantValue.TEXT_WHITE,
                WidthRequest = ConstantValue.ICON_HEIGHT,
                HeightRequest = ConstantValue.ICON_HEIGHT,
                XAlign = TextAlignment.Center,
                YAlign = TextAlignment.Center,
            };


            // Message badge: a circle of ICON_HEIGHT diameter, with a corner radius of half that
            // size so it renders round.
            LocalRoundedBoxView message_circle = new LocalRoundedBoxView
            {
                WidthRequest = ConstantValue.ICON_HEIGHT,
                HeightRequest = ConstantValue.ICON_HEIGHT,
                CornerRadius = ConstantValue.ICON_HEIGHT * 0.5,
                BackgroundColor = ConstantValue.TEXT_ORANGE
            };

            Image person_icon = new Image
            {
                Source = "Images/icon_group",
                Aspect = Aspect.AspectFit,
                WidthRequest = ConstantValue.ICON_HEIGHT * 1.5,
                HeightRequest = ConstantValue.ICON_HEIGHT * 1.5,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End
            };

            // The right column's rows split 3:2, icon above count; on a 100-unit-tall card that is
            // 60 and 40 units.
            Grid grid_num = new Grid
            {
                BackgroundColor = ConstantValue.THEME_COLOR
            };
            grid_num.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
            grid_num.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            grid_num.Children.Add(person_icon, 0, 0);
            grid_num.Children.Add(student_num, 0, 1);

            outter_layout.Children.Add(lbl_classname
              , Constraint.Constant(ConstantValue.PADDING_VALUE)
              , Constraint.Constant(0)
              , Constraint.RelativeToParent((parent) => { return parent.Width * 0.75; })
              , Constraint.RelativeToParent((parent) => { return parent.Height * 0.6; })
            );


            // The class number starts where the name's box ends, at 60% of the card height, and
            // takes the remaining 40%.
            outter_layout.Children.Add(lbl_classNo
                , Constraint.Constant(ConstantValue.PADDING_VALUE)
                , Constraint.RelativeToParent((parent) => { return parent.Height * 0.6; })
                , Constraint.RelativeToParent((parent) => { return parent.Width * 0.75; })
                , Constraint.RelativeToParent((parent) => { return parent.Height * 0.4; })
            );


            outter_layout.Children.Add(grid_num
              , Constraint.RelativeToParent((parent) => { return parent.Width * 0.75; })
              , Constraint.Constant(0)
              , Constraint.RelativeToParent((parent) => { return parent.Width * 0.25; })
              , Constraint.RelativeToParent((parent) => { return parent.Height; }) //获取父控件的高度
            );

            // Only a positive MessageCount adds the badge. A zero or negative count leaves the
            // card without it.
            if (tClass.MessageCount > 0)
            {
                // Circle and number share the same box at the card's top-right corner, lifted by
                // half the icon height so the badge straddles the top edge. The number is added
                // second so it draws over the circle.
                outter_layout.Children.Add(message_circle
                  , Constraint.RelativeToParent((parent) => { return parent.Width - ConstantValue.ICON_HEIGHT; })
                  , Constraint.Constant(0 - ConstantValue.ICON_HEIGHT * 0.5)
                  , Constraint.Constant(ConstantValue.ICON_HEIGHT)
                  , Constraint.Constant(ConstantValue.ICON_HEIGHT)
                );
              outter_layout.Children.Add(message_num
              , Constraint.RelativeToParent((parent) => { return parent.Width - ConstantValue.ICON_HEIGHT; })
              , Constraint.Constant(0 - ConstantValue.ICON_HEIGHT * 0.5)
              , Constraint.Constant(ConstantValue.ICON_HEIGHT)
              , Constraint.Constant(ConstantValue.ICON_HEIGHT)
          );
            }

            var final_stacklayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = ConstantValue.CONTROL_SPACING
            };

            final_stacklayout.Children.Add(image_dot);
            final_stacklayout.Children.Add(outter_layout);


            // Tapping anywhere on the tile toggles its ClassId. The list is created on first use
            // if it is null. An id already present is removed and the marker turns gray again;
            // otherwise the id is added and the marker shows the green tick. Because Contains is
            // checked first, a tap cannot add an id that is already in the list.
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (object sender, EventArgs e) =>
            {
                if (this._viewmodel.PublishExam.SelectedClasses == null)
                {
                    this._viewmodel.PublishExam.SelectedClasses = new List<int>();
                }
                if (this._viewmodel.PublishExam.SelectedClasses.Contains(tClass.ClassId))
                {
                    this._viewmodel.PublishExam.SelectedClasses.Remove(tClass.ClassId);
                    image_dot.Source = "Images/circle_gray";
                    image_dot.BorderThickness = ConstantValue.BORDER_SIZE_THIN;
                }
                else
                {
                    this._viewmodel.PublishExam.SelectedClasses.Add(tClass.ClassId);
                    image_dot.Source = "Images/icon_correct_green";
                    image_dot.BorderThickness = 0;
                }
                // The label shows the list's count: tapping three different tiles and then one of
                // them again shows 2.
                this.lbl_selected_num.Text = string.Format(ConstantValue.LABEL_FORMAT_TEXT_SELECTED_CLASS, this._viewmodel.PublishExam.SelectedClasses.Count);
            };
            final_stacklayout.GestureRecognizers.Add(tapGestureRecognizer);

            // Every tile built resets the label to zero selected, which matches the fresh list the
            // segment handler installs. This needs lbl_selected_num to exist already. With no
            // classes, no tile runs this line, and the label keeps the empty text set in
            // BuildBottomLayout.
            this.lbl_selected_num.Text = string.Format(ConstantValue.LABEL_FORMAT_TEXT_SELECTED_CLASS, 0);
            return final_stacklayout;
        }
        /// <summary>
        /// Builds a group tile the same way as a class tile, but the card shows the group's class
        /// name at the top, the group name from 30% of the height, and the class number from 70%.
        /// The right column shows MemberCount, and there is no message badge.
        /// </summary>
        View CreateGroupBlock(Group tGroup)
        {
            var image_dot = new CircleImage
            {
                BorderColor = ConstantValue.BORDER_GRAY,
                BorderThickness = ConstantValue.BORDER_SIZE_THIN,

                HeightRequest = 20 * Utility.ScreenHeightRatio,
                WidthRequest = 20 * Utility.ScreenHeightRatio,
                Aspect = Aspect.AspectFill,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Source = "Images/circle_gray"
            };

            var outter_layout = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = ConstantValue.MYCLASS_BLOCK_HEIGHT,
                Padding = 0,
                BackgroundColor = ConstantValue.BG_LIGHT_GRAY
            };

            Label lbl_classname = new Label
            {
                Text = tGroup.ClassName,
                FontSize = ConstantValue.SIZE_LARGE,
                YAlign = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                TextColor = ConstantValue.TEXT_DARK_GRAY
            };
            Label lbl_classNo = new Label
            {
                Text = ConstantValue.LABEL_CLASS_NO + tGroup.ClassId.ToString(),
                FontSize = ConstantValue.SIZE_MEDIUM,
                TextColor = ConstantValue.TEXT_GRAY,
                VerticalOptions = LayoutOptions.StartAndExpand,
                YAlign = TextAlignment.Start
            };
            Label student_num = new Label
            {
                Text = tGroup.MemberCount.ToString(),
                FontSize = ConstantValue.SIZE_LARGE,
                TextColor = ConstantValue.TEXT_WHITE,
                XAlign = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Start,

            };

            Label lblGroupName = new Label()
            {
                Text = tGroup.GroupName,
                FontSize = ConstantValue.SIZE_MEDIUM,
                YAlign = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                TextColor = ConstantValue.TEXT_DARK_GRAY
            };


            Image person_icon = new Image
            {
                Source = "Images/icon_group",
                Aspect = Aspect.AspectFit,
                WidthRequest = ConstantValue.ICON_HEIGHT * 1.5,
                HeightRequest = ConstantValue.ICON_HEIGHT * 1.5,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End
            };



            Grid grid_num = new Grid
            {
                BackgroundColor = ConstantValue.THEME_COLOR
            };
            grid_num.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
            grid_num.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            grid_num.Children.Add(person_icon, 0, 0);
            grid_num.Children.Add(student_num, 0, 1);

            outter_layout.Children.Add(lbl_classname
              , Constraint.Constant(ConstantValue.PADDING_VALUE)
              , Constraint.Constant(0)
              , Constraint.RelativeToParent((parent) => { return parent.Width * 0.75; })
              , Constraint.RelativeToParent((parent) => { return parent.Height * 0.6; })
            );


            outter_layout.Children.Add(lblGroupName
                , Constraint.Constant(ConstantValue.PADDING_VALUE)
                , Constraint.RelativeToParent((parent) => { return parent.Height * 0.3; })
                , Constraint.RelativeToParent((parent) => { return parent.Width * 0.75; })
                , Constraint.RelativeToParent((parent) => { return parent.Height * 0.5; })
            );

            outter_layout.Children.Add(lbl_classNo
                , Constraint.Constant(ConstantValue.PADDING_VALUE)
                , Constraint.RelativeToParent((parent) => { return parent.Height * 0.7; })
                , Constraint.RelativeToParent((parent) => { return parent.Width * 0.75; })
                , Constraint.RelativeToParent((parent) => { return parent.Height * 0.4; })
            );


            outter_layout.Children.Add(grid_num
              , Constraint.RelativeToParent((parent) => { return parent.Width * 0.75; })
              , Constraint.Constant(0)
              , Constraint.RelativeToParent((parent) => { return parent.Width * 0.25; })
              , Constraint.RelativeToParent((parent) => { return parent.Height; }) //获取父控件的高度
            );

            var final_stacklayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = ConstantValue.CONTROL_SPACING
            };

            final_stacklayout.Children.Add(image_dot);
            final_stacklayout.Children.Add(outter_layout);


            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            // Toggles GroupId, not ClassId, in SelectedGroups. It uses the same lazy list creation
            // and duplicate guard as the class tile, and writes the count with the group format
            // string.
            tapGestureRecognizer.Tapped += (object sender, EventArgs e) =>
            {
                if (this._viewmodel.PublishExam.SelectedGroups == null)
                {
                    this._viewmodel.PublishExam.SelectedGroups = new List<int>();
                }
                if (this._viewmodel.PublishExam.SelectedGroups.Contains(tGroup.GroupId))
                {
                    this._viewmodel.PublishExam.SelectedGroups.Remove(tGroup.GroupId);
                    image_dot.Source = "Images/circle_gray";
                    image_dot.BorderThickness = ConstantValue.BORDER_SIZE_THIN;
                }
                else
                {
                    this._viewmodel.PublishExam.SelectedGroups.Add(tGroup.GroupId);
                    image_dot.Source = "Images/icon_correct_green";
                    image_dot.BorderThickness = 0;
                }
                this.lbl_selected_num.Text = string.Format(ConstantValue.LABEL_FORMAT_TEXT_SELECTED_GROUP, this._viewmodel.PublishExam.SelectedGroups.Count);
            };
            final_stacklayout.GestureRecognizers.Add(tapGestureRecognizer);

            // As with class tiles, building a group tile resets the label to zero groups selected.
            // The label is not updated when no groups exist.
            this.lbl_selected_num.Text = string.Format(ConstantValue.LABEL_FORMAT_TEXT_SELECTED_GROUP, 0);
            return final_stacklayout;
        }

        /// <summary>
        /// Builds the bottom bar: the selection count label, a screen-wide line one unit thick, and
        /// the publish button. A new label replaces the field on every call, so callers build this
        /// before the tiles that write to it.
        /// </summary>
        StackLayout BuildBottomLayout()
        {
            var main_layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = ConstantValue.PADDING_VALUE,
                HorizontalOptions = LayoutOptions.Center
            };

            this.lbl_selected_num = new Label
            {
                Text = string.Empty,
                HorizontalOptions = LayoutOptions.Center
            };

            main_layout.Children.Add(this.lbl_selected_num);
            main_layout.Children.Add(Utility.DrawLine(ConstantValue.GRAY_LINE, Utility.ScreenWidth, 1));

            this.btn_publish = new Button
            {
                Style = (Style)Application.Current.Resources[ConstantValue.THEME_BUTTON_STYLE],
                WidthRequest = ConstantValue.BUTTON_WIDTH,
                HeightRequest = ConstantValue.BUTTON_HEIGHT,
                TextColor = ConstantValue.TEXT_WHITE,
                FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = ConstantValue.LABEL_CONFIRM_PUBLISH
            };
            // Command and IsEnabled bind by property name to the page's BindingContext, which is
            // the view model. So the publish action and whether the button is enabled both come
            // from the view model, not from this page.
            this.btn_publish.SetBinding(Button.CommandProperty, PublishExamViewModel.PublishCommandPropertyName);
            this.btn_publish.SetBinding(Button.IsEnabledProperty, PublishExamViewModel.IsPublishEnablePropertyName);

            main_layout.Children.Add(btn_publish);
            return main_layout;
        }
    }
}
