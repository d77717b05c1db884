/*
 * Settings screen that shows the app version, opens a download modal seeded with the places
 * currently stored locally, and clears saved points after the user confirms.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Kulturjakten_Projekt.Utils;
using Kulturjakten_Projekt.Models;


namespace Kulturjakten_Projekt
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();

            // Requires InitializeComponent to have run first, since versionText comes from the
            // XAML.
            versionText.Text = "Version " + Xamarin.Essentials.AppInfo.VersionString;
        }

        //----------------------------------------- Update Data ---------------------------------------------------
        async void Update_Data(object sender, EventArgs e)
        {
            // Places are read before the modal opens, so it receives the stored state from before
            // any new download.
            List<PlaceModel> oldPlaces = await DataManager.LocalDatabase.GetAllPlacesAsync();

            await Navigation.PushModalAsync(new DownloadModal(oldPlaces));
        }

        //----------------------------------------- Clear Points ---------------------------------------------------
        async void Clear_Data(object sender, EventArgs e)
        {
            // DisplayAlert returns true only for "Ja"; choosing "Nej" leaves the points untouched.
            if(await DisplayAlert("Rensa poäng", "Vill du verkligen rensa dina poäng?", "Ja", "Nej") == true)
            {
                await DataManager.LocalDatabase.ClearPoints();
                // Shown only after ClearPoints has completed.
                await DisplayAlert("Poängen är rensade", "Alla sparade poäng är rensade, en ny användare kan nu använda appen", "Okej");
            }
        }
    }
}
