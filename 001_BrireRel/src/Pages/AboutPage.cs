/*
 * Builds a page that shows the logo image with the app version label below it. Both views get
 * constant positions computed from the screen size. The constructor sets up the navbar first, then
 * adds both views to the inherited page layout, and last makes that layout the page content.
 */
using Autofac;
using BrireRel.Dependency;
using BrireRel.Helpers;
using BrireRel.Repository.Abstract;
using Refractored.Xam.Settings;
using Refractored.Xam.Settings.Abstractions;
using Xamarin.Forms;

namespace BrireRel.Pages
{
	/// <summary>
	/// About page.
	/// </summary>
	public class AboutPage : BaseContentPage
	{
		private Image _image_logo;
		private Label _label_version;

		/// <summary>
		/// Initializes a new instance of the <see cref="AboutPage"/> class.
		/// </summary>
		public AboutPage ()
		{
			InitializeNavbar (ConstantValue.LABEL_ABOUT);
			_image_logo = new Image () {
				Source = "Images/img_about",
				Aspect = Aspect.AspectFit,
				WidthRequest = Utility.ScreenWidth*0.7,
			};
			
			// The version text comes from the platform IAppVersion service with a V prefix, so 1.2
			// shows as V1.2.
			_label_version = new Label () {
				Text = string.Format ("V{0}", DependencyService.Get<IAppVersion> ().GetVersion ()),	
				TextColor = ConstantValue.TEXT_GRAY,
				FontSize = ConstantValue.SIZE_LARGE,
				WidthRequest = Utility.ScreenWidth,
				HorizontalTextAlignment = TextAlignment.Center
			};

			// The logo is a square 70% of the screen width wide, centered with a 15% margin on
			// each side, and its top is 20% down the screen.
			this._page_layout.Children.Add (_image_logo, 
				Constraint.Constant(Utility.ScreenWidth*0.15), 
				Constraint.Constant(Utility.ScreenHeight*0.2),
				Constraint.Constant(Utility.ScreenWidth*0.7), 
				Constraint.Constant(Utility.ScreenWidth*0.7));
			// The label's top is the logo's bottom plus padding; a 1000-high, 400-wide screen
			// gives 200 + 280 + padding.
			this._page_layout.Children.Add (_label_version, 
				Constraint.Constant(0), 
				Constraint.Constant(Utility.ScreenHeight*0.2+Utility.ScreenWidth*0.7+ConstantValue.PADDING_VALUE),
				Constraint.Constant(Utility.ScreenWidth), 
				Constraint.Constant(30));


			Content = _page_layout;

		}

	}
}
