/*
 * Builds a result row for a selection question, with the correct answers on the left half and the
 * user's answers on the right. Each side is a title above a horizontal scroll of answer letters
 * drawn over circle images. CorrectAnswer is a single string split on IMAGE_URL_SEPARATER, while
 * Answer is a list. A null on either side becomes one empty entry, which BuildAnswers skips, so
 * only the title shows. Everything is built in the constructor and exposed through AnswerView.
 */
using System;
using Xamarin.Forms;
using BrireRel.Helpers;
using BrireRel.Model;
using BrireRel.Dependency;

namespace BrireRel.CustomControls
{
    public class SingleSelectionResult
    {
        /// <summary>
        /// Root layout, created in LoadAnswerView and handed out as AnswerView.
        /// </summary>
        private RelativeLayout _relative_layout;
        private const int IMAGE_WIDTH = 50;
        private double _height;
        private Question _currentQuestion;

        public SingleSelectionResult(Question question , bool singleSelection, double height)
        {
            _currentQuestion = question;
            _height = height;
            LoadAnswerView();
        }

        /// <summary>
        /// Returns a vertical stack: the title label on top, then one horizontal row holding a
        /// badge for each non-empty answer.
        /// </summary>
        public StackLayout BuildAnswers(string[] answers, string imagePath, string title)
        {
            var relative_layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            for (int index = 0; index < answers.Length; index++)
            {
                // Empty entries are skipped, including the single empty entry that stands for a
                // null answer source.
                if (!string.IsNullOrEmpty(answers[index]))
                {
                    var sub_relative_layout = new RelativeLayout
                    {
                        WidthRequest = IMAGE_WIDTH,
                        HeightRequest = IMAGE_WIDTH,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.CenterAndExpand
                    };

                    var image = new Image
                    {
                        Source = (FileImageSource)imagePath,
                        Aspect = Aspect.AspectFit,
                        WidthRequest = IMAGE_WIDTH,
                        HeightRequest = IMAGE_WIDTH
                    };

                    var label = new Label
                    {
                        Text = answers[index],
                        TextColor = ConstantValue.TEXT_WHITE,
                        FontSize = ConstantValue.SIZE_EXTRA_LARGE,
                        HorizontalTextAlignment = TextAlignment.Center
                    };

                    // The circle image fills the whole 50 × 50 cell.
                    sub_relative_layout.Children.Add(image,
                                Constraint.Constant(0d), Constraint.Constant(0),
                                Constraint.Constant(50d), Constraint.Constant(50));

                    // The label sits in the middle of the circle, offset by 12.5 and sized 25 × 25
                    // when IMAGE_WIDTH is 50.
                    sub_relative_layout.Children.Add(label,
                                    Constraint.Constant(IMAGE_WIDTH * 0.25), Constraint.Constant(IMAGE_WIDTH * 0.25),
                                    Constraint.Constant(IMAGE_WIDTH * 0.5), Constraint.Constant(IMAGE_WIDTH * 0.5));

                    relative_layout.Children.Add(sub_relative_layout);
                }
            }

            // The title stays above the badge row; the top padding separates it from the row
            // above.
            var total_layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, ConstantValue.PADDING_VALUE_SMALL, 0, 0),
                Children = {
                    new Label {
                         Text=title,
                        TextColor = ConstantValue.TEXT_GRAY,
                        FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
                        HorizontalOptions=LayoutOptions.CenterAndExpand
                    }}
            };

            total_layout.Children.Add(relative_layout);
            return total_layout;
        }

        public void LoadAnswerView()
        {
            _relative_layout = new RelativeLayout
            {
                HeightRequest = _height,
                BackgroundColor = ConstantValue.BG_LIGHT_GRAY,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Each part of the split string becomes one badge; an empty part produces no badge.
            var correct_answers =  _currentQuestion.CorrectAnswer == null ? new string[] { string.Empty } : _currentQuestion.CorrectAnswer.Split(ConstantValue.IMAGE_URL_SEPARATER);
            var user_answers = _currentQuestion.Answer == null ? new string[] { string.Empty } : _currentQuestion.Answer.ToArray();

            // Each half is ScreenWidth × 0.5 wide and scrolls horizontally when its badges do not
            // fit. The correct answers use the green circle, the user's answers the red one.
            _relative_layout.Children.Add(new ScrollView {
                Content = BuildAnswers(correct_answers, "Images/circle_green","正确答案"),
                Orientation = ScrollOrientation.Horizontal
            }, Constraint.Constant(0d), Constraint.Constant(0d), Constraint.Constant(Utility.ScreenWidth * 0.5), Constraint.Constant(_height));

            _relative_layout.Children.Add(new ScrollView
            {
                Content = BuildAnswers(user_answers, "Images/circle_red", "你的答案"),
                Orientation = ScrollOrientation.Horizontal
            }, Constraint.Constant(Utility.ScreenWidth * 0.5), Constraint.Constant(0d), Constraint.Constant(Utility.ScreenWidth * 0.5), Constraint.Constant(_height));

            AnswerView = _relative_layout;
        }

        public View AnswerView {get;set;}
    }
}
