/*
 * Help screen whose buttons show or hide a guide view, and whose back button returns to the
 * previous page by popping the navigation stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Kulturjakten_Projekt
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpPage : ContentPage
    {
        public HelpPage()
        {
            InitializeComponent();
        }

        private void guide_button_Clicked(object sender, EventArgs e)
        {
            guide_view.IsVisible = true;
        }

        private void faq_button_Clicked(object sender, EventArgs e)
        {
            // This handler only hides the guide view and changes nothing else.
            guide_view.IsVisible = false;
        }

        private async void back_button_Clicked(object sender, EventArgs e)
        {
            // Passing true animates the pop transition.
            await Navigation.PopAsync(true);
        }
    }
}
