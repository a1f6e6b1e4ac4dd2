/*
 * Shows one exam question at a time from the view model's Questions array, indexed by
 * CurrentCount. The page has a title row bound to the question's type and position, a web view for
 * the question body, and an answer area whose first child is always the image panel, followed by
 * an answer view that depends on the question type. Each move between questions follows the same
 * cycle: change CurrentCount, copy the current question's fields with UpdateViewModel, then call
 * BuildContent to swap the answer view. The answer controls and the drawing pad send back through
 * MessagingCenter a Question that the handlers write into the slot at CurrentCount, and the answer
 * sheet sends back a Question whose ID picks the question to show. Subscriptions are reset on
 * construction and dropped when the user leaves by either back path.
 */
using Autofac;
using BrireRel.CustomControls;
using BrireRel.Helpers;
using BrireRel.Model;
using BrireRel.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Forms.Controls;

namespace BrireRel.Pages
{
    public partial class ExamDetailPage : BaseContentPage
    {
        /// <summary>
        /// Holds the question array and the CurrentCount index that decide which question is shown;
        /// the same instance is handed to AnswerSheetPage.
        /// </summary>
        private QuestionViewModel _viewModel;

        /// <summary>
        /// Used for both single- and multiple-choice questions; BuildContent passes true for one
        /// and false for the other.
        /// </summary>
        private SingleSelectionListView _singleSelectionListView;
        private TrueFalseListview _trueFalseListView;
        private WebView _webView;

        /// <summary>
        /// Row of answer-image thumbnails inside the image panel, emptied and refilled by
        /// RefreshDrawings.
        /// </summary>
        private StackLayout _layout_images;
        /// <summary>
        /// Child 0 is always _layout_imagepanel, added once in InitializeComponents; per-question
        /// answer views are added after it and removed from index 1 on.
        /// </summary>
        private StackLayout _answer_layout;
        private Grid _layout_imagepanel;
        public ExamDetailPage(QuestionViewModel viewModel)
        {
            _viewModel = viewModel;
            // Fills the bound properties before BindingContext is set, so the title labels and web
            // view start on the current question.
            UpdateViewModel();
            BindingContext = _viewModel;
            RegisterMessage();
            InitializeNavbar(_viewModel.ExamName);
            InitializePopup();
            InitializeComponents();           
        }      

        private void UnSubscribeMessage()
        {
            MessagingCenter.Unsubscribe<DrawingPadViewModel, Question>(this, ConstantValue.MODAL_DRAWING_DELETE);
            MessagingCenter.Unsubscribe<DrawingPadViewModel, Question>(this, ConstantValue.MODAL_DRAWING_SAVE);
            MessagingCenter.Unsubscribe<TrueFalseListview, Question>(this, ConstantValue.MSG_QUESTION_TRUEFALSE);
            MessagingCenter.Unsubscribe<SingleSelectionListView, Question>(this, ConstantValue.MSG_QUESTION_SINGLE_SELECTION);
            MessagingCenter.Unsubscribe<SquareAnswerListView, Question>(this, ConstantValue.MSG_QUESTION_ANSWER_DETAIL_ID);
        }

