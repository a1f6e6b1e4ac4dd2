/*
 * Builds a list cell that shows the bound item as white text over a dark green rounded bar, with a
 * small white dot near the bar's left end. The label's text binds to the whole binding context, so
 * each item is shown as text directly. A RelativeLayout ties the green bar's width to the label's
 * measured width plus padding on both sides, so the bar grows with the text while its height stays
 * fixed at 15.
 */
using BrireRel.Helpers;
using Xamarin.Forms;

namespace BrireRel.CustomControls
{
    public class HomeMessageGreenListCell : ViewCell
    {
        public HomeMessageGreenListCell()
        {
            Label lblFileName = new Label
            {
                FontSize = ConstantValue.SIZE_MEDIUM,
                TextColor = ConstantValue.TEXT_WHITE,
                HorizontalOptions = LayoutOptions.Start,
                YAlign = TextAlignment.Center,
                HeightRequest = 15,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            lblFileName.SetBinding(Label.TextProperty, ".");

            LocalRoundedBoxView colorRectangle = new LocalRoundedBoxView
            {
                CornerRadius = 2.5,
               
                WidthRequest = 5,
                HeightRequest = 5,
                BackgroundColor = Color.Transparent,
                Color = ConstantValue.BG_WHITE,
            };
            BoxView messageBackgroudColor = new LocalRoundedBoxView
            {
                CornerRadius = 5,
                
                BackgroundColor = Color.Transparent,
                Color = ConstantValue.TEXT_DARK_GREEN
            };
            messageBackgroudColor.WidthRequest = lblFileName.WidthRequest;

            RelativeLayout relativeLayout;
            relativeLayout = new RelativeLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Center,
            };
            relativeLayout.Children.Add(
                messageBackgroudColor,
                Constraint.Constant(0), Constraint.Constant(0),
                Constraint.RelativeToView(lblFileName, (parent, view) => view.Width + (2 * ConstantValue.PADDING_VALUE)),
                Constraint.Constant(15)
                );
            // Null width and height constraints leave the dot at its requested 5x5 size, placed 5
            // units in from the bar's top-left corner.
            relativeLayout.Children.Add(colorRectangle,
                Constraint.Constant(5), Constraint.Constant(5),
                null,
                null);
            // The label is inset by PADDING_VALUE, which matches the two paddings added to the bar
            // width, so the text sits centred with equal margins.
            relativeLayout.Children.Add(lblFileName, Constraint.Constant(ConstantValue.PADDING_VALUE),
                 Constraint.Constant(0));
            this.View = relativeLayout;
        }

    }
}
