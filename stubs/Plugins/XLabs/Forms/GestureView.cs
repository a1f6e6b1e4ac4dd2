// Stand-in for XLabs.Forms GestureView: a content view that raises swipe events.
using System;
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    public class GestureView : ContentView
    {
        public event EventHandler SwipeLeft;
        public event EventHandler SwipeRight;
        public event EventHandler SwipeUp;
        public event EventHandler SwipeDown;

        public GestureView()
        {
            foreach (SwipeDirection direction in Enum.GetValues(typeof(SwipeDirection)))
            {
                var recognizer = new SwipeGestureRecognizer { Direction = direction };
                recognizer.Swiped += (sender, e) => OnSwiped(e.Direction);
                GestureRecognizers.Add(recognizer);
            }
        }

        /// <summary>A finger swipe over the view in the given direction (the device console calls it).</summary>
        public void Swipe(SwipeDirection direction)
        {
            foreach (var recognizer in GestureRecognizers)
                if (recognizer is SwipeGestureRecognizer swipe && swipe.Direction == direction)
                    swipe.SendSwiped(this, direction);
        }

        void OnSwiped(SwipeDirection direction)
        {
            var handler = direction == SwipeDirection.Left ? SwipeLeft
                : direction == SwipeDirection.Right ? SwipeRight
                : direction == SwipeDirection.Up ? SwipeUp : SwipeDown;
            handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
