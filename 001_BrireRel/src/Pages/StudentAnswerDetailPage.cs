/*
 * Builds a page showing one student's answer to one question: the question type, the question HTML
 * in a web view, and then either the student's answer images or a result view for choice and
 * true/false questions. The constructor resolves the view model, sets up the nav bar, stores the
 * item and only then builds the controls, because the build reads the item throughout. Answer
 * images load after the page is built, from disk first and then from the server through the view
 * model, and each one opens a drawing pad when tapped. Everything is placed in _page_layout, which
 * is not declared in this class, below the nav bar.
 */
using BrireRel.Helpers;
using BrireRel.Model;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using BrireRel.ViewModels;
using BrireRel.CustomControls;
using BrireRel.Dependency;
using Autofac;

namespace BrireRel.Pages
{
  public class StudentAnswerDetailPage : BaseContentPage
  {
    private StudentAnswerDetailViewModel _viewModel;
    private StudentAnswerStatisticsItem _studentAnswerItem;
    private StackLayout _layout_images;
    private StackLayout _layout_student_answer;
    public StudentAnswerDetailPage(string title, StudentAnswerStatisticsItem studentAnswerItem)
    {
      using (var lifetimeScope = AppContainer.Container.BeginLifetimeScope())
      {
        // The page's own Navigation goes in as a named constructor parameter, so the view model
        // works with this page's navigation stack.
        _viewModel = AppContainer.Container.Resolve<StudentAnswerDetailViewModel>(new NamedParameter(ConstantValue.PARAMETER_NAVIGATION, this.Navigation));
      }

      InitializeNavbar(title);
      // Must be set before InitializeComponents, which dereferences it right away; a null item
      // would throw there.
      _studentAnswerItem = studentAnswerItem;
      InitializeComponents();

      // Assigned last, after InitializeComponents has added the base layout to _page_layout.
      this.Content = _page_layout;
    }

    private void InitializeComponents()
    {
      // Vertical column holding, in order, the type label, a divider, the question web view and
      // the answer section.
      var _layout_base = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Vertical, Padding = ConstantValue.PADDING_VALUE, Spacing = ConstantValue.CONTROL_SPACING };

      //展示图片section
      _layout_images = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal };

      var question_type = new Label { Text = _studentAnswerItem.QuestionType, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, FontSize = ConstantValue.SIZE_EXTRA_MEDIUM, YAlign = TextAlignment.Center, TextColor = ConstantValue.TEXT_GRAY };

