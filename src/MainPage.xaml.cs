/*
 * The app's start menu. Construction starts a background check of whether local data is current.
 * If not, it asks the user on the main thread and, on yes, opens a download modal with the places
 * already stored. Button and tap handlers push the help, score, settings, areas and map pages. The
 * map route first goes through a location permission check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Maps;

using Plugin.Permissions;

using Kulturjakten_Projekt.Models;
using Kulturjakten_Projekt.Utils;

namespace Kulturjakten_Projekt
{
    [DesignTimeVisible(false)]
    public partial class MainPage : ContentPage
    {
        private List<AreaModel> areas = new List<AreaModel>();
        private List<PlaceModel> places = new List<PlaceModel>();

        public MainPage()
        {
            InitializeComponent();

            // Runs off the UI thread so the constructor returns at once; the alert and the modal
            // push are sent back to the main thread with BeginInvokeOnMainThread.
            Task.Run(async () =>
            {
                bool upToDate = await DataManager.IsDataUpToDate();
                Console.WriteLine($"Is Data upp to date: {upToDate}");

                bool startDownload = false;
                // Starts as true when data is current, so the wait loop below ends after one delay
                // and no question is shown.
                bool responseAction = upToDate;

                //Start questions on main thread
                if (!upToDate)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        startDownload = await DisplayAlert("Ny Data Att Hämta", "Det finns ny data att hämta från databasen, vill du göra det? \nDu kan alltid göra detta senare i inställningar", "Ja", "Nej");
                        // Set only after DisplayAlert returns, so by the time the loop sees it,
                        // startDownload already holds the user's answer.
                        responseAction = true;
                    });
                }


                //Wait for dialog to return answer
                do {
                    // Polls every 100 ms until the dialog has answered; if it is never answered,
                    // this task keeps waiting.
                    await Task.Delay(100);
                } while (!responseAction);

                //If data is not up to date, download data
                if (startDownload)
                {
                    // The places stored before the download are read here and passed to
                    // DownloadModal.
                    var oldPlaces = await DataManager.LocalDatabase.GetAllPlacesAsync();

                    //Start downloadmodal
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PushModalAsync(new DownloadModal(oldPlaces));
                    });
                }
            });
        }

        private void helpButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new HelpPage(), true);

        }


        private async void mapButton_Clicked(object sender, EventArgs e)
        {
            await OpenMapPage();
        }

        public void popDbButton_Clicked(object sender, EventArgs e)
        {
            // Refills the local database through DataManager.
            DataManager.LocalDatabase.RepopulateDatabase();
        }

        private void scoreButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new ScorePage(), true);
        }


        private void settingsButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SettingsPage(), true);
        }

        private async void Map_Tapped(object sender, EventArgs e)
        {
            await OpenMapPage();
        }

        private async void Score_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ScorePage(), true);
        }

        private async void Help_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new HelpPage(), true);

        }

        private async void Settings_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SettingsPage(), true);
        }

        private async void Areas_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AreasPage(), true);

        }

        /// <summary>
        /// Checks the location permission and, if not granted, first runs
        /// PermissionsUtil.CheckPermissions. If it is still not granted, it may show a rationale
        /// alert and then requests the permission directly. An exception shows a denial alert and
        /// returns. Otherwise the status is read again, and the map page opens only when it is
        /// Granted; any other status returns without a message.
        /// </summary>
        private async Task OpenMapPage()
        {
            if (await CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Location) != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                await PermissionsUtil.CheckPermissions(Plugin.Permissions.Abstractions.Permission.Location);
            }
            try
            {
                if (await CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Location) != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Location))
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert("Platsdata", "Platsdata behövs för att applikationen skall fungera", "OK");
                        });

                    }

                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Location);
                    // The requested entry is looked up, but its value is discarded; the status is
                    // checked again after the try block.
                    _ = results[Plugin.Permissions.Abstractions.Permission.Location];

                }
            }
            catch (Exception)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("Platsdata nekat", "Kan inte fortsätta, försök igen.", "OK");
                });
                return;
            }


            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Location);

            Console.WriteLine($"Checking status for opening map page ....");

            if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                // The map page is opened at position (0, 0).
                await Navigation.PushAsync(new MapPage(new Xamarin.Forms.Maps.Position(0d, 0d)), true);
            }
        }
    }
}
