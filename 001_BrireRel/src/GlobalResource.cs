using BrireRel.Helpers;
using Xamarin.Forms;

namespace BrireRel
{
    /// <summary>
    /// The shared styles pages look up in Application.Current.Resources by their ConstantValue key.
    /// </summary>
    public static class GlobalResource
    {
        public static void InitiaizeStyles()
        {
            var resources = Application.Current.Resources;

            resources[ConstantValue.THEME_BUTTON_STYLE] = new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = Button.BackgroundColorProperty, Value = ConstantValue.THEME_COLOR },
                    new Setter { Property = Button.TextColorProperty, Value = ConstantValue.TEXT_WHITE },
                    new Setter { Property = Button.FontSizeProperty, Value = ConstantValue.SIZE_EXTRA_MEDIUM },
                    new Setter { Property = Button.HeightRequestProperty, Value = (double)ConstantValue.BUTTON_HEIGHT },
                    new Setter { Property = Button.BorderWidthProperty, Value = 0d }
                }
            };

            resources[ConstantValue.THEME_LABEL_STYLE] = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = ConstantValue.TEXT_DARK_GRAY },
                    new Setter { Property = Label.FontSizeProperty, Value = ConstantValue.SIZE_EXTRA_MEDIUM },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center }
                }
            };

            resources[ConstantValue.HOME_ENTRY_STYLE] = new Style(typeof(Entry))
            {
                Setters =
                {
                    new Setter { Property = Entry.WidthRequestProperty, Value = (double)ConstantValue.ENTRY_WIDTH },
                    new Setter { Property = Entry.TextColorProperty, Value = ConstantValue.TEXT_DARK_GRAY },
                    new Setter { Property = Entry.PlaceholderColorProperty, Value = ConstantValue.TEXT_GRAY },
                    new Setter { Property = Entry.FontSizeProperty, Value = ConstantValue.SIZE_EXTRA_MEDIUM }
                }
            };

            resources[ConstantValue.SUBJECT_FRAME_STYLE] = new Style(typeof(Frame))
            {
                Setters =
                {
                    new Setter { Property = Frame.PaddingProperty, Value = new Thickness(0) },
                    new Setter { Property = Frame.HasShadowProperty, Value = false },
                    new Setter { Property = Frame.CornerRadiusProperty, Value = 5f }
                }
            };

            resources[ConstantValue.SUBJECT_LABEL_STYLE] = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = ConstantValue.TEXT_WHITE },
                    new Setter { Property = Label.FontSizeProperty, Value = ConstantValue.SIZE_EXTRA_LARGE },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center }
                }
            };
        }
    }
}
