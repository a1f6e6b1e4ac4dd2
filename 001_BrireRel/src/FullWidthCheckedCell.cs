/*
 * List cell that shows a check icon beside a class name, with a thin divider under both. The grid
 * has a fixed 30-unit icon column and a star column for the label, and two rows whose heights add
 * up to the cell height. The icon's visibility and the label text come from bindings to Selected
 * and ClassName on the row's item.
 */
using Xamarin.Forms;
using BrireRel.Helpers;

namespace BrireRel
{
    public class FullWidthCheckedCell : ViewCell
    {
        public FullWidthCheckedCell ()
        {
            var content = new Grid {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = ConstantValue.LIST_VIEW_CELL_HEIGHT,
                Padding = new Thickness ((double)ConstantValue.PADDING_VALUE, 0, (double)ConstantValue.PADDING_VALUE, 0),
                RowSpacing = 0,
            };
            content.ColumnDefinitions.Add (new ColumnDefinition {
                Width = new GridLength (30, GridUnitType.Absolute)
            });
            content.ColumnDefinitions.Add (new ColumnDefinition {
                Width = new GridLength (1, GridUnitType.Star)
            });
            // The top row is one unit shorter than the cell so the one-unit divider row fits; a
            // cell height of 44 gives rows of 43 and 1.
            content.RowDefinitions.Add (new RowDefinition {
                Height = new GridLength (ConstantValue.LIST_VIEW_CELL_HEIGHT - 1, GridUnitType.Absolute)
            });
            content.RowDefinitions.Add (new RowDefinition {
                Height = new GridLength (1, GridUnitType.Absolute)
            });

            var checked_image = new Image {
                Source = "Images/icon_checked",
                Aspect = Aspect.AspectFit,
                HeightRequest = ConstantValue.ICON_HEIGHT,
                WidthRequest = ConstantValue.ICON_HEIGHT,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
            };

            checked_image.SetBinding (VisualElement.IsVisibleProperty, "Selected");
             

            var gradeclasslabel = new Label {
                TextColor = ConstantValue.TEXT_GRAY,
                HeightRequest = (ConstantValue.LIST_VIEW_CELL_HEIGHT - 1),
                YAlign = TextAlignment.Center};
            var line_label = Utility.DrawLine (ConstantValue.GRAY_LINE, Utility.ScreenWidth, 1);
            gradeclasslabel.SetBinding (Label.TextProperty, "ClassName");
            content.Children.Add (checked_image, 0, 0);

            content.Children.Add (gradeclasslabel, 1, 0);
            content.Children.Add (line_label, 0, 1);
            // The divider sits in row 1 and spans both columns, running under the icon and the
            // label.
            Grid.SetColumnSpan (line_label, 2);
            View = content;
        }

    }
}
