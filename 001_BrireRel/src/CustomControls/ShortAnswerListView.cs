/*
 * Builds one answer row for a short-answer question: an index label, a horizontally scrolling
 * strip of answer images, and two buttons that either open a drawing pad or pick a photo. The
 * question's Answer list holds image paths, and LoadImages rebuilds the strip from it, reading
 * each image from disk first and falling back to the server. Picking a photo resizes it, uploads
 * it, caches it on disk, appends its path to Answer, broadcasts the updated question and reloads
 * the strip. Drawing save and delete messages for the same question ID also trigger a reload, and
 * the finished layout is exposed through AnswerView.
 */
using System;
using Autofac;
using System.Collections.Generic;
using Xamarin.Forms;
using BrireRel.Model;
using ExifLib;
using System.Threading.Tasks;
using BrireRel.Helpers;
using Toasts.Forms.Plugin.Abstractions;
using System.IO;
using XLabs.Platform.Services.Media;
using XLabs.Platform.Device;
using System.Linq;
using System.Runtime.Serialization.Json;
using BrireRel.Pages;
using BrireRel.ViewModels;
using BrireRel.Dependency;

namespace BrireRel.CustomControls
{
    public class ShortAnswerListView
    {
        /// <summary>
        /// Holds the thumbnail strip; LoadImages clears and refills it, so LoadView must create it
        /// before the first load.
        /// </summary>
        private StackLayout _image_layout;
        private INavigation _navigation;
        /// <summary>
        /// Row number shown in the index label; even values give a light gray background, odd
        /// values white.
        /// </summary>
        private int _sequence;
        private double _height;
        /// <summary>
        /// When false, both buttons are disabled and the drawing pad is opened with Submitted set
        /// to true.
        /// </summary>
        private bool _enabled;
        private const int BUTTON_WIDTH = 75;
        private const int BUTTON_HEIGHT = 40;
        private const int LABEL_WIDTH = 30;
        private IDevice _device;
        /// <summary>
        /// Generation counter for LoadImages: each reload takes the next value, and an older loop
        /// stops once the counter has moved on. For example, if reloads 1 and 2 overlap, reload 1
        /// sees 2 after its await and returns.
        /// </summary>
        private int _loads;

        public ShortAnswerListView(Question question, double height, INavigation navigation, bool enabled,int sequence = 0)
        {
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                _device = AppContainer.Container.Resolve<IDevice>();
            }            
            _height = height;
            _sequence = sequence;            
            _enabled = enabled;
            CurrentQuestion = question;
            _navigation = navigation;
            // CurrentQuestion and the fields must be set before this point, because LoadView
            // starts LoadImages, which reads them.
            RegisterMessage();
            LoadView();
        }

        public View AnswerView { get; set; }

        public Question CurrentQuestion { get; set; }

        public void RegisterMessage()
        {
            // Save and delete are handled the same way. The message carries a question, and the ID
            // check keeps rows for other questions from reloading.
            MessagingCenter.Subscribe<DrawingPadViewModel, Question>(this, ConstantValue.MODAL_DRAWING_SAVE, (sender, data) =>
            {
                var result = (Question)data;
                if (result.ID == CurrentQuestion.ID)
                {
                    LoadImages();
                }
            });

            MessagingCenter.Subscribe<DrawingPadViewModel, Question>(this, ConstantValue.MODAL_DRAWING_DELETE, (sender, data) =>
            {
                var result = (Question)data;
                if (result.ID == CurrentQuestion.ID)
                {
                    LoadImages();
                }
            });
        }

        public void LoadView()
        {
            var relative_layout = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = _height,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = _sequence % 2 == 0 ? ConstantValue.BG_LIGHT_GRAY : ConstantValue.BG_WHITE
            };

