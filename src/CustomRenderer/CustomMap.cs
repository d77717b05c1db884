/*
 * Extends the Forms map with lists of place pins, area circles and place models, and opens a modal
 * page for a pin when its info window is tapped. Setting CustomPins attaches the tap handler to
 * each pin in the given list; pins added to that list later get no handler, and a null list
 * throws.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms.Maps;

using Kulturjakten_Projekt.Models;

namespace Kulturjakten_Projekt.CustomRenderer
{
    // The map with the places' pins and the areas' circles
    public class CustomMap : Map
    {
        List<CustomPin> customPins = new List<CustomPin>();

        public List<CustomPin> CustomPins
        {
            get => customPins;
            set
            {
                customPins = value;
                foreach (CustomPin pin in customPins)
                {
                    // Detaching first means a pin that already had the handler, such as one set
                    // again in a new list, still opens one page per tap.
                    pin.InfoWindowClicked -= Pin_InfoWindowClicked;
                    pin.InfoWindowClicked += Pin_InfoWindowClicked;
                }
            }
        }

        public List<CustomCircle> CustomCircles { get; set; }
        public List<PlaceModel> Places { get; set; }

        public void ChangeMapType()
        {
            MapType = MapType == MapType.Satellite ? MapType.Street : MapType.Satellite;
        }

        // Only a visited place's information can be read
        async void Pin_InfoWindowClicked(object sender, EventArgs e)
        {
            var pin = (CustomPin)sender;
            if (pin.Visited)
            {
                await Navigation.PushModalAsync(new PlaceInfoModal(pin));
            }
        }
    }
}
