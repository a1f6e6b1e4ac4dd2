/*
 * Builds the result page for a finished exam from a QuestionViewModel. The constructor loads exam
 * statistics on the view model, makes it the binding context and only then builds the layout, so
 * every value read while building comes from loaded statistics. InitializeComponents fills one
 * vertical stack: a summary block on top, then one section per question type that has questions,
 * in a fixed order. The summary is a two-slice pie chart with a percentage in its centre, plus the
 * total score and three class statistic bars to its right. Each section has a header with its
 * summed score, a divider and a grid of answer squares, and the stack scrolls below the navigation
 * bar.
 */
using Autofac;
using BrireRel.Helpers;
using BrireRel.Model;
using BrireRel.ViewModels;
using OxyPlot;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using BrireRel.CustomControls;

namespace BrireRel.Pages
{
    public class ExamResultPage : BaseContentPage
    {
        /// <summary>
        /// Shared by every builder method; pie slice sizes are read from it directly, while labels
        /// and bars bind to it by property name.
        /// </summary>
        private QuestionViewModel _viewModel;
        /// <summary>
        /// Root stack for the scrollable content; created in InitializeComponents before any
        /// BuildList call, because BuildList appends to it.
        /// </summary>
        private StackLayout _stack_layout;

        public ExamResultPage(QuestionViewModel viewModel)
        {
            _viewModel = viewModel;
            // Must run before the layout is built: BuildPieChart reads TotalValue and TotalScore
            // once as plain values rather than through bindings, so the slices would come from
            // whatever the view model held at that moment.
            _viewModel.LoadExamStatistics();
            this.BindingContext = _viewModel;
            InitializeNavbar(_viewModel.ExamName);
            InitializePopup();
            InitializeComponents();
        }

        private void InitializeComponents ()
        {
            // The bottom padding keeps the last answer grid off the lower edge when scrolled to
            // the end.
            _stack_layout = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 0, 0, ConstantValue.PADDING_VALUE)
            };
            _stack_layout.Children.Add(BuildPieChart());
            // Sections follow this fixed order whatever the order of the questions; BuildList adds
            // nothing for a type with no questions, so no empty header appears.
            BuildList(EnumQuestionType.单选);
            BuildList(EnumQuestionType.多选);
            BuildList(EnumQuestionType.判断);
            BuildList(EnumQuestionType.填空);
            BuildList(EnumQuestionType.问答);

