/*
 * Builds one fixed-height, white list row for an exam item from bound properties: a date badge,
 * the name and weekday, a status label, a score and an arrow. Two hidden labels hold the item's Id
 * and ExamType. A tap briefly highlights the row. It then broadcasts the Id, the ExamType and the
 * shown status text through MessagingCenter. The EnableTap flag makes taps that arrive while the
 * highlight delay is running do nothing.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using BrireRel.Helpers;
using BrireRel.CustomControls.CustomConverter;

namespace BrireRel.CustomControls
{
    public class ExamListCell : ViewCell
    {
        /// <summary>
        /// Backing field starts false. The constructor turns it on, and the tap handler switches it
        /// off and back on around its await.
        /// </summary>
        private bool _enableTap = false;
        public bool EnableTap {
            get { return _enableTap;}
            // The change notification is raised only when the value actually changes, so setting
            // the same value again is a no-op.
            set
            {
                if (_enableTap == value) return;
                _enableTap = value;
                OnPropertyChanged("EnableTap");
            }
        }

        /// <summary>
        /// Width and height of the date badge background. The month and day labels are given a
        /// hard-coded width of 40 so they centre over it.
        /// </summary>
        private const int ICON_SIZE = 40;

        public ExamListCell()
        {
            EnableTap = true;
            Height = ConstantValue.LIST_VIEW_CELL_HEIGHT;

            var examName = new Label{VerticalOptions = LayoutOptions.End,  TextColor = ConstantValue.TEXT_DARK_GRAY, FontSize = ConstantValue.SIZE_EXTRA_MEDIUM};
            var examWeekday = new Label {VerticalOptions = LayoutOptions.Start, TextColor = ConstantValue.TEXT_GRAY, FontSize = ConstantValue.SIZE_MEDIUM};
            Label examAction, processValue;
            Label monthValue, dayValue, examType, examId;
            Image icon, clock, arrow;

            examAction = new Label { VerticalOptions = LayoutOptions.Center, TextColor = ConstantValue.TEXT_GRAY, HorizontalOptions = LayoutOptions.EndAndExpand, FontSize = ConstantValue.SIZE_MEDIUM };
            processValue = new Label { VerticalOptions = LayoutOptions.Center, TextColor = ConstantValue.TEXT_GREEN, HorizontalOptions = LayoutOptions.EndAndExpand, FontSize = ConstantValue.SIZE_MEDIUM };

			// A dot drawn over the badge. Its visibility is bound to the item's Indicator value.
			icon = new Image { Source = "Images/icon_dot", Aspect = Aspect.AspectFill };

            monthValue = new Label { TextColor = ConstantValue.TEXT_WHITE, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, FontSize = ConstantValue.SIZE_SMALL};
            dayValue   = new Label { TextColor = ConstantValue.TEXT_WHITE, HorizontalTextAlignment = TextAlignment.Center, FontSize = ConstantValue.SIZE_EXTRA_MEDIUM};

            clock = new Image { Source = "Images/date_bg", HeightRequest = ICON_SIZE, WidthRequest = ICON_SIZE, Aspect = Aspect.AspectFill };

			arrow = new Image { Source = "Images/arrow_right", HeightRequest = 10, WidthRequest = 10, Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center};
			
            // These labels are never shown. They exist so the binding fills their Text, which the
            // tap handler reads when it builds the message.
            examType = new Label { IsVisible = false };
            examId = new Label { IsVisible = false };

            monthValue.SetBinding(Label.TextProperty, "Month");
            dayValue.SetBinding(Label.TextProperty, "Day");
            examName.SetBinding(Label.TextProperty, "Name");
            examWeekday.SetBinding(Label.TextProperty, "WeekDayInChinese");

            // Status drives both the wording and the colour of this label through two separate
            // converters.
            examAction.SetBinding(Label.TextProperty, "Status", converter: new ExamStatusConverter());
			examAction.SetBinding(Label.TextColorProperty, "Status", converter: new ExamStatusColorConverter());
            examType.SetBinding(Label.TextProperty, "ExamType");
            examId.SetBinding(Label.TextProperty, "Id");

            icon.SetBinding(Image.IsVisibleProperty, "Indicator");

            // The score text comes from TotalPercentage. Whether it shows at all depends on
            // Status, not on the percentage.
            processValue.SetBinding(Label.TextProperty, "TotalPercentage" , converter: new ExamScoreValueConverter());
            processValue.SetBinding(Label.IsVisibleProperty, "Status", converter: new ExamScoreVisibleConverter());

            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = ConstantValue.LIST_VIEW_CELL_HEIGHT,
                BackgroundColor = Color.White,
                Padding = new Thickness(ConstantValue.PADDING_VALUE_SMALL, 0, ConstantValue.PADDING_VALUE_SMALL, 0),
                RowSpacing = 0
            };
            // Two equal star rows hold the two text lines. A third row of exactly 1 unit holds the
            // divider line.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });

            // The star weights 1.5, 4.5, 2.5, 1 and 0.5 sum to 10. After padding, for example, the
            // name column gets 45% of the width and the arrow column 5%.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star ) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4.5, GridUnitType.Star ) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star ) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star ) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star ) });

            // 顶部 logo 
            var iconGrid = new RelativeLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
            };

            // All four children are anchored at the parent's origin, so they stack. Adding order
            // sets the z-order: background, then dot, then text. The month takes the top 12 units,
            // and the day starts 14 units down with a height of 28.
            iconGrid.Children.Add(clock, Constraint.RelativeToParent(parent => parent.X), Constraint.RelativeToParent(parent => parent.Y));
            iconGrid.Children.Add(icon, Constraint.RelativeToParent(parent => parent.X), Constraint.RelativeToParent(parent => parent.Y));
            iconGrid.Children.Add(monthValue, Constraint.RelativeToParent(parent => parent.X), Constraint.RelativeToParent(parent => parent.Y), Constraint.Constant(40), Constraint.Constant(12));
            iconGrid.Children.Add(dayValue, Constraint.RelativeToParent(parent => parent.X), Constraint.RelativeToParent(parent => parent.Y + 14), Constraint.Constant(40), Constraint.Constant(28));


            // The badge spans both text rows so it is vertically centred on the whole cell.
            grid.Children.Add(iconGrid, 0, 0);
            Grid.SetRowSpan(iconGrid, 2);

            // 考试名称
            grid.Children.Add(examName, 1, 0);
            // 考试日期
            grid.Children.Add(examWeekday, 1, 1);

            // 考试 Action
            grid.Children.Add(examAction, 2, 0);
            Grid.SetRowSpan(examAction, 2);

            // 考试成绩
            grid.Children.Add(processValue, 3, 0);
            Grid.SetRowSpan(processValue, 2);

            // 箭头 
            grid.Children.Add(arrow, 4, 0);
            // The hidden labels share the arrow's cell. Being invisible, they do not affect its
            // layout.
            grid.Children.Add(examType, 4, 0);
            grid.Children.Add(examId, 4, 0);
            Grid.SetRowSpan(arrow, 2);

            //分割线
            var lineView = Utility.DrawLine(ConstantValue.GRAY_LINE, Utility.ScreenWidth, 1);
            // The divider sits in the 1-unit third row and spans all five columns.
            grid.Children.Add(lineView, 0, 2);
            Grid.SetColumnSpan(lineView, 5);

            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += async (sender, e) => {
                // EnableTap is cleared before the await, so a second tap during the delay fails
                // this check and is dropped instead of sending a duplicate message.
                if (EnableTap)
                {
                    EnableTap = false;
                    grid.BackgroundColor = ConstantValue.BG_LIGHT_GRAY;
                    // The pause keeps the light-gray highlight visible before the colour is
                    // restored and navigation is requested.
                    await Task.Delay(ConstantValue.TASK_DELAY_MILLISECOND);
                    // The message payload order is Id, ExamType, then the converted status text as
                    // displayed, not the raw Status value.
                    grid.BackgroundColor = ConstantValue.BG_WHITE;

                    // 发送查看成绩消息
                    MessagingCenter.Send<ExamListCell, string[]>(this, ConstantValue.MSG_REDIRECT_EXAM, new string[]
                        {
                            examId.Text,
                            examType.Text,
                            examAction.Text
                        });
                    // Taps are accepted again only after the message has been sent.
                    EnableTap = true;
                }
            };
            grid.GestureRecognizers.Add(tap);

            // The grid becomes the cell's whole visual tree.
            View = grid;
        }

    }
}
