/*
 * Shows a read-only review of one exam question at a time, with the current index kept in the
 * shared QuestionViewModel.CurrentCount. The constructor copies the current question into bound
 * view-model properties, then builds a title row, a WebView for the question text, an answer area
 * and a bottom navigation bar. The answer area holds a picture panel for written answers, followed
 * by a single result view for choice and true/false questions. Moving to another question updates
 * the view model and rebuilds only the answer area. Saves from the drawing pad come back through
 * MessagingCenter, replace the current question, and refresh the thumbnail strip.
 */
using BrireRel.CustomControls;
using BrireRel.Helpers;
using BrireRel.Model;
using BrireRel.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using XLabs;
using XLabs.Forms;
using XLabs.Platform.Services.Media;
using static BrireRel.Helpers.ConstantValue;
using System.IO;

using Xamarin.Forms;

namespace BrireRel.Pages
{
    /// <summary>
    /// Page that reviews the answers and scores of an exam's questions. Navigation, popup and back
    /// handling come from BaseContentPage.
    /// </summary>
    public class ExamResultDetailPage : BaseContentPage
    {
        #region Fields

        /// <summary>
        /// Shared with the bindings and every handler; Questions[CurrentCount] is the question on
        /// screen.
        /// </summary>
        QuestionViewModel _viewModel;
        WebView _webView;
        SingleSelectionResult _singleSelectionResult;
        TrueFalseResult _trueFalseResult;
        /// <summary>
        /// Horizontal strip of answer thumbnails, refilled by RefreshDrawings.
        /// </summary>
        StackLayout _layout_images;
        /// <summary>
        /// Child 0 is always _layout_imagepanel; any later child is the result view for the current
        /// question.
        /// </summary>
        StackLayout _answer_layout;
        Grid _layout_imagepanel;
        /// <summary>
        /// Created here, not in BuildTitle, because BuildContent rewrites its text on every
        /// question change.
        /// </summary>
        Label _score = new Label { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, TextColor = TEXT_GRAY, FontSize = SIZE_SMALL };

        #endregion

        #region Constructor

        /// <summary>
        /// UpdateViewModel runs before BindingContext is set, so bindings start with the current
        /// question's content, type and progress. InitializeComponents adds to the inherited
        /// _page_layout and makes _popupLayout the Content, so it runs after the navbar and popup
        /// setup.
        /// </summary>
        public ExamResultDetailPage(QuestionViewModel viewModel)
        {
            _viewModel = viewModel;
            UpdateViewModel();

            BindingContext = _viewModel;

            RegisterMessage();
            InitializeNavbar(_viewModel.ExamName);
            InitializePopup();
            InitializeComponents();
            
        }

        #endregion

        #region Methods

        protected override void RegisterMessage()
        {
            base.RegisterMessage();

            // The drawing pad sends back an edited Question. It overwrites the entry at the
            // current index, which assumes the user has not moved on while the modal was open.
            MessagingCenter.Subscribe<DrawingPadViewModel, Question>(this, MODAL_DRAWING_SAVE, async (sender, data) =>
            {
                _viewModel.Questions[_viewModel.CurrentCount] = data;
                await RefreshDrawings();
            });
        }

        /// <summary>
        /// Order matters here. BuildShortAnswer creates _layout_imagepanel, which BuildQuestion
        /// needs for the WebView height. It also creates _layout_images, which BuildContent fills
        /// through RefreshDrawings.
        /// </summary>
        void InitializeComponents()
        {
            _answer_layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = 0,
                Spacing = 0
            };
            BuildShortAnswer();
            _answer_layout.Children.Add(_layout_imagepanel);

            BuildQuestion();
            BuildContent();

