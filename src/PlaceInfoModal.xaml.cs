/*
 * Shows a modal page with a map pin's name, description, optional image and optional web link. The
 * constructor builds the image source on a background task, then sets all controls together on the
 * main thread. The link button appears only when the pin has a URL, which is kept in infoUrl for
 * the click handler.
 */
using Kulturjakten_Projekt.CustomRenderer;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Kulturjakten_Projekt
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlaceInfoModal : ContentPage
    {
        /// <summary>
        /// Stays null unless the pin has a non-empty URL, so TryCreate fails and nothing opens.
        /// </summary>
        string infoUrl;
        public PlaceInfoModal(CustomPin customPin)
        {
            InitializeComponent();


            Task.Run(() => {

                ImageSource image = null;
                try
                {
                    // A null Image array throws here; the catch leaves image null and the
                    // placeholder source unchanged.
                    var imageStream = new System.IO.MemoryStream(customPin.Image);
                    image = ImageSource.FromStream(() => {

                        return imageStream;

                    });

                    Console.WriteLine($"Loaded image for {customPin.ImageURL}, size:{imageStream.Length}");
                }
                catch (Exception e)
                {

                    Console.WriteLine($"Image could not be loaded for place pin: {customPin.Name} image url {customPin.ImageURL}. ERROR: {e}");
                }

                Console.WriteLine("Name " + customPin.Label);
                Console.WriteLine("Description " + customPin.Description);
                Console.WriteLine($"info URL: " + customPin.URL);

                // Control properties must be assigned on the UI thread, not the background task.
                Device.BeginInvokeOnMainThread(() =>
                {

                    PlaceName.Text = customPin.Label;
                    PlaceDescription.Text = customPin.Description;

                    if (image != null)
                    {
                        PlaceImage.Source = image;
                    }


                    // Hidden by default so pins without a URL show no button.
                    InfoButton.IsVisible = false;

                    if (!string.IsNullOrEmpty(customPin.URL))
                    {
                        InfoButton.IsVisible = true;
                        infoUrl = customPin.URL;
                    }
                });



            });
           
        }

        async void onButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync();
        }

        void InfoButton_Clicked(object sender, EventArgs e)
        {
           
            // Relative or malformed URLs are silently ignored.
            if (Uri.TryCreate(infoUrl, UriKind.Absolute, out Uri uri))
            {
                Device.OpenUri(uri);
            }
        }
    }
}
