/*
 * Shows one handwritten answer image for a question as a modal page, in one of two modes chosen
 * once at construction from whether the view model has Bytes. In drawing mode a DrawingView
 * collects strokes, and the navbar's save button has the platform IDrawingImage service render
 * them to PNG. The PNG is uploaded, its host-less path goes into the question's Answer and Images
 * lists, the updated question is announced with MODAL_DRAWING_SAVE, and the page closes. In
 * viewing mode the stored bytes are shown, and a delete icon removes the image from the question
 * and asks the view model to delete it. Save, delete and back all close with PopModalAsync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using BrireRel.CustomControls;
using BrireRel.Dependency;
using BrireRel.Helpers;
using BrireRel.Model;
using BrireRel.ViewModels;
using Xamarin.Forms;

namespace BrireRel.Pages
{
    /// <summary>
    /// Modal handwriting pad. Without Bytes it offers a drawing surface whose strokes are saved as
    /// an uploaded answer image; with Bytes it shows that image, which can be deleted unless the
    /// exam is submitted.
    /// </summary>
    public class DrawingPadPage : BaseContentPage
    {
        private DrawingPadViewModel _viewModel;
        /// <summary>
        /// Created only in drawing mode; Save reads it and is wired only in that mode.
        /// </summary>
        private DrawingView _drawingView;

        public DrawingPadPage(DrawingPadViewModel viewModel)
        {
            _viewModel = viewModel;
            BindingContext = _viewModel;

            InitializeNavbar(ConstantValue.LABEL_SELECT_HAND_WRITING);
            InitializeComponents();
        }

        void InitializeComponents()
        {
            View content;
            // The mode is fixed here, so setting Bytes later does not rebuild the page.
            if (_viewModel.Bytes != null)
            {
                // Copied to a local so the stream factory captures this array; each call of the
                // factory opens a new MemoryStream over the same bytes.
                var bytes = _viewModel.Bytes;
                content = new Image
                {
                    Source = ImageSource.FromStream(() => new MemoryStream(bytes)),
                    Aspect = Aspect.AspectFit
                };

                if (!_viewModel.Submitted)
                {
                    var delete_image = new Image
                    {
                        Source = "Images/icon_delete",
                        Aspect = Aspect.AspectFit,
                        WidthRequest = ConstantValue.ICON_HEIGHT,
                        HeightRequest = ConstantValue.ICON_HEIGHT,
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center
                    };
                    var delete_tap = new TapGestureRecognizer();
                    delete_tap.Tapped += async (sender, e) => await Delete();
                    delete_image.GestureRecognizers.Add(delete_tap);
                    // Goes in column 2, row 0 of the navbar grid, the same cell the save button
                    // takes in drawing mode.
                    _baseNavbar.Children.Add(delete_image, 2, 0);
                }
            }
            else
            {
                _drawingView = new DrawingView
                {
                    BackgroundColor = ConstantValue.BG_WHITE,
                    IsEnabled = !_viewModel.Submitted
                };
                content = _drawingView;

                if (!_viewModel.Submitted)
                {
                    var save_button = new Button
                    {
                        Text = ConstantValue.LABEL_SAVE,
                        Style = (Style)Application.Current.Resources[ConstantValue.THEME_BUTTON_STYLE],
                        HeightRequest = 30,
                        WidthRequest = 60,
                        FontSize = ConstantValue.SIZE_MEDIUM,
                        VerticalOptions = LayoutOptions.Center
                    };
                    // Bound by its literal name to the flag that Save switches off and on.
                    save_button.SetBinding(Button.IsEnabledProperty, "EnableSave");
                    save_button.Clicked += async (sender, e) => await Save();
                    _baseNavbar.Children.Add(save_button, 2, 0);
                }
            }

            _page_layout.Children.Add(content,
                Constraint.Constant(0),
                Constraint.Constant(ConstantValue.NAV_BAR_HEIGHT),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height - ConstantValue.NAV_BAR_HEIGHT));

            Content = CreateLoadingIndicatorRelativeLayout(_page_layout);
        }

        /// <summary>
        /// The platform draws the strokes into an image, which is uploaded; its server path joins
        /// the question's answers and the exam pages hear of it. Nothing drawn, nothing saved.
        /// </summary>
        async Task Save()
        {
            if (_drawingView.Strokes.Count == 0)
                return;

            // Switched off during rendering and upload so that a second tap cannot start another
            // upload, and switched back on at the end even when no url comes back, so the user can
            // try again.
            _viewModel.EnableSave = false;
            // Width and Height are -1 until the view is laid out, so the screen size is used
            // instead; with a 360 by 640 screen and a 50 bar, the image would be 360 by 590.
            double width = _drawingView.Width > 0 ? _drawingView.Width : Utility.ScreenWidth;
            double height = _drawingView.Height > 0 ? _drawingView.Height : Utility.ScreenHeight - ConstantValue.NAV_BAR_HEIGHT;
            var bytes = await DependencyService.Get<IDrawingImage>().ToPngAsync(_drawingView.Strokes, width, height, _drawingView.StrokeColor, _drawingView.StrokeWidth);

            var url = await _viewModel.UploadImageAsync(bytes);
            if (!string.IsNullOrEmpty(url))
            {
                // Keeps only the part after SERVER_HOST; Delete strips the same prefix, so the two
                // paths compare equal.
                var path = url.Replace(ConstantValue.SERVER_HOST, string.Empty);
                var question = _viewModel.Question;
                // The question may arrive with null lists, so each one is created before its first
                // entry.
                if (question.Answer == null)
                    question.Answer = new List<string>();
                question.Answer.Add(path);
                if (question.Images == null)
                    question.Images = new List<QuestionImage>();
                // The rendered bytes are stored beside the path.
                question.Images.Add(new QuestionImage { Path = path, Bytes = bytes });

                // Subscribers receive the same Question object, which now holds the new path.
                MessagingCenter.Send<DrawingPadViewModel, Question>(_viewModel, ConstantValue.MODAL_DRAWING_SAVE, question);
                await Navigation.PopModalAsync();
            }
            _viewModel.EnableSave = true;
        }

        async Task Delete()
        {
            // Stripped the same way as in Save so it matches the stored paths; RemoveAll drops
            // every image with that path.
            var path = _viewModel.Url.Replace(ConstantValue.SERVER_HOST, string.Empty);
            if (_viewModel.Question.Images != null)
                _viewModel.Question.Images.RemoveAll(i => i.Path == path);
            // Not awaited, so the modal closes without waiting for the delete.
            _viewModel.DeleteImageAsync();
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// The page sits on the modal stack, so back closes it with a modal pop.
        /// </summary>
        protected override async void BackTap_Tapped(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
