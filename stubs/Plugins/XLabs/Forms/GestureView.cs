// Stand-in for XLabs.Forms GestureView: a content view that raises an event on a right swipe.
using System;
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    public class GestureView : ContentView
    {
        public event EventHandler SwipeRight;

        public GestureView()
        {
            var recognizer = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            recognizer.Swiped += (sender, e) => SwipeRight?.Invoke(this, EventArgs.Empty);
            GestureRecognizers.Add(recognizer);
        }
    }
}
