// Stand-in for XLabs.Forms PopupLayout: content with one popup view laid over it.
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    public class PopupLayout : ContentView
    {
        readonly RelativeLayout layout = new RelativeLayout();
        View content;
        View popup;

        public PopupLayout()
        {
            base.Content = layout;
        }

        /// <summary>The view under the popup, filling the layout.</summary>
        public new View Content
        {
            get { return content; }
            set
            {
                if (content != null)
                    layout.Children.Remove(content);
                content = value;
                if (content == null)
                    return;
                layout.Children.Add(content, Constraint.Constant(0), Constraint.Constant(0),
                    Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToParent(p => p.Height));
                layout.LowerChild(content);
                content.InputTransparent = popup != null;
            }
        }

        /// <summary>Puts the view over the content at the given bounds, replacing any popup shown.</summary>
        public void ShowPopup(View popupView, Constraint xConstraint, Constraint yConstraint, Constraint widthConstraint = null, Constraint heightConstraint = null)
        {
            DismissPopup();
            popup = popupView;
            if (content != null)
                content.InputTransparent = true;
            layout.Children.Add(popup, xConstraint, yConstraint, widthConstraint, heightConstraint);
            layout.ForceLayout();
        }

        public void DismissPopup()
        {
            if (popup != null)
            {
                layout.Children.Remove(popup);
                popup = null;
            }
            if (content != null)
                content.InputTransparent = false;
        }
    }
}