      //学生作答section
      _layout_student_answer = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Vertical, Padding = new Thickness(ConstantValue.PADDING_VALUE, 0, ConstantValue.PADDING_VALUE, 0) };

      //题目section
      var _question_content = new HtmlWebViewSource { Html = string.IsNullOrEmpty(_studentAnswerItem.QuestionContent) ? "<p>查看作业试卷</p>" : _studentAnswerItem.QuestionContent };
      // Takes half the screen height; when QuestionContent is null or empty, a short placeholder
      // paragraph is shown instead.
      var webview = new WebView
      {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.Start,
        HeightRequest = (double)(Utility.ScreenHeight / 2),
        WidthRequest = (double)(Utility.ScreenWidth),
        Source = _question_content
      };

      _layout_base.Children.Add(question_type);
      _layout_base.Children.Add(Utility.DrawLine(ConstantValue.GRAY_LINE, Utility.ScreenWidth, 1.0));
      _layout_base.Children.Add(webview);

      // Subjective answers are images, so they get a title row, a divider and the image row, which
      // is filled later. Other types get a result view built at once.
      if (_studentAnswerItem.IsSubjectiveQuestion())
      {
        var _student_answer_title = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, HeightRequest = ConstantValue.TITLE_LINE_HEIGHT, Orientation = StackOrientation.Horizontal };
        _student_answer_title.Children.Add(new Label { Text = ConstantValue.LABEL_QUESTION_STUDENT_ANSWER, TextColor = ConstantValue.TEXT_GRAY, FontSize = ConstantValue.SIZE_EXTRA_MEDIUM, HeightRequest = ConstantValue.TITLE_LINE_HEIGHT, YAlign = TextAlignment.Center, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start });
        _student_answer_title.Children.Add(new Label { Text = _studentAnswerItem.SubjectiveLabel, TextColor = ConstantValue.TEXT_GRAY, FontSize = ConstantValue.SIZE_EXTRA_MEDIUM, HeightRequest = ConstantValue.TITLE_LINE_HEIGHT, YAlign = TextAlignment.Center, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.EndAndExpand });

        //作答 section
        _layout_student_answer.Children.Add(_student_answer_title);
        _layout_student_answer.Children.Add(Utility.DrawLine(ConstantValue.GRAY_LINE, Utility.ScreenWidth, 1.0));
        _layout_student_answer.Children.Add(_layout_images);
        // Returns before any image is loaded; _layout_images is already in the tree, so images
        // appear as they arrive.
        loadAnswerPicture();
      }
      else
        _layout_student_answer.Children.Add(BuildUnsubjectiveAnswerDetail());

      _layout_base.Children.Add(_layout_student_answer);


      // The base layout starts below the nav bar and fills the rest: with a 700-high parent and a
      // 50-high bar, it gets y = 50 and height 650.
      _page_layout.Children.Add(
        _layout_base,
        Constraint.Constant(0),
        Constraint.Constant(ConstantValue.NAV_BAR_HEIGHT),
        Constraint.RelativeToParent((parent) =>
        {
          return parent.Width;
        }),
        Constraint.RelativeToParent((parent) =>
        {
          return parent.Height - ConstantValue.NAV_BAR_HEIGHT;
        })
      );
    }

    /// <summary>
    /// 加载学生回答图片
    /// </summary>
    private void loadAnswerPicture()
    {
      // The background task only posts the work to the main thread, so the loop and the changes to
      // _layout_images run on the UI thread, yielding at each await.
      Task.Factory.StartNew(() =>
        {
          Device.BeginInvokeOnMainThread(
            async () =>
            {
              //加入图片
              if (!string.IsNullOrEmpty(_studentAnswerItem.AnswerString))
              {
                // AnswerString is a comma-separated list of paths; "a.jpg,,b.jpg" splits into
                // three parts, and the empty one is skipped below.
                var tmps = _studentAnswerItem.AnswerString.Split(new char[] { ',' });
                for (int i = 0; i < tmps.Length; i++)
                {
                  if (string.IsNullOrEmpty(tmps[i]))
                    continue;

                  // The same full URL is used as the disk lookup key, for the server request and
                  // for the drawing pad.
                  string path = ConstantValue.SERVER_HOST + tmps[i];
                  //1. 从本地获取图片
                  byte[] bytes = await DependencyService.Get<IPicture>().FetchPictureFromDiskAsync(path);
                  // A null result from disk falls through to the server.
                  if (bytes == null)
                    //2. 从服务器获取图片
                    bytes = await _viewModel.FetchImageAsync(path);

                  // An image that neither source returned is left out silently; the view model has
                  // already shown any error message.
                  if (bytes == null)
                    continue;

                  var answerImage = new Image
                  {
                    HeightRequest = ConstantValue.IMAGE_LIST_HEIGHT,
                    WidthRequest = ConstantValue.IMAGE_LIST_WIDTH,
                    Aspect = Aspect.AspectFill,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Source = ImageSource.FromStream(() => new System.IO.MemoryStream(bytes))
                  };

                  var tapGesture = new TapGestureRecognizer();
                  tapGesture.Tapped += async (sender, e) =>
                    {
                      // Opens the drawing pad modally on this image's URL and bytes, with no
                      // question attached.
                      await Navigation.PushModalAsync(new DrawingPadPage(new DrawingPadViewModel { Url = path, Bytes = bytes, Question = null }));
                    };
                  answerImage.GestureRecognizers.Add(tapGesture);

                  _layout_images.Children.Add(answerImage);
                }
              }
            });
        });
    }

    private View BuildUnsubjectiveAnswerDetail()
    {
      // The type string picks the view: this value gets a TrueFalseResult, and the two values
      // below share SingleSelectionResult.
      if (_studentAnswerItem.QuestionType == "判断")
      {
        var trueFalseResult = new TrueFalseResult(_studentAnswerItem, ConstantValue.RESULT_SQUARE_HEIGHT_EXTRA_LARGE);
        trueFalseResult.LoadAnswerView();
        return trueFalseResult.AnswerView;
      }
      else if (_studentAnswerItem.QuestionType == "单选" || _studentAnswerItem.QuestionType == "多选")
      {
        // The flag is true only for "单选", which tells SingleSelectionResult which of the two
        // choice types it is showing.
        var singleSelection = new SingleSelectionResult(_studentAnswerItem, _studentAnswerItem.QuestionType == "单选", ConstantValue.RESULT_SQUARE_HEIGHT_EXTRA_LARGE);
        singleSelection.LoadAnswerView();
        return singleSelection.AnswerView;
      }

      // Any other objective type gets a plain light gray filler instead of an answer view.
      return new BoxView { BackgroundColor = ConstantValue.BG_LIGHT_GRAY, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
    }
  }
}
