/*
 * Builds a score page that lists each area with its count of visited places, a colored progress
 * bar and a details button. The constructor loads every place and area from the local database on
 * a background task and matches places to areas by AreaID. It builds the whole layout off the UI
 * thread, then puts it into scrollView on the main thread. The places field filled during loading
 * is later handed to ScoreDetailPage when a details button is clicked.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Kulturjakten_Projekt.Models;
using Kulturjakten_Projekt.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Kulturjakten_Projekt
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScorePage : ContentPage
    {
        /// <summary>
        /// Filled by the background task in the constructor; stays null until both database calls
        /// finish.
        /// </summary>
        private List<AreaModel> areas;
        /// <summary>
        /// Holds every place, not one area's, and is passed whole to the detail page.
        /// </summary>
        private List<PlaceModel> places;


        public ScorePage()
        {
            InitializeComponent();
            // The database awaits and layout building run off the UI thread, so the page shows no
            // list until the layout is put into scrollView.
            Task.Run(async () =>
            {
                places = await DataManager.LocalDatabase.GetAllPlacesAsync();
                areas = await DataManager.LocalDatabase.GetAllAreasAsync();

                StackLayout areaList = new StackLayout();
                areaList.Children.Add(new Label
                {
                    Text = "Poäng",
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(0, 10, 0, 15),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label))
                });
                foreach (AreaModel area in areas)
                {
                    // This local list shadows the field; the loop below reads the field through
                    // this.places.
                    var places = new List<PlaceModel>();
                    var placesVisited = 0;
                    // Every area scans the full place list, so the work grows with areas times
                    // places.
                    foreach (PlaceModel place in this.places)
                    {
                        if (place.AreaID == area.ID)
                        {
                            places.Add(place);
                            if (place.Visited)
                                placesVisited++;
                        }
                    }

                    StackLayout areaListLayout = new StackLayout();
                    Label areaListItemName = new Label
                    {
                        Text = area.AreaName,
                        FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
                        HorizontalOptions = LayoutOptions.Center
                    };
                    Label areaListItemPlacesVisited = new Label
                    {
                        Text =
                            $"{placesVisited}/{places.Count} platser besökta",
                        FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label))
                    };
                    ProgressBar areaListItemProgressBar = new ProgressBar
                    {
                        ProgressColor = Color.Green,
                        Progress = places.Count == 0 ? 0 : (double) placesVisited / places.Count,
                        WidthRequest = 250
                    };
                    Button areaListItemButton = new Button
                    {
                        Text = "Detaljer"
                    };

                    if (Device.RuntimePlatform == Device.Android)
                        areaListItemButton.Style = (Style)Application.Current.Resources["buttonStyle"];

                    // The foreach variable is fresh for each pass in C#, so each button opens its
                    // own area.
                    areaListItemButton.Clicked += (s, e) => { Detail_Button_Clicked(area); };

                    var progress = places.Count == 0 ? 0 : (float) placesVisited / places.Count;

                    // Bands are checked in order: 0.75 is not below 0.59 but is below 0.99, so it
                    // is Silver; 0.29 turns Orange, and only a full 1.0 reaches Gold.
                    if (progress < 0.29f)
                        areaListItemProgressBar.ProgressColor = Color.Green;
                    else if (progress < 0.59f)
                        areaListItemProgressBar.ProgressColor = Color.Orange;
                    else if (progress < 0.99f)
                        areaListItemProgressBar.ProgressColor = Color.Silver;
                    else
                        areaListItemProgressBar.ProgressColor = Color.Gold;

                    areaListLayout.HorizontalOptions = LayoutOptions.Fill;
                    areaListLayout.MinimumWidthRequest = 300;
                    areaListLayout.Children.Add(areaListItemName);
                    areaListLayout.Children.Add(areaListItemPlacesVisited);
                    areaListLayout.Children.Add(areaListItemProgressBar);
                    areaListLayout.Children.Add(areaListItemButton);
                    areaListLayout.Children.Add(new BoxView
                    {
                        BackgroundColor =
                            (Color) Application.Current.Resources[
                                "AndroidNavigationBarColor"],
                        HeightRequest = 4,
                        WidthRequest = 300,
                        HorizontalOptions = LayoutOptions.Center,
                        Margin = new Thickness(0, 5, 0, 25)
                    });
                    areaList.Children.Add(areaListLayout);
                }

                // The finished tree is attached in one step on the main thread.
                Device.BeginInvokeOnMainThread(() => { scrollView.Content = areaList; });
            });
        }

        private void Detail_Button_Clicked(AreaModel area)
        {
            // The push is not awaited; the detail page receives the chosen area and the full place
            // list.
            Navigation.PushAsync(new ScoreDetailPage(area, places));
        }
    }
}
