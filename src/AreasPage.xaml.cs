/*
 * Loads all areas from the local database and shows them in a scroll view, one card per area with
 * a name, an image, a description and a map button. The constructor starts UpdateAreas, which
 * builds the whole layout on a background task and only hands it to the scroll view on the main
 * thread. The map button makes sure location permission is granted, requesting it if needed,
 * before it opens a map page centred on that area's coordinates.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using Kulturjakten_Projekt.Models;
using Kulturjakten_Projekt.Utils;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Kulturjakten_Projekt
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AreasPage : ContentPage
    {
        /// <summary>
        /// Replaced with the database result on each UpdateAreas run; each button's click handler
        /// captures its own loop variable, so each button opens the map for its own area.
        /// </summary>
        private List<AreaModel> areas = new List<AreaModel>();
        private List<Stream> imageStreams = new List<Stream>();

        public AreasPage()
        {
            InitializeComponent();
            // Returns at once, because the work runs inside Task.Run; the list appears only when
            // the main-thread hand-off at the end runs.
            UpdateAreas();
        }
        private void UpdateAreas() {
            // Views are created off the UI thread here but are not attached to the visible page
            // until the main-thread block below.
            Task.Run(async () => {
                areas = await DataManager.LocalDatabase.GetAllAreasAsync();
                StackLayout areaList = new StackLayout
                {
                    Children = {
                            new Label
                            {
                                Text = "Områden",
                                FontSize = 30,
                                HorizontalOptions = LayoutOptions.Center,
                                FontAttributes = FontAttributes.Bold
                            },
                        }

                };

                foreach(AreaModel area in areas){
                    StackLayout areaLayout = new StackLayout
                    {
                        Margin = new Thickness(0, 15, 0,0)
                    };
                    Label nameLabel = new Label
                    {
                        Text = area.AreaName,
                        FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                        HorizontalOptions = LayoutOptions.Center
                    };
                    Label descriptionLabel = new Label
                    {
                        Text = area.AreaDescription,
                        FontSize = Device.GetNamedSize(NamedSize.Small,typeof(Label)),
                        HorizontalOptions = LayoutOptions.Center,
                        Margin = new Thickness(10, 0)
                    };
                    // Stays null if the stream can't be built (for example when area.Image is
                    // null, which makes the MemoryStream constructor throw), so the card still
                    // gets a 250-high Image with no source.
                    ImageSource imageSource = null;
                    try
                    {
                        var imageStream = new MemoryStream(area.Image);
                        imageSource = ImageSource.FromStream(() => imageStream);
                    }
                    catch (Exception exc)
                    {
                        Console.WriteLine($"Image could not be loaded for area {area.AreaName} image url {area.ImageURL}. ERROR: {exc}");
                    }

                    Image image = new Image();
                    if (imageSource != null)  image.Source = imageSource;
                    image.HeightRequest = 250;
                    image.HorizontalOptions = LayoutOptions.FillAndExpand;

                    Button mapBtn = new Button
                    {
                        Text = "Visa på kartan",
                        WidthRequest = 300,
                        HorizontalOptions = LayoutOptions.Center

                    };
                    // Only Android picks up the shared "buttonStyle" resource; other platforms
                    // keep the default button look.
                    switch (Device.RuntimePlatform)
                    {
                        case Device.Android:
                            mapBtn.Style = (Style)Application.Current.Resources["buttonStyle"];
                            break;
                    }

                    mapBtn.Clicked += async (s, e) =>
                    {
                        // A first check; when permission is missing, the helper is called and the
                        // status is then read again inside the try block below.
                        if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location) != PermissionStatus.Granted)
                        {
                            await PermissionsUtil.CheckPermissions(Permission.Location);
                        }
                        try
                        {
                            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                            if (status != PermissionStatus.Granted)
                            {
                                // The explanation alert is shown before the system request only
                                // when the plugin says a rationale should be shown.
                                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Location))
                                {
                                    await DisplayAlert("Platsdata", "Platsdata behövs för att applikationen skall fungera", "OK");
                                }


                                // The request result is stored in status, but the decision to
                                // navigate is made by a fresh check further down.
                                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                                status = results[Permission.Location];


                            }

                        }
                        catch (Exception)
                        {
                            // Any exception while checking or requesting stops the handler here,
                            // so no navigation happens.
                            await DisplayAlert("Platsdata nekat", "Kan inte fortsätta, försök igen.", "OK");
                            return;
                        }

                        // If permission is still not granted at this point, the handler ends
                        // without any message.
                        if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location) == PermissionStatus.Granted)
                        {
                            // The area's latitude and longitude become the map's starting
                            // position.
                            await Navigation.PushAsync(new MapPage(new Xamarin.Forms.Maps.Position(area.Latitude, area.Longitude)));

                        }



                    };

                    areaLayout.Children.Add(nameLabel);
                    areaLayout.Children.Add(image);
                    areaLayout.Children.Add(descriptionLabel);
                    areaLayout.Children.Add(mapBtn);

                    // A thin centred separator line drawn below each card.
                    areaLayout.Children.Add(new BoxView { BackgroundColor = (Color)Application.Current.Resources["AndroidNavigationBarColor"], HeightRequest = 2, WidthRequest = 300, HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(0, 5, 0, 20) });

                    areaList.Children.Add(areaLayout);
                }

                // The finished layout replaces the scroll view's content as a whole, on the main
                // thread, because UI elements must be changed from there.
                Device.BeginInvokeOnMainThread(() => {
                    Console.WriteLine("Done Loading Areas to view");
                    scrollView.Content = areaList;
                    Console.WriteLine($"STREAM COUNT {imageStreams.Count}");
                });
            });
        }
    }
}