            _image_layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = _height,
                Orientation = StackOrientation.Horizontal
            };

            // LoadImages only queues work, so the strip fills later on the main thread, after
            // AnswerView has already been assigned.
            LoadImages();

            var hand_writing_button = new Button
            {
                Style = (Style)Application.Current.Resources[ConstantValue.THEME_BUTTON_STYLE],
                Text = ConstantValue.LABEL_SELECT_HAND_WRITING,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = BUTTON_WIDTH,
                HeightRequest = BUTTON_HEIGHT,
                FontSize = ConstantValue.SIZE_MEDIUM,
                IsEnabled=_enabled
            };

            var select_pic_button = new Button
            {
                Style = (Style)Application.Current.Resources[ConstantValue.THEME_BUTTON_STYLE],
                Text = ConstantValue.LABEL_SELECT_PIC,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = BUTTON_WIDTH,
                HeightRequest = BUTTON_HEIGHT,
                FontSize = ConstantValue.SIZE_MEDIUM,
                IsEnabled=_enabled
            };

            select_pic_button.Clicked += async (sender, e) =>
            {
                await SelectPicture();
            };

            hand_writing_button.Clicked += async (sender, e) =>
            {
                // A null Bytes and an empty Url open a blank pad for a new drawing; Submitted
                // mirrors the row's read-only state.
                await _navigation.PushModalAsync(new DrawingPadPage(new DrawingPadViewModel { Question = CurrentQuestion, Submitted = !_enabled, Bytes = null, Url = string.Empty }));
            };

            var index_label = new Label
            {
                Text = _sequence + string.Empty,
                TextColor = ConstantValue.TEXT_GRAY,
                WidthRequest = LABEL_WIDTH,
                FontSize = ConstantValue.SIZE_MEDIUM,
                HeightRequest = _height,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            relative_layout.Children.Add(index_label,
                        Constraint.Constant(0), Constraint.Constant(0));

            // Buttons are placed from the right edge: select-picture takes the last BUTTON_WIDTH
            // plus padding, and hand-writing takes the slot before it. The y offset centers the
            // 40-high button, e.g. height 60 gives y = 10.
            relative_layout.Children.Add(hand_writing_button,
                Constraint.Constant(Utility.ScreenWidth - 2 * (BUTTON_WIDTH + ConstantValue.PADDING_VALUE_SMALL)),
                Constraint.Constant((_height - BUTTON_HEIGHT) * 0.5));

            relative_layout.Children.Add(select_pic_button,
                Constraint.Constant(Utility.ScreenWidth - (BUTTON_WIDTH + ConstantValue.PADDING_VALUE_SMALL)),
                Constraint.Constant((_height - BUTTON_HEIGHT) * 0.5));

            // The scroll view fills the gap between the label and the buttons: screen width minus
            // 2 × (75 + padding) minus 30.
            relative_layout.Children.Add(new ScrollView
            {
                Content = _image_layout,
                Orientation = ScrollOrientation.Horizontal
            }, Constraint.Constant(LABEL_WIDTH), Constraint.Constant(0), Constraint.Constant(Utility.ScreenWidth - 2 * (BUTTON_WIDTH + ConstantValue.PADDING_VALUE_SMALL) - LABEL_WIDTH), Constraint.Constant(_height));

            AnswerView = relative_layout;
        }

        public void LoadImages()
        {           
            // The background task only hops back to the main thread, so every change to
            // _image_layout and _loads happens on the UI thread.
            Task.Factory.StartNew(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var load = ++_loads;
                    _image_layout.Children.Clear();
                    var list = CurrentQuestion.Answer;

                    if (list != null)
                    {
                        // A copy: a photo pick adds to the answer from another thread meanwhile.
                        foreach (var path in list.ToList())
                        {                           
                            // A local copy is preferred; if that yields null, the path is fetched
                            // relative to SERVER_HOST. If both yield null, an image with no source
                            // is still added.
                            byte[] bytes = await DependencyService.Get<IPicture>().FetchPictureFromDiskAsync(path) ?? await Utility.FetchImageAsync(ConstantValue.SERVER_HOST + path);
                            // A later reload has cleared the strip and fills it itself.
                            if (load != _loads)
                                return;

                            var image = new Image
                            {
                                Source = bytes == null ? null : ImageSource.FromStream(() => new MemoryStream(bytes)),
                                Aspect = Aspect.AspectFit,
                                WidthRequest = 100,
                                HeightRequest = 75,
                            };

                            var tap_gesture = new TapGestureRecognizer();
                            // Tapping a thumbnail opens the drawing pad with that path and its
                            // bytes, so the existing image can be shown there.
                            tap_gesture.Tapped += async (sender, e) =>
                            {                                    
                                await _navigation.PushModalAsync(new DrawingPadPage(new DrawingPadViewModel { Url = path, Submitted = !_enabled, Bytes = bytes, Question = CurrentQuestion }));
                            };
                            image.GestureRecognizers.Add(tap_gesture);
                            
                            _image_layout.Children.Add(image);
                        }
                    }
                });
            });
        }

        /// <summary>
        /// 选择图片并上传作为问题回答
        /// </summary>
        private async Task<MediaFile> SelectPicture()
        {
            var mediaPicker = _device.MediaPicker;
            // A cancelled or failed pick returns null. The continuation runs off the UI thread and
            // blocks on .Result for both the resize and the upload.
            return await mediaPicker.SelectPhotoAsync(new CameraMediaStorageOptions { DefaultCamera = CameraDevice.Front, MaxPixelDimension = 1024 }).ContinueWith(t =>
            {
                if (t.IsCanceled || t.IsFaulted)
                    return null;
               
                var imageFile = t.Result;               
                
                try
                {                    
                    using (MemoryStream stream = new MemoryStream())
                    {
                        bool rotate = false;
                        // Any EXIF orientation other than TopLeft or Undefined sets rotate, which
                        // is passed on to ResizeImage.
                        switch (imageFile.Exif.Orientation)
                        {
                            case ExifOrientation.TopLeft:
                            case ExifOrientation.Undefined:
                                rotate = false;
                                break;
                            default:
                                rotate = true;
                                break;
                        }

                        imageFile.Source.CopyTo(stream);
                        var originalBytes = stream.ToArray();

                        // UPLOAD_IMAGE_HEIGHT is used as the bound for both dimensions.
                        var resizedBytes = DependencyService.Get<IPicture>().ResizeImage(originalBytes, ConstantValue.UPLOAD_IMAGE_HEIGHT, ConstantValue.UPLOAD_IMAGE_HEIGHT, rotate).Result;

                        var filepath = Utility.UploadImageAsync(resizedBytes).Result;

                        // The path returned by the upload becomes the disk cache key, which lets
                        // LoadImages find the image locally; the save is not awaited.
                        if (!string.IsNullOrEmpty(filepath))
                            DependencyService.Get<IPicture>().SavePictureToDiskAsync(filepath, resizedBytes);

                        if (CurrentQuestion.Answer == null)
                           CurrentQuestion.Answer = new List<string>();

                        // The path is stored without the server host; LoadImages prepends the host
                        // again when it falls back to the network.
                        CurrentQuestion.Answer.Add(filepath.Replace(ConstantValue.SERVER_HOST, string.Empty));

                        // Broadcasts the question with its new answer entry so that subscribers
                        // outside this row can react.
                        MessagingCenter.Send<ShortAnswerListView, Question>(this, ConstantValue.MSG_QUESTION_SELECT_PIC, CurrentQuestion);

                        // Called from the background continuation; LoadImages moves the work to
                        // the main thread itself.
                        LoadImages();
                    }
                }
                catch (Exception e)
                {
                    // Any exception while reading, resizing or uploading is logged, and the pick
                    // then yields null instead of the file.
                    LogMessage.Log(e.Message);
                    return null;
                }
                return imageFile;
            });
        }
    }
}