            var _mainLayout = new StackLayout
            {
                Spacing = 0,
                Padding = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                    {
                        BuildTitle(),
                        Utility.DrawLine(GRAY_LINE,Utility.ScreenWidth,1),
                        _webView,
                        _answer_layout,
                        BuildBottomNav()
                    }
            };
            // Places the main layout below the nav bar, at full parent width and with the parent's
            // height minus NAV_BAR_HEIGHT.
            _page_layout.Children.Add(_mainLayout, Constraint.Constant(0), Constraint.Constant(NAV_BAR_HEIGHT), Constraint.RelativeToParent((parent) =>
            {
                return parent.Width;
            }), Constraint.RelativeToParent((parent) =>
            {
                return parent.Height - NAV_BAR_HEIGHT;
            }));

            Content = _popupLayout;
        }

        /// <summary>
        /// Builds a 4-row, 2-column grid: title, a 1-unit divider, the thumbnail strip, and two
        /// buttons. The row heights (TITLE_LINE_HEIGHT - 1) + 1 + IMAGE_LIST_HEIGHT +
        /// BUTTON_HEIGHT_LARGE add up to the grid's HeightRequest.
        /// </summary>
        void BuildShortAnswer()
        {
            var _title = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "解答",
                TextColor = TEXT_GRAY,
                FontSize = SIZE_EXTRA_MEDIUM,
                HeightRequest = TITLE_LINE_HEIGHT - 1
            };

