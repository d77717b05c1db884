/*
 * Loads places and areas from the local database on a background task, turns each place into a pin
 * and each area into a circle, and adds a satellite map to the layout on the main thread. Once the
 * map is in place, a polling loop reads the device location about every two seconds while this
 * page is on top of the navigation stack. That loop marks places reached within `minDistToReach`
 * as visited, saves them, and pushes refreshed pins to the map. Setup and loop share the `pins`
 * list and each area's `Radius`, which setup computes and the loop reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

using Kulturjakten_Projekt.CustomRenderer;
using Kulturjakten_Projekt.Models;
using Kulturjakten_Projekt.Utils;

namespace Kulturjakten_Projekt
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapPage : ContentPage
    {
        /// <summary>
        /// Pause between location checks, passed to Thread.Sleep so it blocks the polling thread
        /// rather than yielding.
        /// </summary>
        private int checkPosTimeDelay = 2000; //ms
        /// <summary>
        /// Reach threshold compared directly with MathUtil.CalculateDistance, so it is in that
        /// method's unit.
        /// </summary>
        private double minDistToReach = 20;
        /// <summary>
        /// Kilometres, used for the final zoom onto the focus position.
        /// </summary>
        private double initialZoomDist = 2;
        /// <summary>
        /// Centre of the wide 575 km view shown before the focus position is known.
        /// </summary>
        private Position initialPos = new Position(61.7198243, 17.5332455);

        /// <summary>
        /// Built in code inside SetupMap's background task, not declared in XAML, so it only exists
        /// once loading has finished.
        /// </summary>
        private CustomMap customMap;

        private List<PlaceModel> places;
        private List<AreaModel> areas;
        private List<RestAreaModel> restAreas;

        /// <summary>
        /// Kept alongside the map so the polling loop can flip Visited flags here and hand the map
        /// a fresh copy.
        /// </summary>
        private List<CustomPin> pins;
        private List<CustomCircle> circles;

        /// <summary>
        /// A focusPos of (0,0) means no destination was given, and SetupMap then falls back to the
        /// last known device location.
        /// </summary>
        public MapPage(Position focusPos)
        {
            InitializeComponent();

            // Overlays start hidden; the polling loop shows areaText and score_popup when needed.
            areaText.IsVisible = false;
            score_popup.IsVisible = false;
            info_popup.IsVisible = false;

            places = new List<PlaceModel>();
            areas = new List<AreaModel>();
            restAreas = new List<RestAreaModel>();
            pins = new List<CustomPin>();
            circles = new List<CustomCircle>();

            // Returns at once, because SetupMap only queues its work with Task.Run and the
            // constructor does not wait for loading.
            SetupMap(focusPos);
        }

        private void SetupMap(Position focusPos)
        {
            // Database reads, geolocation and pin building run off the UI thread; only the layout
            // and camera changes are marshalled back.
            Task.Run(async () =>
            {
                Console.WriteLine("Loading DATA from local databse");
                //Get all places & areas from database
                places = await DataManager.LocalDatabase.GetAllPlacesAsync();

                areas = await DataManager.LocalDatabase.GetAllAreasAsync();
                Console.WriteLine($"Loaded DATA, AREAS:{areas.Count}, PLACES:{places.Count}");

                //Add places to map
                foreach (PlaceModel p in places)
                {
                    // The pin ID mirrors the place ID, which is how the polling loop later finds
                    // the pin to mark as visited.
                    pins.Add(new CustomPin
                    {
                        ID = p.ID,
                        Type = PinType.Generic,
                        Label = p.PlaceName,
                        Description = p.Description,
                        Position = new Position(p.Latitude, p.Longitude),
                        Name = p.PlaceName,
                        Visited = p.Visited,
                        URL = p.InfoURL,
                        ImageURL = p.ImageUrl,
                        Image = p.Image
                    });
                }
                Console.WriteLine("Loading pins");

                //Add areas to map & find a good radius
                foreach (AreaModel area in areas)
                {
                    // The circle radius is the farthest member place's distance from the area
                    // centre plus a 150 margin. For example, places at 300 and 420 give 420 + 150
                    // = 570, and an area with no places gets 150.
                    Position pos = new Position(area.Latitude, area.Longitude);
                    double biggestDist = 0;
                    double minSearchDist = 150;
                    foreach (PlaceModel p in places)
                    {
                        if (p.AreaID == area.ID)
                        {
                            //Get correct area circle radius based on distance to places from the area's center point
                            double dist = MathUtil.CalculateDistance(pos, new Position(p.Latitude, p.Longitude));
                            if (dist > biggestDist)
                            {
                                biggestDist = dist;
                            }
                        }
                    }
                    //Add the circle with radius placed on area center, store radius to model for later use (not the same as the search radius)
                    circles.Add(new CustomCircle { Position = new Position(area.Latitude, area.Longitude), Radius = biggestDist + minSearchDist });
                    // Stored on the model so CheckPositionOfUser can test area proximity without
                    // recomputing distances.
                    area.Radius = (float)biggestDist + (float)minSearchDist;
                }

                customMap = new CustomMap
                {
                    MapType = MapType.Satellite,
                    HasZoomEnabled = true,
                    IsShowingUser = true
                };

                customMap.MoveToRegion(MapSpan.FromCenterAndRadius(initialPos, Distance.FromKilometers(575)));
                // Each list is copied, so the map holds its own list instance rather than the
                // page's.
                customMap.CustomPins = new List<CustomPin>(pins);
                customMap.CustomCircles = new List<CustomCircle>(circles);
                customMap.Places = new List<PlaceModel>(places);

                // Awaited so the map is already in the layout before the polling loop starts and
                // before the camera moves to the focus position.
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    Console.WriteLine("Starting Map");
                    // The zero x/y constants together with the parent-relative width and height
                    // make the map fill the whole RelativeLayout.
                    layout.Children.Add(customMap,
                        Constraint.Constant(0),
                        Constraint.Constant(0), //Leave first two fields zero 
                        Constraint.RelativeToParent((parent) => { return parent.Width; }),
                        Constraint.RelativeToParent((parent) => { return parent.Height; }));

                    // The map was added last, which puts it above the overlays, so these calls
                    // bring the popup, button and area label back in front of it.
                    layout.RaiseChild(score_popup);
                    layout.RaiseChild(ChangeMapButton);
                    layout.RaiseChild(areaText);

                    //Start the constant pos check here when custom map is loaded
                    Task.Run(() =>
                    {
                        // Fire-and-forget, with the same place and area instances that were loaded
                        // here, so Visited changes made by the loop land on these models.
                        CheckPositionOfUser(places, areas);
                    });
                });

                // The (0,0) sentinel is replaced by the last known location; if none is available,
                // focusPos stays at (0,0) and the map zooms there.
                if (focusPos == new Position(0, 0))
                {
                    //If no focus pos is set then use current position to set focus area
                    var location = await Geolocation.GetLastKnownLocationAsync();

                    if (location != null)
                    {
                        focusPos = new Position(location.Latitude, location.Longitude);
                    }
                }
                Console.WriteLine("Loaded location");

                // Not awaited; the 2 km zoom replaces the initial 575 km view.
                Device.BeginInvokeOnMainThread(() =>
                {
                    //Focus on the area of user/destination
                    customMap.MoveToRegion(MapSpan.FromCenterAndRadius(focusPos, Distance.FromKilometers(initialZoomDist)));
                });
            });
        }

        private void scoreOkButton_Clicked(object sender, EventArgs e)
        {
            score_popup.IsVisible = false;
        }

        //Called constantly every 2nd sec to check if user is close to an unvisited destination
        private async void CheckPositionOfUser(List<PlaceModel> places, List<AreaModel> areas)
        {
            // Each pass filters places down to areas near the user, marks any unvisited place
            // closer than minDistToReach, then refreshes pins on the main thread. The loop exits
            // after the first pass in which this page is no longer the top of the navigation
            // stack.
            bool wasVisited = false;
            bool isInArea = false;

            string currentAreaName = null;
            // Added to each area radius so searching starts just before the user crosses the
            // circle, e.g. a radius of 570 is searched from 630.
            double radiusSearchOffset = 60;

            List<PlaceModel> searchPlaces = new List<PlaceModel>();
            //Get the current page to keep the check constant only when on the mappage
            Page currentPage = await Device.InvokeOnMainThreadAsync(() => Navigation.NavigationStack.LastOrDefault());

            //While current page is this one, run the check
            do
            {
                // Null when location fails or comes from a mock provider; the area search is then
                // skipped, but the pass still sleeps and loops.
                Location loc = await GetLocation();

                searchPlaces.Clear();
                wasVisited = false;
                // Re-read on every pass, because the do-while condition uses this value after the
                // sleep.
                currentPage = await Device.InvokeOnMainThreadAsync(() => Navigation.NavigationStack.LastOrDefault());
                isInArea = false;

                if (loc != null)
                {
                    //Get unvisited places in the area's search circles, this gives a massive performance boost by filtering the places
                    //to only those inside the areas
                    foreach (AreaModel area in areas)
                    {
                        //If user is close to or inside area
                        if (MathUtil.CalculateDistance(new Position(area.Latitude, area.Longitude), new Position(loc.Latitude, loc.Longitude))
                            < area.Radius + radiusSearchOffset)
                        {
                            // Only places whose AreaID matches an area in range are considered;
                            // the Contains check keeps each place in the list once.
                            foreach (PlaceModel place in places)
                            {
                                //If the current place belongs to that area & is not added to the hitbox search list, then add it
                                if (place.AreaID == area.ID && !searchPlaces.Contains(place))
                                {
                                    searchPlaces.Add(place);
                                }
                            }
                            isInArea = true;
                            // If several areas are in range, the label shows the last one in list
                            // order; the name is not cleared when leaving, only the label is
                            // hidden.
                            currentAreaName = area.AreaName;
                        }
                    }
                    System.Console.WriteLine($"Places to search: {searchPlaces.Count} & is in an area?: {isInArea} & area name: {areaText.Text}");

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        areaText.Text = "Område: " + currentAreaName;
                        areaText.IsVisible = isInArea;
                    });

                    foreach (PlaceModel place in searchPlaces)
                    {
                        Position placeLocation = new Position(place.Latitude, place.Longitude);

                        // The Visited check stops a place from being awarded twice, and setting it
                        // on the shared model right away means later passes skip it even before
                        // the save completes.
                        if (!place.Visited && MathUtil.CalculateDistance(placeLocation, new Position(loc.Latitude, loc.Longitude)) < minDistToReach)
                        {
                            place.Visited = true;
                            wasVisited = true;

                            // The popup and save run on the main thread; if several places are
                            // reached in one pass, the last one's text is what stays in the popup.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                scorePopupText.Text = "Destination \"" + place.PlaceName + "\" är avklarad!";
                                score_popup.IsVisible = true;

                                //Save place
                                await DataManager.LocalDatabase.SavePlaceAsync(place);
                            });
                        }
                    }
                }

                //After each check if the user has been to destinations then update pins
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (wasVisited)
                    {
                        // Walks every visited place against every pin, so the cost is places times
                        // pins, but only on passes where something was reached.
                        foreach (PlaceModel place in places)
                        {
                            if (place.Visited)
                            {
                                foreach (CustomPin pin in pins)
                                {
                                    if (pin.ID == place.ID)
                                    {
                                        pin.Visited = true;
                                    }
                                }
                            }
                        }
                        // A new list is assigned rather than the existing one being edited,
                        // mirroring how the pins were first handed to the map.
                        customMap.CustomPins = new List<CustomPin>(pins);
                        wasVisited = false;
                    }
                });

                // Blocking sleep, so the polling thread is held for the full delay each pass.
                Thread.Sleep(checkPosTimeDelay);
            } while (currentPage == this);
        }
        
        private void placeInfoButton_Clicked(object sender, EventArgs e)
        {
            info_popup.IsVisible = false;
        }

        private async Task<Location> GetLocation()
        {
            try
            {
                // High accuracy is requested because a place counts as reached only within the
                // small minDistToReach distance.
                var request = new GeolocationRequest(GeolocationAccuracy.High);
                var location = await Geolocation.GetLocationAsync(request);
                if (location != null)
                {
                    System.Console.WriteLine($"Latitude: {location.Latitude}, Longitude: {location.Longitude}, Altitude: {location.Altitude}");
                }
                // Mock-provider locations are returned as null so faked positions cannot mark
                // places as visited.
                return location.IsFromMockProvider ? null : location;
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Handle not supported on device exception
                System.Console.WriteLine(fnsEx.Message);
            }
            catch (FeatureNotEnabledException fneEx)
            {
                // Handle not enabled on device exception
                System.Console.WriteLine(fneEx.Message);
            }
            catch (PermissionException pEx)
            {
                // Handle permission exception
                System.Console.WriteLine(pEx.Message);
            }
            catch (Exception ex)
            {
                // Unable to get location
                System.Console.WriteLine(ex.Message);
            }
            // Every caught exception is only logged, and the caller receives null, so location
            // problems just skip that pass.
            return null;
        }

        void ChangeMapButton_Clicked(System.Object sender, System.EventArgs e)
        {
            // Switching the map type is left entirely to CustomMap.
            customMap.ChangeMapType();
        }
    }
}
