// Stand-in of Xamarin.Forms.Platform.Android.VisualElementRenderer: holds the element and lays the native view out from its bounds.
using System.ComponentModel;
using Android.Views;

namespace Xamarin.Forms.Platform.Android
{
	public abstract class VisualElementRenderer<TElement> : ViewGroup, IRegisterable where TElement : VisualElement
	{
		public TElement Element { get; private set; }

		public void SetElement(TElement element)
		{
			var old = Element;
			if (old != null)
				old.PropertyChanged -= OnElementPropertyChanged;
			Element = element;
			if (element != null)
				element.PropertyChanged += OnElementPropertyChanged;
			OnElementChanged(new ElementChangedEventArgs<TElement>(element));
			UpdateLayout();
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

		/// <summary>
		/// Only position and size are handled here; the real renderer also reacts to other
		/// properties, such as the background colour.
		/// </summary>
		protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == VisualElement.XProperty.PropertyName || e.PropertyName == VisualElement.YProperty.PropertyName
				|| e.PropertyName == VisualElement.WidthProperty.PropertyName || e.PropertyName == VisualElement.HeightProperty.PropertyName)
				UpdateLayout();
		}

		void UpdateLayout()
		{
			if (Element == null || Element.Width < 0 || Element.Height < 0)
				return;
			var b = Element.Bounds;
			Layout((int)(b.X * Density), (int)(b.Y * Density), (int)(b.Right * Density), (int)(b.Bottom * Density));
		}
	}
}