        private void SubscribeMessage()
        {
            MessagingCenter.Subscribe<DrawingPadViewModel, Question>(
                this, ConstantValue.MODAL_DRAWING_DELETE, async (sender, data) =>
                {
                    // The drawing pad returns the edited Question, which replaces the one at
                    // CurrentCount; this assumes the index has not moved while the pad was open.
                    // The thumbnails are then rebuilt from its Answer paths.
                    _viewModel.Questions[_viewModel.CurrentCount] = data;
                    await RefreshDrawings();
                }
            );

            MessagingCenter.Subscribe<DrawingPadViewModel, Question>(
                this, ConstantValue.MODAL_DRAWING_SAVE, async (sender, data) =>
                {
                    _viewModel.Questions[_viewModel.CurrentCount] = data;
                    await RefreshDrawings();
                }
            );

            MessagingCenter.Subscribe<TrueFalseListview, Question>(
                this, ConstantValue.MSG_QUESTION_TRUEFALSE, (sender, data) =>
                {
                    // Only the stored question is replaced; the view is not rebuilt here.
                    _viewModel.Questions[_viewModel.CurrentCount] = data;
                }
            );

            MessagingCenter.Subscribe<SingleSelectionListView, Question>(
                this, ConstantValue.MSG_QUESTION_SINGLE_SELECTION, (sender, data) =>
                {
                    _viewModel.Questions[_viewModel.CurrentCount] = data;
                }
            );

            MessagingCenter.Subscribe<SquareAnswerListView, Question>(
                this, ConstantValue.MSG_QUESTION_ANSWER_DETAIL_ID, (sender, data) =>
                {
                    try
                    {
                        // The answer sheet identifies the chosen question by ID. With no match
                        // FindIndex gives -1, so UpdateViewModel's Questions[-1] throws, and the
                        // catch falls back to the first question.
                        var newCount = Array.FindIndex(_viewModel.Questions, q => q.ID == data.ID);
                        // Picking the question already shown does nothing, so its answer view is
                        // not rebuilt.
                        if (_viewModel.CurrentCount != newCount)
                        {
                            _viewModel.CurrentCount = newCount;
                            UpdateViewModel();
                            BuildContent();
                        }
                    } 
                    catch(Exception)
                    {
                        _viewModel.CurrentCount = 0;
                        UpdateViewModel();
                        BuildContent();
                    }
                }
            );
        }

        protected override void RegisterMessage()
        {
            // Unsubscribing first means calling this more than once leaves one handler per message
            // instead of several.
            UnSubscribeMessage();
            SubscribeMessage();
        }

        private StackLayout BuildTitle()
        {
            var layout_qtype = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = ConstantValue.TEXT_GRAY,
                FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
            };

            // Bound by property name, so the label follows QuestionType as UpdateViewModel changes
            // it.
            layout_qtype.SetBinding(Label.TextProperty, QuestionViewModel.QuestionTypePropertyName);

            var layout_current_count = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                TextColor = ConstantValue.TEXT_GRAY,
                FontSize = ConstantValue.SIZE_SMALL,
            };

            layout_current_count.SetBinding(Label.TextProperty, QuestionViewModel.CurrentCountDisplayPropertyName);

            var layout_title_line = new StackLayout
            {
                Padding = new Thickness(ConstantValue.PADDING_VALUE, 0, ConstantValue.PADDING_VALUE, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = ConstantValue.TITLE_LINE_HEIGHT,
                Children = { layout_qtype, layout_current_count }
            };

            return layout_title_line;
        }

        private void BuildQuestion()
        {
            _webView = new WebView
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            _webView.WidthRequest = Utility.ScreenWidth;
            // The web view takes the screen height left after twice the nav bar, the title line
            // and the image panel. For example, 800 − 2×50 − 40 − 200 = 460. This reads
            // _layout_imagepanel, so BuildShortAnswer must run first.
            _webView.HeightRequest = Utility.ScreenHeight - (ConstantValue.NAV_BAR_HEIGHT * 2) - ConstantValue.TITLE_LINE_HEIGHT - _layout_imagepanel.HeightRequest;

            // Shows whatever QuestionSource the view model exposes; this page only sets
            // QuestionContent.
            _webView.SetBinding(WebView.SourceProperty, QuestionViewModel.QuestionSourcePropertyName);
        }

        private void BuildShortAnswer()
        {
            var layout_answer_title = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "解答",
                TextColor = ConstantValue.TEXT_GRAY,
                FontSize = ConstantValue.SIZE_EXTRA_MEDIUM,
                HeightRequest = ConstantValue.TITLE_LINE_HEIGHT - 1
            };