            _layout_images = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = IMAGE_LIST_HEIGHT,
            };

           

            _layout_imagepanel = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = TITLE_LINE_HEIGHT + IMAGE_LIST_HEIGHT + BUTTON_HEIGHT_LARGE,
                RowSpacing = 0
            };
            _layout_imagepanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            _layout_imagepanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            _layout_imagepanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(TITLE_LINE_HEIGHT - 1, GridUnitType.Absolute) });
            _layout_imagepanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
            _layout_imagepanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(IMAGE_LIST_HEIGHT, GridUnitType.Absolute) });
            _layout_imagepanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(BUTTON_HEIGHT_LARGE, GridUnitType.Absolute) });

            _layout_imagepanel.Children.Add(_title, 0, 0);
            // The divider and the image strip each span both columns. The title sits only in
            // column 0.
            var _line = Utility.DrawLine(GRAY_LINE, Utility.ScreenWidth, 1, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
            _layout_imagepanel.Children.Add(_line, 0, 1);
            Grid.SetColumnSpan(_line, 2);
            _layout_imagepanel.Children.Add(_layout_images, 0, 2);
            Grid.SetColumnSpan(_layout_images, 2);


            // Each button gets half the width left after three paddings. For example, with a 375
            // width and a padding of 10, (375 - 30) * 0.5 = 172.5.
            var _selectHandWriting = new Button
            {
                Text = LABEL_SELECT_HAND_WRITING,
                Style = (Style)Application.Current.Resources[THEME_BUTTON_STYLE],
                WidthRequest = (Utility.ScreenWidth - PADDING_VALUE * 3) * 0.5,
                VerticalOptions = LayoutOptions.Center,
                Command = new Command(async () =>
                {
                    // Opens a blank pad for the current question: no bytes and an empty Url.
                    // Submitted is true, the same flag used when opening an existing image.
                    var _data = new DrawingPadViewModel
                    {
                        Question = _viewModel.Questions[_viewModel.CurrentCount],
                        Submitted = true,
                        Bytes = null,
                        Url = string.Empty
                    };
                    await Navigation.PushModalAsync(new DrawingPadPage(_data));
                })
            };
            // Set disabled here, like the picture button below.
            _selectHandWriting.IsEnabled = false;
            _layout_imagepanel.Children.Add(_selectHandWriting, 0, 3);

            var _selectPic = new Button
            {
                Text = LABEL_SELECT_PIC,
                Style = (Style)Application.Current.Resources[THEME_BUTTON_STYLE],
                WidthRequest = (Utility.ScreenWidth - PADDING_VALUE * 3) * 0.5,
                VerticalOptions = LayoutOptions.Center,
                Command = new Command(async () =>
                {
                    // The strip is redrawn only when SelectPicture returns a non-null file.
                    // RefreshDrawings reads the current question's Images.
                    var _selectedFile = await _viewModel.SelectPicture();
                    if (_selectedFile != null)
                    {
                        await RefreshDrawings();
                   }
                })
            };
            _selectPic.IsEnabled = false;
            _layout_imagepanel.Children.Add(_selectPic, 1, 3);
        }

        void BuildQuestion()
        {
            // The height subtracts two nav-bar heights, the title row and the whole image panel
            // from the screen height. For example, 800 - 2*50 - 40 - 200 = 460. The panel's height
            // counts even when it is hidden.
            _webView = new WebView
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = Utility.ScreenWidth,
                HeightRequest = Utility.ScreenHeight - NAV_BAR_HEIGHT * 2 - TITLE_LINE_HEIGHT - _layout_imagepanel.HeightRequest
            };
            // The web page follows the view model's QuestionSource property, not the Question
            // object directly.
            _webView.SetBinding(WebView.SourceProperty, QuestionViewModel.QuestionSourcePropertyName);
        }

        /// <summary>
        /// Horizontal row with the question type on the left and the score and "current/total"
        /// progress at the right end.
        /// </summary>
        StackLayout BuildTitle()
        {

            var _typeTitle = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = TEXT_GRAY,
                FontSize = SIZE_EXTRA_MEDIUM,
            };
            _typeTitle.SetBinding(Label.TextProperty, QuestionViewModel.QuestionTypePropertyName);

            var _progress = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                TextColor = TEXT_GRAY,
                FontSize = SIZE_SMALL
            };
            _progress.SetBinding(Label.TextProperty, QuestionViewModel.CurrentCountDisplayPropertyName);
            return new StackLayout
            {
                Padding = new Thickness(PADDING_VALUE, 0, PADDING_VALUE, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = TITLE_LINE_HEIGHT - 1,
                Children =
                    {
                        _typeTitle,
                        _score,
                        _progress
                    }
            };

        }

        /// <summary>
        /// Keeps child 0, the image panel. It drops the result view added by the previous
        /// BuildContent call; with one such view at a time, count is at most 2.
        /// </summary>
        void RemoveAnswerLayout()
        {
            var count = _answer_layout.Children.Count();
            if (count > 1)
            {
                for (var i = 1; i < count; i++)
                {
                    _answer_layout.Children.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Rebuilds the answer area for Questions[CurrentCount]. The fill-in and
        /// question-and-answer types show the picture panel and its thumbnails. Single choice and
        /// multiple choice share SingleSelectionResult, where true marks single choice. True/false
        /// uses TrueFalseResult. Any other type string adds no result view and leaves the panel's
        /// visibility as it was.
        /// </summary>
        async void BuildContent()
        {
            RemoveAnswerLayout();
            var type = _viewModel.Questions[_viewModel.CurrentCount].QuestionType;
            // Shows "得分: Score/SValue", for example "得分: 3/5" for 3 points out of 5.
            _score.Text = "得分: " + _viewModel.Questions[_viewModel.CurrentCount].Score + "/" + _viewModel.Questions[_viewModel.CurrentCount].SValue;
            switch (type)
            {
                case "填空":
                case "问答":
                    _layout_imagepanel.IsVisible = true;
                    await RefreshDrawings();
                    break;
                case "单选":
                    _layout_imagepanel.IsVisible = false;
                    _singleSelectionResult = new SingleSelectionResult(_viewModel.Questions[_viewModel.CurrentCount], true, ANSWER_RESULT_LIST_HEITH);
                    _answer_layout.Children.Add(_singleSelectionResult.AnswerView);
                    break;
                case "多选":
                    _layout_imagepanel.IsVisible = false;
                    _singleSelectionResult = new SingleSelectionResult(_viewModel.Questions[_viewModel.CurrentCount], false, ANSWER_RESULT_LIST_HEITH);
                    _answer_layout.Children.Add(_singleSelectionResult.AnswerView);
                    break;
                case "判断":
                    _layout_imagepanel.IsVisible = false;
                    _trueFalseResult = new TrueFalseResult(_viewModel.Questions[_viewModel.CurrentCount], ANSWER_RESULT_LIST_HEITH);
                    _answer_layout.Children.Add(_trueFalseResult.AnswerView);
                    break;
            }
        }

        View BuildBottomNav()
        {
            // The second argument is true only for EnumExamType.Exam. The complete button's label
            // is the favourite label.
            var _navBar = new QuestionNavbar(false, _viewModel.ExamType == EnumExamType.Exam, LABEL_MY_ANSWER_FAVOURITE);

            // Next is clamped at the last index. At the end the index stays the same, but the page
            // is still refreshed. UpdateViewModel runs first so the bound title and web view match
            // the content BuildContent rebuilds.
            _navBar.RightClick += (object sender, EventArgs e) =>
            {
                if (_viewModel.CurrentCount < _viewModel.TotalQuestionNumber - 1)
                {
                    _viewModel.CurrentCount = _viewModel.CurrentCount + 1;
                }
                UpdateViewModel();
                BuildContent();
            };

            // Previous is clamped at index 0 in the same way.
            _navBar.LeftClick += (object sender, EventArgs e) =>
            {
                if (_viewModel.CurrentCount > 0)
                {
                    _viewModel.CurrentCount = _viewModel.CurrentCount - 1;
                }
                UpdateViewModel();
                BuildContent();
            };

            _navBar.CompleteClick += async (object sender, EventArgs e) =>
            {
                // The complete button adds the current question's ID, as a string, to favourites.
                await _viewModel.AddFavouriteQuestion(_viewModel.Questions[_viewModel.CurrentCount].ID.ToString());
            };

            return _navBar.BuildControls();
        }

        /// <summary>
        /// Pushes the current question's content and type into bound properties and forms a 1-based
        /// progress string. CurrentCount 0 of 10 questions gives "1/10".
        /// </summary>
        void UpdateViewModel()
        {
            _viewModel.QuestionContent = _viewModel.Questions[_viewModel.CurrentCount].Content;
            _viewModel.QuestionType = _viewModel.Questions[_viewModel.CurrentCount].QuestionType;
            _viewModel.CurrentCountDisplay = string.Format("{0}/{1}", _viewModel.CurrentCount + 1, _viewModel.TotalQuestionNumber);
        }

        /// <summary>
        /// Clears the strip, then adds one Image per entry in the current question's Images. When
        /// Images is null, the strip stays empty.
        /// </summary>
        async Task RefreshDrawings()
        {
            _layout_images.Children.Clear();
            ImageSource _newImage = null;
            Image _cloneImage = null;
            var _bytes = _viewModel.Questions[_viewModel.CurrentCount].Images;
            if (_bytes != null )
            {
                try
                {
                    foreach (var file in _bytes)
                    {
                        // Copied into a per-iteration local so each stream factory and tap handler
                        // keeps its own image's bytes. The factory returns a new MemoryStream each
                        // time it is called, so the image can be reloaded.
                        var _bytesCopy = file.Bytes;
                        _newImage = ImageSource.FromStream(() => { return new MemoryStream(_bytesCopy); });
                        _cloneImage = new Image
                        {
                            Source = _newImage,
                            HeightRequest = IMAGE_LIST_HEIGHT
                        };

                        var path = file.Path;

                        _cloneImage.GestureRecognizers.Add(new TapGestureRecognizer(async (sender, e) =>
                        {
                            // The Question is read when the tap happens, so it is the question on
                            // screen at that moment, together with this thumbnail's path and
                            // bytes.
                            await Navigation.PushModalAsync(new DrawingPadPage(new DrawingPadViewModel { Url = path, Bytes = _bytesCopy, Submitted = true, Question = _viewModel.Questions[_viewModel.CurrentCount] }));
                        }));
                        _layout_images.Children.Add(_cloneImage);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Drops the drawing-save subscription before the base back handling, so saves are no
        /// longer applied to this page.
        /// </summary>
        protected override void BackTap_Tapped(object sender, EventArgs e)
        {
            MessagingCenter.Unsubscribe<DrawingPadViewModel, Question>(this, MODAL_DRAWING_SAVE);
            base.BackTap_Tapped(sender, e);
        }

        #endregion

       
    }

}