            // The scroll view starts at NAV_BAR_HEIGHT and is that much shorter than the parent,
            // so it fills exactly the space under the bar.
            _page_layout.Children.Add(
                new ScrollView() { Content = _stack_layout },
                Constraint.Constant(0),
                Constraint.Constant(ConstantValue.NAV_BAR_HEIGHT),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height - ConstantValue.NAV_BAR_HEIGHT)
            );
            // Runs after the scroll view has been added to _page_layout, so the content is in
            // place when the page content is set.
            Content = _popupLayout;
        }

        /// <summary>
        /// Summary block sized from the screen width: the pie takes a square half the screen wide
        /// on the left, and the right half holds the total score above the class statistics grid.
        /// </summary>
        private View BuildPieChart ()
        {
            double square_size = Utility.ScreenWidth * 0.5;
            // With a 400-unit-wide screen, the pie square is 200 and the centre circle 80.
            double centerSize = Utility.ScreenWidth * 0.2;

            RelativeLayout stack_layout = new RelativeLayout
            {
                WidthRequest = Utility.ScreenWidth,
                Padding = 0
            };

            var model = new PlotModel();
            var ser1 = new PieSeries()
            {
                StrokeThickness = 0,
                AngleSpan = 360,
                StartAngle = 0,
                ExplodedDistance = 0.1,
                InsideLabelFormat = null,
                OutsideLabelFormat = null
            };
            // First slice is the points not earned, TotalValue minus TotalScore; with TotalValue
            // 100 and TotalScore 72 the slices are 28 in the theme colour and 72 in green. Labels
            // are turned off, so only the proportion shows.
            ser1.Slices.Add(new PieSlice(string.Empty, _viewModel.TotalValue - _viewModel.TotalScore) { IsExploded = false, Fill = OxyColor.FromRgb(Convert.ToByte(ConstantValue.TEXT_THEME_R), Convert.ToByte(ConstantValue.TEXT_THEME_G), Convert.ToByte(ConstantValue.TEXT_THEME_B)) });
            ser1.Slices.Add(new PieSlice(string.Empty, _viewModel.TotalScore) { IsExploded = false, Fill = OxyColor.FromRgb(Convert.ToByte(ConstantValue.TEXT_THEME_GREEN_R), Convert.ToByte(ConstantValue.TEXT_THEME_GREEN_G), Convert.ToByte(ConstantValue.TEXT_THEME_GREEN_B)) });
            model.Series.Add(ser1);
            CustomPlotView graph = new CustomPlotView
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Model = model
            };

            // The white circle and the percentage stack both sit at (square_size - centerSize) *
            // 0.5 on each axis, so they are centred over the pie as a ring hole; with the numbers
            // above that is 60 from the top and left.
            stack_layout.Children.Add(graph, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(square_size), Constraint.Constant(square_size));
            //Center
            stack_layout.Children.Add(new LocalRoundedBoxView
            {
                HeightRequest = centerSize,
                WidthRequest = centerSize,
                Color = ConstantValue.BG_WHITE,
                CornerRadius = centerSize * 0.5
            }, Constraint.Constant((square_size - centerSize) * 0.5), Constraint.Constant((square_size - centerSize) * 0.5), Constraint.Constant(centerSize), Constraint.Constant(centerSize));

            Label lc = new Label
            {
                TextColor = ConstantValue.TEXT_GREEN,
                FontSize = ConstantValue.SIZE_LARGE,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                HeightRequest = centerSize * 0.5
            };
            // The centre label shows TotalPercentage through ExamScoreValueConverter; being a
            // binding, it follows later changes of that property.
            lc.SetBinding(Label.TextProperty, QuestionViewModel.TotalPercentagePropertyName, BindingMode.Default, new BrireRel.CustomControls.CustomConverter.ExamScoreValueConverter());
            Label lb = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 30,
                TextColor = ConstantValue.TEXT_GREEN
            };
            // Same label instance as lb; it is bound to TotalScore and placed beside the total
            // score caption below.
            Label lb_score = lb;
            lb_score.SetBinding(Label.TextProperty, QuestionViewModel.TotalScorePropertyName);


            // The two labels each ask for half of centerSize in height, stacked to fit the circle,
            // caption text aligned down and value aligned up so they meet in the middle.
            stack_layout.Children.Add(new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children ={
                    new Label
                    {
                        Text = ConstantValue.LABEL_CORRECT_PERCENTAGE,
                        TextColor = ConstantValue.TEXT_GREEN,
                        FontSize = ConstantValue.SIZE_LARGE,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.End,
                        HeightRequest = centerSize * 0.5
                    },
                    lc
                }
            }, Constraint.Constant((square_size - centerSize) * 0.5), Constraint.Constant((square_size - centerSize) * 0.5), Constraint.Constant(centerSize), Constraint.Constant(centerSize));

            // Placed at x = half the screen with height square_size * 0.35; with a 200 square that
            // is 70 units, and the grid below starts at 70 and takes the remaining 130.
            stack_layout.Children.Add(new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label {
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontSize = ConstantValue.SIZE_MEDIUM,
                        Text = "总分： ",
                        TextColor = ConstantValue.TEXT_GREEN
                    },
                    lb_score
                }

            }, Constraint.Constant(Utility.ScreenWidth * 0.5), Constraint.Constant(0), Constraint.Constant(Utility.ScreenWidth * 0.5), Constraint.Constant(square_size * 0.35));

            // Each bar's width is bound straight to a view model value used as device units;
            // HorizontalOptions Start keeps that width instead of stretching to the column.
            BoxView width_50_20 = new BoxView { BackgroundColor = ConstantValue.BLOCK_GREEN, HeightRequest = 10, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };
            width_50_20.SetBinding(BoxView.WidthRequestProperty, QuestionViewModel.DistinctionNumberPerPropertyName);

            BoxView width_50_20_after = new BoxView { BackgroundColor = ConstantValue.BLOCK_BLUE, HeightRequest = 10, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };
            width_50_20_after.SetBinding(BoxView.WidthRequestProperty, QuestionViewModel.PassNumberPerPropertyName);

            BoxView width_50_30 = new BoxView { BackgroundColor = ConstantValue.THEME_COLOR, HeightRequest = 10, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };
            width_50_30.SetBinding(BoxView.WidthRequestProperty, QuestionViewModel.FailNumberPerPropertyName);

            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // Rows are 2:1:1:1, so the title row gets two fifths of the grid height and each bar
            // row one fifth; columns split 3:7 between caption and bar.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });

            Label lbl_examtitle = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Text = "全班考试成绩统计",
                TextColor = ConstantValue.TEXT_GRAY,
                FontSize = ConstantValue.SIZE_EXTRA_MEDIUM
            };
            // The title spans both columns so it is not squeezed into the narrow caption column.
            grid.Children.Add(lbl_examtitle, 0, 0);
            Grid.SetColumnSpan(lbl_examtitle, 2);

            grid.Children.Add(new Label
            {
                Text = ConstantValue.LABEL_EXAM_DISTINCTION,
                TextColor = ConstantValue.BLOCK_GREEN,
                FontSize = ConstantValue.SIZE_MEDIUM
            }, 0, 1);
            grid.Children.Add(width_50_20, 1, 1);

            grid.Children.Add(new Label
            {
                Text = ConstantValue.LABEL_EXAM_PASS,
                TextColor = ConstantValue.BLOCK_BLUE,
                FontSize = ConstantValue.SIZE_MEDIUM

            }, 0, 2);
            grid.Children.Add(width_50_20_after, 1, 2);

            grid.Children.Add(new Label
            {
                Text = ConstantValue.LABEL_EXAM_FAIL,
                TextColor = ConstantValue.THEME_COLOR,
                FontSize = ConstantValue.SIZE_MEDIUM
            }, 0, 3);
            grid.Children.Add(width_50_30, 1, 3);

            // Same x as the total score block, placed directly below it at square_size * 0.35, so
            // the two together fill the pie's height.
            stack_layout.Children.Add(grid, Constraint.Constant(Utility.ScreenWidth * 0.5), Constraint.Constant(square_size * 0.35), Constraint.Constant(Utility.ScreenWidth * 0.5), Constraint.Constant(square_size * 0.65));
            return stack_layout;
        }

        /// <summary>
        /// 构建题目类型列表
        /// </summary>
        /// <param name="questionType">题目类型</param>
        private void BuildList(EnumQuestionType questionType)
        {
            // Questions match when their QuestionType string equals the enum name. The query is
            // lazy, so Count, the two sums in GetSectionScore and ToArray each run over Questions
            // again.
            var questions = _viewModel.Questions.Where(q => q.QuestionType == questionType.ToString());
            if (questions.Count() > 0) {
                // The list view is built before the header, but its view is appended last, so the
                // order is header, divider, answer grid.
                SquareAnswerListView listView = GetListView(questionType, questions);
                _stack_layout.Children.Add(new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(ConstantValue.PADDING_VALUE, 0, ConstantValue.PADDING_VALUE, 0),
                    Children = {
                        new Label {
                            Text = questionType.ToString(),
                            TextColor = ConstantValue.TEXT_GRAY,
                            HeightRequest = ConstantValue.TITLE_LINE_HEIGHT,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
                            HorizontalOptions = LayoutOptions.Start
                        },
                        new Label {
                            Text = GetSectionScore(questions, questionType),
                            TextColor = ConstantValue.TEXT_GRAY,
                            HeightRequest = ConstantValue.TITLE_LINE_HEIGHT,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
                            HorizontalOptions = LayoutOptions.EndAndExpand
                        }
                    }
                });
                // Divider spanning the full screen width, one unit high, between the header and
                // the answer squares.
                _stack_layout.Children.Add(Utility.DrawLine(ConstantValue.BG_LIGHT_GRAY, Utility.ScreenWidth, 1));
                _stack_layout.Children.Add(listView.BuildView());
            }
        }


        /// <summary>
        /// 获取此类题型得分情况文字
        /// </summary>
        /// <returns>The section score.</returns>
        /// <param name="questions">Questions.</param>
        /// <param name="questionType">Question type.</param>
        private string GetSectionScore (IEnumerable<Question> questions, EnumQuestionType questionType)
        {
            string result = string.Empty;
            // Sums earned Score and available SValue over the section; for three questions scored
            // 2, 0, 2 out of 2 each the text reads "得分: 4/6".
            var s = questions.Sum(q => q.Score);
            var m = questions.Sum(q => q.SValue);
            result = "得分: " + s + "/" + m;
            return result;
        }

        private SquareAnswerListView GetListView(EnumQuestionType questionType, IEnumerable<Question> questions)
        {
            int height = ConstantValue.RESULT_SQUARE_HEIGHT_SMALL;
            string correct = "Images/bg_question_correct";
            string wrong = "Images/bg_question_wrong";
            // Fill-in and answer types get the large square height and image names with "_large"
            // appended, for example "Images/bg_question_correct_large"; the other types keep the
            // small height and base names.
            if (questionType == EnumQuestionType.填空 || questionType == EnumQuestionType.问答)
            {
                height = ConstantValue.RESULT_SQUARE_HEIGHT_LARGE;
                correct = correct + "_large";
                wrong = wrong + "_large";
            }
            // The same height is passed for both size arguments, so each answer cell is square;
            // the questions are copied into an array, which ends the lazy filtering for the list
            // view.
            SquareAnswerListView listView = new SquareAnswerListView(_viewModel, questions.ToArray(), correct, wrong, height, height, this.Navigation, true);
            return listView;
        }
    }
}