            // Fixed at the thumbnail height so the row keeps its space even when empty.
            _layout_images = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = ConstantValue.IMAGE_LIST_HEIGHT,
            };

            // Two buttons share one row with three paddings across it. For example, a width of 360
            // and a padding of 10 give (360 − 30) × 0.5 = 165 each.
            var select_handwriting = new Button()
            {
                Text = ConstantValue.LABEL_SELECT_HAND_WRITING,
                Style = (Style)Application.Current.Resources[ConstantValue.THEME_BUTTON_STYLE],
                WidthRequest = (Utility.ScreenWidth - 3 * ConstantValue.PADDING_VALUE) * 0.5,
                VerticalOptions = LayoutOptions.Center,
                Command = new Command(async () =>
                {                    
                    // Opens the pad with no bytes and an empty Url for the current question,
                    // unlike a thumbnail tap, which passes that image's path and bytes.
                    await Navigation.PushModalAsync(new DrawingPadPage(new DrawingPadViewModel
                    {
                        Question = _viewModel.Questions[_viewModel.CurrentCount],
                        Bytes = null,
                        Url = string.Empty,
                        Submitted = _viewModel.IsSubmitted,
                    }));
                }),
                IsEnabled = !_viewModel.IsSubmitted
            };

            var select_pic = new Button()
            {
                Text = ConstantValue.LABEL_SELECT_PIC,
                Style = (Style)Application.Current.Resources[ConstantValue.THEME_BUTTON_STYLE],
                WidthRequest = (Utility.ScreenWidth - 3 * ConstantValue.PADDING_VALUE) * 0.5,
                VerticalOptions = LayoutOptions.Center,
                Command = new Command(async () =>
                {
                    // A null result skips the refresh; otherwise the thumbnails are rebuilt from
                    // the current question.
                    var photo = await _viewModel.SelectPicture();
                    if (photo != null)
                    {
                        await RefreshDrawings();
                    }
                }),
                // After Command, which would enable the button again.
                IsEnabled = !_viewModel.IsSubmitted
            };

            // The requested height equals the sum of the four rows: (title − 1) + 1 for the line +
            // the image list + the buttons.
            _layout_imagepanel = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = ConstantValue.TITLE_LINE_HEIGHT + ConstantValue.IMAGE_LIST_HEIGHT + ConstantValue.BUTTON_HEIGHT_LARGE,
                RowSpacing = 0,
            };

            _layout_imagepanel.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star),
            });

            _layout_imagepanel.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            _layout_imagepanel.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(ConstantValue.TITLE_LINE_HEIGHT - 1, GridUnitType.Absolute),
            });

            _layout_imagepanel.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Absolute),
            });

            _layout_imagepanel.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(ConstantValue.IMAGE_LIST_HEIGHT, GridUnitType.Absolute)
            });

            _layout_imagepanel.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(ConstantValue.BUTTON_HEIGHT_LARGE, GridUnitType.Absolute)
            });

            // The title sits in the first cell, the divider and the thumbnail row span both
            // columns, and the two buttons take one column each in the last row.
            _layout_imagepanel.Children.Add(layout_answer_title, 0, 0);
            var line = Utility.DrawLine(ConstantValue.GRAY_LINE, Utility.ScreenWidth, 1, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
            _layout_imagepanel.Children.Add(line, 0, 1);
            Grid.SetColumnSpan(line, 2);
            _layout_imagepanel.Children.Add(_layout_images, 0, 2);
            Grid.SetColumnSpan(_layout_images, 2);
            _layout_imagepanel.Children.Add(select_handwriting, 0, 3);
            _layout_imagepanel.Children.Add(select_pic, 1, 3);
        }

        private async void BuildContent()
        {
            // Clears the previous question's answer view but keeps the image panel at index 0.
            RemoveAnswerLayout();

            // The type strings come from the question data. Fill-in and essay types use the image
            // panel, while the choice and true/false types hide it and add a list control instead.
            switch (_viewModel.Questions[_viewModel.CurrentCount].QuestionType)
            {
                case "填空":
                case "问答":
                    // Fill-in and essay answers are images, so the panel is shown and its
                    // thumbnails rebuilt.
                    _layout_imagepanel.IsVisible = true;
                    // On the main thread, as it rebuilds the thumbnail views.
                    await RefreshDrawings();
                    break;

                case "单选":
                    _layout_imagepanel.IsVisible = false;
                    // Single choice passes true. Input is enabled only while the exam is not
                    // submitted.
                    _singleSelectionListView = new SingleSelectionListView(
                        _viewModel.Questions[_viewModel.CurrentCount],
                        true, ConstantValue.ANSWER_LIST_HEITH,
                        !_viewModel.IsSubmitted);
                    _answer_layout.Children.Add(_singleSelectionListView.AnswerView);
                    break;

                case "多选":
                    _layout_imagepanel.IsVisible = false;
                    // Multiple choice uses the same control with false.
                    _singleSelectionListView = new SingleSelectionListView(
                        _viewModel.Questions[_viewModel.CurrentCount],
                        false, ConstantValue.ANSWER_LIST_HEITH,
                        !_viewModel.IsSubmitted);
                    _answer_layout.Children.Add(_singleSelectionListView.AnswerView);
                    break;

                case "判断":
                    _layout_imagepanel.IsVisible = false;
                    // True/false questions get their own list control, enabled only before
                    // submission.
                    _trueFalseListView = new TrueFalseListview(
                        _viewModel.Questions[_viewModel.CurrentCount],
                        ConstantValue.ANSWER_LIST_HEITH,
                        !_viewModel.IsSubmitted);
                    _answer_layout.Children.Add(_trueFalseListView.AnswerView);
                    break;

                // An unknown type adds no answer view and leaves the panel's visibility as the
                // previous question set it.
                default:
                    break;
            }
        }

        private View BuildBottomNav()
        {
            var bottomNaviBar = new QuestionNavbar(true, false);
            bottomNaviBar.RightClick += async (sender, e) =>
            {
                // Saves the current answer before moving, so the save applies to the question
                // being left.
                await _viewModel.SaveQuestion();
                // Stops at the last question. With 10 questions, CurrentCount 9 stays 9 and the
                // view is rebuilt in place.
                if (_viewModel.CurrentCount < _viewModel.TotalQuestionNumber - 1)
                {
                    _viewModel.CurrentCount++;
                }
                
                UpdateViewModel();
                BuildContent();
            };

            bottomNaviBar.LeftClick += async (sender, e) =>
            {
                // IsLoading is set across the save and the rebuild.
                _viewModel.IsLoading = true;
                await _viewModel.SaveQuestion();
                // At the first question CurrentCount stays 0 and the same question is rebuilt.
                if (_viewModel.CurrentCount > 0)
                {
                    _viewModel.CurrentCount--;
                }

                UpdateViewModel();
                BuildContent();
                _viewModel.IsLoading = false;
            };

            bottomNaviBar.AnswerSheetClick += async (sender, e) =>
            {
                // Pushes the answer sheet, then saves the current question.
                await Navigation.PushAsync(new AnswerSheetPage(_viewModel));
                await _viewModel.SaveQuestion();
            };

            return bottomNaviBar.BuildControls();
        }

        private void UpdateViewModel()
        {
            _viewModel.QuestionContent = _viewModel.Questions[_viewModel.CurrentCount].Content;
            _viewModel.QuestionType = _viewModel.Questions[_viewModel.CurrentCount].QuestionType;
            // Shows a 1-based position. For example, CurrentCount 0 of 5 gives "1/5".
            _viewModel.CurrentCountDisplay = string.Format("{0}/{1}", (_viewModel.CurrentCount + 1), _viewModel.TotalQuestionNumber);
        }

        private void RemoveAnswerLayout()
        {
            // Index 0 is the image panel, so removal starts at index 1.
            var childCount = _answer_layout.Children.Count();
            if (childCount > 1)
            {
                for(int i = 1; i < childCount; i++)
                {
                    _answer_layout.Children.RemoveAt(i);
                }
            }
        }

        private void InitializeComponents()
        {
            _answer_layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Padding = 0,
                Spacing = 0,
            };

            // Must come first: it creates _layout_imagepanel, which BuildQuestion measures and
            // BuildContent shows or hides.
            BuildShortAnswer();
            // Placing the panel at index 0 here is what RemoveAnswerLayout relies on.
            _answer_layout.Children.Add(_layout_imagepanel);
            BuildQuestion();
            // Needs _answer_layout and the panel to exist already, because it adds the answer view
            // to one and toggles the other.
            BuildContent();

            var layout_content = new StackLayout
            {
                Spacing = 0,
                Padding = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    BuildTitle(),
                    Utility.DrawLine(ConstantValue.GRAY_LINE, Utility.ScreenWidth, 1),
                    _webView,
                    _answer_layout,
                    BuildBottomNav()
                }
            };
            
            // Puts the content below the top nav bar, full width, with height = parent height −
            // NAV_BAR_HEIGHT.
            _page_layout.Children.Add(layout_content,
                Constraint.Constant(0),
                Constraint.Constant(ConstantValue.NAV_BAR_HEIGHT),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height - ConstantValue.NAV_BAR_HEIGHT; })
                );

            Content = _popupLayout;
        }

        protected override void OnDisappearing()
        {
            // Only the base behaviour runs; subscriptions are not touched here.
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void BackTap_Tapped(object sender, EventArgs e)
        {
            // Leave runs before the base handler, so the answer time is queued and messages are
            // dropped before navigation goes back.
            Leave();
            base.BackTap_Tapped(sender, e);
        }
        protected override bool OnBackButtonPressed()
        {
            // Same leaving work for the hardware back button, then the base result is returned.
            Leave();
            return base.OnBackButtonPressed();
        }
        // The leaving work of the back arrow and the hardware back alike.
        void Leave()
        {
            // Answer time is saved only for an unsubmitted exam that has a time limit
            // (LimitSeconds not 0).
            if (!_viewModel.IsSubmitted && _viewModel.LimitSeconds != 0)
            {
                // Started without awaiting, so going back does not wait for the save.
                Task.Factory.StartNew(async () =>
                {
                    await _viewModel.ExecuteSaveAnswerTimeCommand();
                });
            }
            // After this the page no longer receives drawing, selection or answer-sheet messages.
            UnSubscribeMessage();
        }

        private void ClearImages()
        {
            // Removes every thumbnail view; the cached Images on the question are kept.
            _layout_images.Children.Clear();
        }

        /// <summary>
        /// Rebuilds the thumbnails of the current question's answer images, fetching those not
        /// yet held in its Images; tapping one opens it on the drawing pad.
        /// </summary>
        private async Task RefreshDrawings()
        {
            // Always works on the question at CurrentCount at the time of the call.
            var question = _viewModel.Questions[_viewModel.CurrentCount];
            ClearImages();
            // A question with no Answer ends with an empty thumbnail row.
            if (question.Answer == null)
                return;
            if (question.Images == null)
                question.Images = new List<QuestionImage>();

            // Iterates a copy of Answer, so changes to the list across the awaits inside do not
            // disturb the loop.
            foreach (var path in question.Answer.ToList())
            {
                // Images acts as a per-question cache keyed by path, so an image already fetched
                // is not requested again.
                var image = question.Images.FirstOrDefault(i => i.Path == path);
                if (image == null)
                {
                    // Each answer path is resolved against ConstantValue.SERVER_HOST to build the
                    // fetch URL.
                    image = new QuestionImage { Path = path, Bytes = await _viewModel.FetchImageAsync(ConstantValue.SERVER_HOST + path) };
                    // A failed fetch is tried again next time.
                    if (image.Bytes != null)
                        question.Images.Add(image);
                }
                // Copied into a loop-local so each thumbnail's stream and tap handler use that
                // image's own bytes.
                var bytes = image.Bytes;
                // When the fetch failed the thumbnail has no source but is still added and can be
                // tapped.
                var thumbnail = new Image
                {
                    Source = bytes == null ? null : ImageSource.FromStream(() => new MemoryStream(bytes)),
                    Aspect = Aspect.AspectFit,
                    HeightRequest = ConstantValue.IMAGE_LIST_HEIGHT,
                    WidthRequest = ConstantValue.IMAGE_LIST_HEIGHT
                };
                var tap = new TapGestureRecognizer();
                tap.Tapped += async (sender, e) =>
                {
                    // Opens the pad on this image, passing its path, its bytes and the submitted
                    // flag together with the question.
                    await Navigation.PushModalAsync(new DrawingPadPage(new DrawingPadViewModel { Url = path, Bytes = bytes, Submitted = _viewModel.IsSubmitted, Question = question }));
                };
                thumbnail.GestureRecognizers.Add(tap);
                _layout_images.Children.Add(thumbnail);
            }
        }
    }
}
