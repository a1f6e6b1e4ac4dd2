/*
 * Shows a read-only, pageable review of questions answered incorrectly, one at a time, starting
 * from the question whose Id matches the given id. The constructor loads the question array into a
 * resolved view model, and UpdateViewModel copies the current question's content, type and
 * "n/total" label into it. The page's labels and web view pick these up through bindings.
 * BuildContent then rebuilds the area under the question for that question's type. The bottom
 * navbar moves CurrentCount within bounds and repeats UpdateViewModel then BuildContent, so both
 * must follow every index change.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Autofac;
using BrireRel.CustomControls;
using BrireRel.Helpers;
using BrireRel.Model;
using BrireRel.ViewModels;
using Xamarin.Forms;

namespace BrireRel.Pages
{
    public class IncorrectAnswerDetailPage : BaseContentPage
    {
        /// <summary>
        /// Resolved once per page; holds the question array, the current index and the bound
        /// display values.
        /// </summary>
        private IncorrectAnswerDetailViewModel _viewModel;

        /// <summary>
        /// Created once and kept for every question; BuildContent re-adds this same instance after
        /// clearing the content area.
        /// </summary>
        private WebView _webView;

        /// <summary>
        /// Replaced each time BuildShortAnswer runs, so RefreshDrawings must run after it to fill
        /// the row now on screen.
        /// </summary>
        private StackLayout _layout_images;

        private StackLayout _content_layout;

        /// <summary>
        /// Also holds the result view for multiple-choice questions, which use the same control.
        /// </summary>
        private SingleSelectionResult _singleSelectionListView;

        private TrueFalseResult _trueFalseListView;

        public IncorrectAnswerDetailPage ( IEnumerable<FavouriteQuestion> questions, string id )
            : base ()
        {
            using ( var scope = AppContainer.Container.BeginLifetimeScope () ) {
                _viewModel = AppContainer.Container.Resolve< IncorrectAnswerDetailViewModel > ();
            }
            _viewModel.Questions = questions.ToArray ();
            // The match compares each question's Id as a string with id, and the first match's
            // index becomes the start position.
            var i = Array.FindIndex ( _viewModel.Questions, q => q.Id.ToString () == id );
            _viewModel.CurrentCount = i;
            _viewModel.TotalQuestionNumber = questions.Count ();
            // Runs before BindingContext is set, so the bindings see the starting question's
            // values from the start.
            UpdateViewModel ();
            BindingContext = _viewModel;
            InitializeNavbar ( ConstantValue.LABEL_INCORRECT_ANSWER );
            InitializePopup ();
            // Builds the views last, after the navbar and popup are set up.
            InitializeComponents ();
        }

        private StackLayout BuildTitle ()
        {
            var label_title = new Label () {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = ConstantValue.TEXT_GRAY,
                FontSize = ConstantValue.SIZE_EXTRA_MEDIUM
            };
            // Binding by property name keeps the title in step with the current question's type.
            label_title.SetBinding ( Label.TextProperty , IncorrectAnswerDetailViewModel.QuestionTypePropertyName );
            var label_index = new Label () {
                HorizontalOptions = LayoutOptions.End ,
                VerticalOptions = LayoutOptions.Center ,
                TextColor = ConstantValue.TEXT_GRAY ,
                FontSize = ConstantValue.SIZE_SMALL
            };
            label_index.SetBinding ( Label.TextProperty , IncorrectAnswerDetailViewModel.CurrentCountDisplayPropertyName );

            var layout_system_question = new StackLayout () {
                Padding = new Thickness ( ConstantValue.PADDING_VALUE , 0 , ConstantValue.PADDING_VALUE , 0 ) ,
                Orientation = StackOrientation.Horizontal ,
                HorizontalOptions = LayoutOptions.FillAndExpand ,
                VerticalOptions = LayoutOptions.Start ,
                HeightRequest = ConstantValue.TITLE_LINE_HEIGHT ,
                Children = {
                    label_title,label_index
                }
            };
            return layout_system_question;
        }

        private void BuildQuestion ()
        {
            _webView = new WebView () {
                VerticalOptions = LayoutOptions.StartAndExpand ,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            _webView.WidthRequest = Utility.ScreenWidth;
            // Height leaves room for two navbar heights, the title line and 50 more; with a 640
            // screen, 44 navbar and 40 title line it comes to 640 - 88 - 40 - 50 = 462.
            _webView.HeightRequest = Utility.ScreenHeight - ConstantValue.NAV_BAR_HEIGHT * 2 - ConstantValue.TITLE_LINE_HEIGHT - 50;
            // The page never sets the source directly; it follows QuestionSource on the view
            // model.
            _webView.SetBinding ( WebView.SourceProperty , IncorrectAnswerDetailViewModel.QuestionSourcePropertyName );
        }

        private View BuildShortAnswer ()
        {
            var label_answer = new Label () {
                HorizontalOptions = LayoutOptions.StartAndExpand ,
                VerticalOptions = LayoutOptions.Center ,
                VerticalTextAlignment = TextAlignment.Center ,
                Text = "解答" ,
                TextColor = ConstantValue.TEXT_GRAY ,
                FontSize = ConstantValue.SIZE_EXTRA_MEDIUM
            };
            // Empty here; RefreshDrawings adds one image per answer path.
            _layout_images = new StackLayout () {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var layout_answer = new StackLayout () {
                Padding = new Thickness ( ConstantValue.PADDING_VALUE , 0 , ConstantValue.PADDING_VALUE , 0 ) ,
                Orientation = StackOrientation.Vertical ,
                HorizontalOptions = LayoutOptions.FillAndExpand ,
                VerticalOptions = LayoutOptions.End ,

                Children = {
                    label_answer,
                    Utility.DrawLine(ConstantValue.TEXT_GRAY,Utility.ScreenWidth,1),
                    _layout_images
                }
            };

            return layout_answer;
        }

        /// <summary>
        /// The body is posted to the main thread, so views are changed there, and the caller
        /// returns before the content is rebuilt.
        /// </summary>
        private async void BuildContent ()
        {
            await Task.Factory.StartNew ( () => {
                Device.BeginInvokeOnMainThread ( () => {
                    // Clearing first drops the previous question's answer view, leaving only the
                    // shared web view before the type-specific part is added.
                    _content_layout.Children.Clear ();
                    _content_layout.Children.Add ( _webView);
                    // A type matching none of the cases shows only the question web view.
                    switch ( _viewModel.Questions[_viewModel.CurrentCount].QuestionType ) {
                    case "填空":
                    case "问答":
                        // Fill-in and question-answer types show the submitted drawings rather
                        // than a choice list.
                        _content_layout.Children.Add ( BuildShortAnswer () );
                        RefreshDrawings ();
                        break;
                    case "单选":
                        // ConvertToQuestion is called per build, so the result list reflects the
                        // question at CurrentCount.
                        _singleSelectionListView = new SingleSelectionResult ( _viewModel.ConvertToQuestion () , true ,ConstantValue .ANSWER_RESULT_LIST_HEITH);
                        _content_layout.Children.Add ( _singleSelectionListView.AnswerView);
                        break;
                    case "多选":
                        _singleSelectionListView = new SingleSelectionResult ( _viewModel.ConvertToQuestion () , true ,ConstantValue .ANSWER_RESULT_LIST_HEITH);
                        _content_layout.Children.Add ( _singleSelectionListView.AnswerView );
                        break;
                    case "判断":
                        _trueFalseListView = new TrueFalseResult ( _viewModel.ConvertToQuestion () , ConstantValue.ANSWER_RESULT_LIST_HEITH);
                        _content_layout.Children.Add ( _trueFalseListView.AnswerView);
                        break;
                    }
                } );
            } );
        }

        private View BuildBottomNav ()
        {
            var question_navbar = new QuestionNavbar ( false , true , ConstantValue.LABEL_QUESTION_UNDERSTOOD );
            question_navbar.RightClick += ( object sender,EventArgs e ) => {
                // At the last question the index stays put, but the view model and content are
                // still refreshed.
                if ( _viewModel.CurrentCount < _viewModel.TotalQuestionNumber - 1 ) {
                    _viewModel.CurrentCount++;
                }
                UpdateViewModel ();
                BuildContent ();
            };
            question_navbar.LeftClick += ( object sender , EventArgs e ) => {
                // At the first question the index stays at 0, and the same question is rebuilt.
                if ( _viewModel.CurrentCount > 0 ) {
                    _viewModel.CurrentCount--;
                }
                UpdateViewModel ();
                BuildContent ();
            };
            question_navbar.CompleteClick += async ( object sender , EventArgs e ) => {
                // Marks the current question as understood through the view model; the index and
                // content are left as they are.
                await _viewModel.UpdateFavourite ();
            };
          return question_navbar.BuildControls ();
        }

        private void UpdateViewModel ()
        {
            _viewModel.QuestionContent = _viewModel.Questions[_viewModel.CurrentCount].Content;
            _viewModel.QuestionType = _viewModel.Questions[_viewModel.CurrentCount].QuestionType;
            // Shown one-based: index 2 of 10 questions displays "3/10".
            _viewModel.CurrentCountDisplay = string.Format ( "{0}/{1}" , _viewModel.CurrentCount + 1 , _viewModel.TotalQuestionNumber );
        }

        private void InitializeComponents ()
        {
            // Must exist before BuildContent, whose queued work clears and fills it.
            _content_layout = new StackLayout () {
                Orientation = StackOrientation.Vertical ,
                HorizontalOptions = LayoutOptions.CenterAndExpand ,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // BuildQuestion has to run first because BuildContent adds _webView.
            BuildQuestion ();
            BuildContent ();

            var layout = new StackLayout () {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    BuildTitle(),
                    Utility.DrawLine(ConstantValue.BG_LIGHT_GRAY, Utility.ScreenWidth, 1),
                    _content_layout,
                    BuildBottomNav()
                }
            };

            // Placed below the top navbar, taking the parent's full width and its height less one
            // navbar height.
            _page_layout.Children.Add (
                layout ,
                Constraint.Constant ( 0 ) ,
                Constraint.Constant ( ConstantValue.NAV_BAR_HEIGHT ) ,
                Constraint.RelativeToParent ( ( RelativeLayout parent ) => parent.Width ) ,
                Constraint.RelativeToParent ( ( RelativeLayout parent ) => parent.Height - ConstantValue.NAV_BAR_HEIGHT )
            );
            Content = _popupLayout;
        }

        /// <summary>
        /// Shows the current question's answer images, fetched by their server paths. The image
        /// row is cleared first so drawings from the previous question are dropped; a move to
        /// another question meanwhile leaves the new row to its own refresh.
        /// </summary>
        async void RefreshDrawings ()
        {
            // Holds the row that was current when the refresh began, so every image from this call
            // goes into that row.
            var layout = _layout_images;
            layout.Children.Clear ();
            var answer = _viewModel.Questions[_viewModel.CurrentCount].Answer;
            if ( answer == null )
                return;
            foreach ( string path in answer ) {
                byte[] bytes = await _viewModel.FetchImageAsync ( ConstantValue.SERVER_HOST + path );
                // Images that fail to load are skipped, and the rest still show.
                if ( bytes == null )
                    continue;

                var image = new Image {
                   Aspect=Aspect.AspectFill, Source = ImageSource.FromStream(() => new System.IO.MemoryStream( bytes))
                };
                var viewTapped = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                viewTapped.Tapped += async (sender, e) => {
                    // Opens the drawing pad marked as submitted, passing the already fetched bytes
                    // and this image's own path.
                    await Navigation.PushModalAsync (new DrawingPadPage (new DrawingPadViewModel() { Url = path,Submitted = true,Bytes = bytes,Question = _viewModel.ConvertToQuestion()} ));
                };
                image.GestureRecognizers.Add(viewTapped);
                layout.Children.Add (image);
            }
        }


        protected override void OnAppearing ()
        {
            // Adds nothing beyond the base behaviour; all building happens in the constructor.
            base.OnAppearing ();
        }
    }
}
