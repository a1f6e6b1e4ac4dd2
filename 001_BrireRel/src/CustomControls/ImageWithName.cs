/*
 * Adds a bindable Name string to a Xamarin.Forms Image. Its default is empty and its default
 * binding mode is two-way.
 */
using System;
using Xamarin.Forms;

namespace BrireRel.CustomControls
{
    public class ImageWithName : Image
    {
        public ImageWithName():base()
        {
        }

        public static BindableProperty NameProperty = BindableProperty.Create<ImageWithName, string>(
            p => p.Name, string.Empty, BindingMode.TwoWay);
        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set
            {
                // An equal value returns early, so no change notification is raised. Otherwise the
                // value is stored and OnPropertyChanged is raised for Name through the caller's
                // member name.
                if (string.Equals(this.Name, value))
                    return;

                SetValue(NameProperty, value);
                this.OnPropertyChanged();
            }
        }
    }
}
