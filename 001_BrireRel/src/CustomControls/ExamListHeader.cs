/*
 * Builds a list header cell of fixed height with a white background. It shows the bound MonthValue
 * text in the theme colour. The label is inset from the left edge by PADDING_VALUE and vertically
 * centred within the cell height.
 */
using Xamarin.Forms;
using BrireRel.Helpers;

namespace BrireRel.CustomControls
{
    public class ExamListHeader : ViewCell
    {
        public ExamListHeader()
        {
            var header = new RelativeLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = ConstantValue.LIST_VIEW_CELL_HEIGHT,
                BackgroundColor = Color.White
            };

            Height = ConstantValue.LIST_VIEW_CELL_HEIGHT;
            var month = new Label { TextColor = ConstantValue.THEME_COLOR, HeightRequest = ConstantValue.LIST_VIEW_CELL_HEIGHT, VerticalTextAlignment = TextAlignment.Center};

            month.SetBinding(Label.TextProperty, "MonthValue");

            // The label is given the full screen width, so long text runs past the right edge
            // instead of wrapping.
            header.Children.Add(month, Constraint.Constant(ConstantValue.PADDING_VALUE), Constraint.Constant(0), Constraint.Constant(Utility.ScreenWidth), Constraint.Constant(ConstantValue.LIST_VIEW_CELL_HEIGHT));

            View = header;
        }
    }
}
