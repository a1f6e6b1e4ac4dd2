/*
 * Groups static helpers shared across the app: public screen-size fields with a height ratio
 * derived from them, a device id resolved from the Autofac container, factories for BoxView lines,
 * a random digit string, plain string joining, and image fetch and upload. The two image methods
 * resolve IImageService, await it, and on an error show an alert on the main thread and return
 * null. Callers of those two methods must check for null before using the result.
 */
using Autofac;
using BrireRel.Helpers;
using BrireRel.Network;
using BrireRel.Repository.Abstract;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using IDevice = XLabs.Platform.Device.IDevice;

namespace BrireRel
{
    public static class Utility
    {
        /// <summary>
        /// Public mutable fields that start at 0; until assigned, ScreenHeightRatio also reads 0.
        /// </summary>
        public static int ScreenWidth;
        public static int ScreenHeight;

        /// <summary>
        /// The screen height against the 640 units the layouts were drawn for; sizes that scale
        /// with the screen are multiplied by it.
        /// </summary>
        public static double ScreenHeightRatio
        {
            // Dividing by 640d keeps the result fractional: a height of 800 gives 1.25 and 1280
            // gives 2.0, where integer division would have turned 800 into 1.
            get { return ScreenHeight / 640d; }
        }

        public static string DeviceID
        {
            get
            {
                // Resolves IDevice each time the property is read and returns its Id.
                using (var scope = AppContainer.Container.BeginLifetimeScope())
                {
                    var phone = AppContainer.Container.Resolve<IDevice>();
                    return phone.Id;
                }
            }
        }

        /// <summary>
        /// The three overloads differ only in which layout options they set; any option not passed
        /// keeps the BoxView default.
        /// </summary>
        public static BoxView DrawLine(Color color, double width, double height)
        {
            var line = new BoxView()
            {
                Color = color,
                WidthRequest = width,
                HeightRequest = height
            };
            return line;
        }

        /// <summary>
        /// The single LayoutOptions argument sets VerticalOptions only.
        /// </summary>
        public static BoxView DrawLine(Color color, double width, double height, LayoutOptions layout)
        {
            var line = new BoxView()
            {
                Color = color,
                WidthRequest = width,
                HeightRequest = height,
                VerticalOptions = layout
            };
            return line;
        }
        public static BoxView DrawLine(Color color, double width, double height, LayoutOptions layout, LayoutOptions horizontalLayout)
        {
            var line = new BoxView()
            {
                Color = color,
                WidthRequest = width,
                HeightRequest = height,
                VerticalOptions = layout,
                HorizontalOptions = horizontalLayout
            };
            return line;
        }

        /// <summary>
        /// Each pass appends one digit from 0 to 9, since the upper bound of Next is exclusive; a
        /// length of 4 may give "0371", leading zeros kept because the result is a string, and a
        /// length of 0 or less gives an empty string.
        /// </summary>
        public static string GenerateRandomNumber(int length)
        {
            string result = string.Empty;
            var random = new Random();
            for (int i = 0; i < length; i++)
            {
                result += random.Next(0, 10);
            }
            return result;
        }

        /// <summary>
        /// Joins the items with no separator: ["a", "b"] gives "ab", an empty list gives an empty
        /// string, and null items add nothing.
        /// </summary>
        public static string ConvertList(List<string> values)
        {
            var result = string.Empty;
            foreach (var v in values)
            {
                result += v;
            }
            return result;
        }

        public static async Task<byte[]> FetchImageAsync(string url)
        {
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                var imageService = AppContainer.Container.Resolve<IImageService>();
                ServiceResponse<byte[]> response = await imageService.FetchImage(url);
                // When Error is set, Value is ignored and the caller gets null.
                if (response.Error != null)
                {
                    // Not awaited, so a caller blocking on the result does not wait for the tap.
                    Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.DisplayAlert(ConstantValue.ALERT_ERROR_SERVER, response.Error.Message, "好的"));
                    return null;
                }
                return response.Value;
            }
        }

        public static async Task<string> UploadImageAsync(byte[] imageBytes)
        {
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                var imageService = AppContainer.Container.Resolve<IImageService>();
                // Returns the service's string Value on success, or null after showing the alert
                // when Error is set.
                ServiceResponse<string> response = await imageService.UploadAnswerImage(imageBytes);
                if (response.Error != null)
                {
                    // Not awaited, so a caller blocking on the result does not wait for the tap.
                    Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.DisplayAlert(ConstantValue.ALERT_ERROR_SERVER, response.Error.Message, "好的"));
                    return null;
                }
                return response.Value;
            }
        }

    }
}
