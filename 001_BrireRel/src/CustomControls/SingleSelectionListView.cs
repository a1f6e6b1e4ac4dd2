using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using BrireRel.Helpers;
using BrireRel.Model;

namespace BrireRel.CustomControls
{
    /// <summary>
    /// One answer row for a choice question: the sequence number (when above 0) and a circle per
    /// option. Tapping an option selects it (single: replacing the other, multiple: adding it);
    /// tapping a selected one clears it. Each change is sent to the exam pages.
    /// </summary>
    public class SingleSelectionListView
    {
        private const int IMAGE_WIDTH = 40;
        private const int LABEL_WIDTH = 30;
        private readonly bool _single;
        private readonly string[] _options;
        private Image[] _images;
        private Label[] _labels;

        public SingleSelectionListView(Question question, bool single, double height, bool enabled, int sequence = 0)
            : this(question, single, height, enabled, sequence, Enum.GetNames(typeof(Enum_Answer)))
        {
        }

        protected SingleSelectionListView(Question question, bool single, double height, bool enabled, int sequence, string[] options)
        {
            CurrentQuestion = question;
            _single = single;
            _options = options;
            LoadView(height, enabled, sequence);
        }

        public View AnswerView { get; set; }

        public Question CurrentQuestion { get; set; }

        private void LoadView(double height, bool enabled, int sequence)
        {
            // Rows alternate by the parity of the sequence number, as the short-answer rows do.
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = height,
                Padding = new Thickness(ConstantValue.PADDING_VALUE_SMALL, 0),
                Spacing = ConstantValue.PADDING_VALUE_SMALL,
                BackgroundColor = sequence % 2 == 0 ? ConstantValue.BG_LIGHT_GRAY : ConstantValue.BG_WHITE
            };

            if (sequence > 0)
            {
                layout.Children.Add(new Label
                {
                    Text = sequence.ToString(),
                    TextColor = ConstantValue.TEXT_GRAY,
                    WidthRequest = LABEL_WIDTH,
                    FontSize = ConstantValue.SIZE_MEDIUM,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                });
            }

            _images = new Image[_options.Length];
            _labels = new Label[_options.Length];
            for (var i = 0; i < _options.Length; i++)
            {
                var option = _options[i];
                var circle = new RelativeLayout { WidthRequest = IMAGE_WIDTH, HeightRequest = IMAGE_WIDTH, VerticalOptions = LayoutOptions.Center };
                _images[i] = new Image { Aspect = Aspect.AspectFit, WidthRequest = IMAGE_WIDTH, HeightRequest = IMAGE_WIDTH };
                _labels[i] = new Label
                {
                    Text = option,
                    FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                circle.Children.Add(_images[i], Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(IMAGE_WIDTH), Constraint.Constant(IMAGE_WIDTH));
                circle.Children.Add(_labels[i], Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(IMAGE_WIDTH), Constraint.Constant(IMAGE_WIDTH));

                // A submitted exam shows its answers without taps.
                if (enabled)
                {
                    var tap = new TapGestureRecognizer();
                    tap.Tapped += (sender, e) => Select(option);
                    circle.GestureRecognizers.Add(tap);
                }
                layout.Children.Add(circle);
            }

            ShowAnswer();
            AnswerView = layout;
        }

        private void Select(string option)
        {
            var answers = CurrentQuestion.Answer ?? new List<string>();
            if (answers.Contains(option))
            {
                answers.Remove(option);
            }
            else
            {
                if (_single)
                    answers.Clear();
                answers.Add(option);
            }
            // Kept in option order, so "C","A" is stored as "A","C".
            CurrentQuestion.Answer = _options.Where(answers.Contains).ToList();
            ShowAnswer();
            SendAnswer();
        }

        private void ShowAnswer()
        {
            for (var i = 0; i < _options.Length; i++)
            {
                var selected = CurrentQuestion.Answer != null && CurrentQuestion.Answer.Contains(_options[i]);
                _images[i].Source = selected ? "Images/circle_green" : "Images/circle_gray";
                _labels[i].TextColor = selected ? ConstantValue.TEXT_WHITE : ConstantValue.TEXT_GRAY;
            }
        }

        protected virtual void SendAnswer()
        {
            MessagingCenter.Send<SingleSelectionListView, Question>(this, ConstantValue.MSG_QUESTION_SINGLE_SELECTION, CurrentQuestion);
        }
    }
}
