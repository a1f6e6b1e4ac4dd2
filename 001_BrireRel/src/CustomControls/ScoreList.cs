/*
 * Builds a horizontal row of numbered, tappable circles from 1 to Score and tracks which one is
 * chosen. The constructor stores size and colour, then calls LoadView. LoadView fills three
 * parallel arrays of cells, images and labels indexed from zero. SetSelectedValue, a tap, or
 * ClearValue then changes the selection through ClearImage, which resets every cell before one is
 * highlighted.
 */
using System;
using Xamarin.Forms;
using BrireRel.Helpers;

namespace BrireRel.CustomControls
{
	public class ScoreList
	{
		RelativeLayout[] _relative_layout;
		Image[] _image;
		Label[] _label;
		const int IMAGE_WIDTH = 40;

		public ScoreList (int score, double height, Color backgoundColor)
		{
			Score = score;
			Height = height;
			BackgroudColor = backgoundColor;
			// SelectedScore starts at 0, so no circle is green when LoadView first builds the row,
			// since the numbers begin at 1.
			SelectedScore = 0;
			LoadView ();
		}

		public View View { get; set; }

		public int Score { get; set; }

		public double Height { get; set; }

		public Color BackgroudColor { get; set; }

		public int SelectedScore { get; set;}

		public void SetSelectedValue (int value)
		{
			// Zero is ignored rather than clearing the row. Any other value maps to index value -
			// 1, so it must lie in 1..Score; for example, 3 highlights index 2.
			if (value != 0)
			{
				ClearImage();
				_image [value - 1].Source = "Images/circle_green";
				_label [value - 1].TextColor = ConstantValue.TEXT_WHITE;
				SelectedScore = value;
			}
		}

		public void LoadView ()
		{
			var _stackLayout = new StackLayout { HeightRequest = Height, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.StartAndExpand, BackgroundColor = BackgroudColor, Orientation = StackOrientation.Horizontal };
			// Arrays are sized to Score. Calling LoadView again replaces them and View, and the
			// current SelectedScore decides which circle starts green.
			_relative_layout = new RelativeLayout[Score];
			_image = new Image[Score];
			_label = new Label[Score];
			for (var i = 0; i < Score; i++)
			{
				// Declared inside the loop so each tap handler captures its own number rather than
				// the shared loop counter.
				var currentValue = i + 1;
				_relative_layout [i] = new RelativeLayout() { WidthRequest = IMAGE_WIDTH, HeightRequest = IMAGE_WIDTH, VerticalOptions = LayoutOptions.Center };
				_image[i] = new Image() { Source = currentValue == SelectedScore ? "Images/circle_green" : string.Empty, Aspect = Aspect.AspectFit, WidthRequest = IMAGE_WIDTH, HeightRequest = IMAGE_WIDTH };
				_label [i] = new Label () { Text = currentValue.ToString (), TextColor = currentValue == SelectedScore ? ConstantValue.TEXT_WHITE : ConstantValue.TEXT_GREEN, FontSize = ConstantValue.SIZE_EXTRA_MEDIUM, XAlign = TextAlignment.Center};
				_relative_layout [i].Children.Add (_image [i],
					Constraint.Constant (0),
					Constraint.Constant (0),
					Constraint.Constant (IMAGE_WIDTH),
					Constraint.Constant (IMAGE_WIDTH));
				// The label sits at offset 10 with size 20 (IMAGE_WIDTH / 2), which centres it in
				// the 40-wide circle: 10 + 20 + 10 = 40.
				_relative_layout [i].Children.Add (_label [i],
					Constraint.Constant (10),
					Constraint.Constant (10),
					Constraint.Constant (IMAGE_WIDTH / 2),
					Constraint.Constant (IMAGE_WIDTH / 2));
				var tap = new TapGestureRecognizer ();
				tap.Tapped += (object sender, EventArgs e) => {
					ClearImage();
					_image [currentValue - 1].Source = "Images/circle_green";
					_label[currentValue-1].TextColor = ConstantValue.TEXT_WHITE;
					SelectedScore = currentValue;
				};
				_relative_layout [i].GestureRecognizers.Add (tap);
				_stackLayout.Children.Add (_relative_layout [i]);
			}
			View = _stackLayout;
		}

		public void ClearValue()
		{
			ClearImage();
			SelectedScore = 0;
		}

		void ClearImage()
		{
			// This depends on the arrays built by LoadView and resets all Score cells to
			// unselected.
			for (var i = 0; i < Score; i++)
			{
				_image [i].Source = string.Empty;
				_label[i].TextColor = ConstantValue.TEXT_GREEN;
			}
		}
	}
}
