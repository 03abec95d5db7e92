/*
 * Code-behind whose constructor only builds the page from its XAML markup.
 */
using Xamarin.Forms;
using FreshMvvm;
using LorbeRo.PageModels;
using Xamarin.Essentials;

using Xamarin.Forms.Xaml;

namespace LorbeRo.Pages
{
	public partial class PhotoPage : ContentPage
	{
		public PhotoPage()
		{
			InitializeComponent();
		}
	}
}
