/*
 * Builds one list row for an answer-card entry on an eight-column grid: a delete icon, then the
 * bound question type, count, score and total with fixed captions between them, then an edit icon.
 * The row's shade comes from a counter kept in Application.Current.Properties under "rowIndex".
 * Every constructed cell reads that counter and then advances it, so colours alternate in the
 * order cells are created. Tapping either icon changes no data here. Each tap publishes a
 * MessagingCenter message carrying the texts currently shown in the row, and subscribers handle
 * the rest.
 */
using System;
using BrireRel.Helpers;
using Xamarin.Forms;

namespace BrireRel.CustomControls
{
    public class CreateAnswerCardListCell:ViewCell
    {

        public CreateAnswerCardListCell()
        {
            // The counter is read from app-wide properties rather than from the bound item, so the
            // shade depends on the order in which cells are created, not on which item a cell
            // shows.
            var rowIndex = Convert.ToInt32(Application.Current.Properties["rowIndex"]);
            // Even counter values give a white row and odd ones light gray. A counter of 4 gives
            // white, then 5 is stored, so the next cell built is gray.
            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = ConstantValue.LIST_VIEW_CELL_HEIGHT_SMALL,
                BackgroundColor = rowIndex%2==0?ConstantValue.BG_WHITE:ConstantValue.BG_LIGHT_GRAY,
                Padding = 0,
                ColumnSpacing = 3,
                RowSpacing = 0,
            };
            // Writing the advanced counter back is what makes the next cell take the other shade;
            // without the write-back every row would get the same colour.
            rowIndex++;
            Application.Current.Properties["rowIndex"] = rowIndex;
            // Columns 0, 3, 5 and 7 are fixed at 20 units, and columns 1, 2, 4 and 6 are star
            // columns weighted 1.5, 2, 2 and 1.5. The weights total 7, so column 2 gets 2/7 of the
            // width left after the fixed columns and spacing, and column 1 gets 1.5/7.
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(20, GridUnitType.Absolute)
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1.5, GridUnitType.Star)
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(2, GridUnitType.Star)
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(20, GridUnitType.Absolute)
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(2, GridUnitType.Star)
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width=new GridLength(20,GridUnitType.Absolute)
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1.5, GridUnitType.Star)
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(20, GridUnitType.Absolute)
            });

            var label_questiontype = new Label()
            {
                Style=(Style)Application.Current.Resources[ConstantValue.THEME_LABEL_STYLE]

            };
            // The binding paths QuestionType, Count, Score and TotalScore match the property names
            // of ExamNewDetail, whose change notifications keep these labels current.
            label_questiontype.SetBinding(Label.TextProperty, "QuestionType");

            var icon_delete = new Image
            {
                Source = "Images/icon_delete",
                Aspect = Aspect.AspectFit,
                HeightRequest = ConstantValue.ICON_HEIGHT,
                WidthRequest = ConstantValue.ICON_HEIGHT,
                VerticalOptions=LayoutOptions.Center
            };
            var tapGestureRecognizerDelete = new TapGestureRecognizer();
            tapGestureRecognizerDelete.Tapped += (sender, e) =>
            {
                // The payload is the question-type text as displayed at the moment of the tap, so
                // it follows whatever item the cell is bound to then.
                MessagingCenter.Send<CreateAnswerCardListCell, string>(this, ConstantValue.MSG_QUESTION_TYPE_DELETE, label_questiontype.Text);
            };
            icon_delete.GestureRecognizers.Add(tapGestureRecognizerDelete);

            var label_1 = new Label
            {
                Style = (Style)Application.Current.Resources[ConstantValue.THEME_LABEL_STYLE],
                Text=ConstantValue.LABEL_QUESTION_COUNT
            };
            var label_count_number = new Label
            {
                Style = (Style)Application.Current.Resources[ConstantValue.THEME_LABEL_STYLE]
            };
            label_count_number.SetBinding(Label.TextProperty, "Count");
            var label_2 = new Label
            {
                Style = (Style)Application.Current.Resources[ConstantValue.THEME_LABEL_STYLE],
                Text=ConstantValue.LABEL_QUESTION_VALUE
            };
            var label_value_number = new Label
            {
                Style = (Style)Application.Current.Resources[ConstantValue.THEME_LABEL_STYLE]
            };
            label_value_number.SetBinding(Label.TextProperty, "Score");
            var label_3 = new Label
            {
                Style = (Style)Application.Current.Resources[ConstantValue.THEME_LABEL_STYLE]
            };
            label_3.SetBinding(Label.TextProperty, "TotalScore");
            var icon_edit = new Image
            {
                Source = "Images/icon_edit",
                Aspect = Aspect.AspectFit,
                HeightRequest = ConstantValue.ICON_HEIGHT,
                WidthRequest = ConstantValue.ICON_HEIGHT,
                VerticalOptions = LayoutOptions.Center
            };
            var tapGestureRecognizerEdit = new TapGestureRecognizer();
            tapGestureRecognizerEdit.Tapped += (sender, e) =>
            {
                // Sends the shown type, count and score as strings, in that order. The numbers
                // arrive as their displayed text, so a subscriber must parse them back, and the
                // total is not included.
                MessagingCenter.Send<CreateAnswerCardListCell, string[]>(this, ConstantValue.MSG_QUESTION_TYPE_EDIT,new []{ label_questiontype.Text,label_count_number.Text,label_value_number.Text});
            };
            icon_edit.GestureRecognizers.Add(tapGestureRecognizerEdit);

            // These column indexes must stay in step with the eight definitions above. The two
            // icons sit in the 20-unit columns 0 and 7, and the count and score values sit in the
            // narrow columns 3 and 5.
            grid.Children.Add(icon_delete, 0, 0);
            grid.Children.Add(label_questiontype, 1, 0);
            grid.Children.Add(label_1, 2, 0);
            grid.Children.Add(label_count_number, 3, 0);
            grid.Children.Add(label_2, 4, 0);
            grid.Children.Add(label_value_number, 5, 0);
            grid.Children.Add(label_3, 6, 0); 
            grid.Children.Add(icon_edit, 7, 0);
            View = grid;

        }

    }
}
