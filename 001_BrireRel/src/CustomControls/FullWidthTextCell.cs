/*
 * Builds a list row that shows the bound Text in gray, centred vertically, above a one-unit
 * divider line as wide as the screen, with horizontal padding on both sides.
 */
using Xamarin.Forms;
using BrireRel.Helpers;

namespace BrireRel.CustomControls
{
    public class FullWidthTextCell : ViewCell
    {

        public FullWidthTextCell()
        {
            var stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = ConstantValue.LIST_VIEW_CELL_HEIGHT,
                Padding = new Thickness(ConstantValue.PADDING_VALUE, 0, ConstantValue.PADDING_VALUE, 0),
            };

            var label = new Label
            {
                TextColor = ConstantValue.TEXT_GRAY,
                HeightRequest = ConstantValue.LIST_VIEW_CELL_HEIGHT-1,
                VerticalTextAlignment = TextAlignment.Center,
            };
            label.SetBinding(Label.TextProperty, "Text");

            stackLayout.Children.Add(label);
            stackLayout.Children.Add(Utility.DrawLine(ConstantValue.GRAY_LINE, Utility.ScreenWidth, 1));

            View = stackLayout;
        }
    }
}
