// Stand-in for XLabs.Forms SegmentControl: a row of buttons, one a segment; a tap selects its
// segment (drawn in TintColor) and raises SelectedSegmentChanged with the new index.
using System;
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    public class SegmentControl : ContentView
    {
        readonly StackLayout _segments = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
        int _selected = -1;
        Color _tint = Color.Blue;

        public event EventHandler<int> SelectedSegmentChanged;

        public SegmentControl()
        {
            Content = _segments;
        }

        public void AddSegment(string text)
        {
            var index = _segments.Children.Count;
            var button = new Button { Text = text, HorizontalOptions = LayoutOptions.FillAndExpand };
            button.Clicked += (sender, e) => SelectedSegment = index;
            _segments.Children.Add(button);
            Paint();
        }

        public int SelectedSegment
        {
            get { return _selected; }
            set
            {
                if (_selected == value)
                    return;
                _selected = value;
                Paint();
                SelectedSegmentChanged?.Invoke(this, value);
            }
        }

        public Color TintColor
        {
            get { return _tint; }
            set { _tint = value; Paint(); }
        }

        void Paint()
        {
            for (var i = 0; i < _segments.Children.Count; i++)
            {
                var button = (Button)_segments.Children[i];
                button.BackgroundColor = i == _selected ? _tint : Color.White;
                button.TextColor = i == _selected ? Color.White : _tint;
            }
        }
    }
}
