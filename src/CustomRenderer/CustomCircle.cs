using Xamarin.Forms.Maps;

namespace Kulturjakten_Projekt.CustomRenderer
{
    // A circle on the map around an area
    public class CustomCircle
    {
        public Position Position { get; set; }
        public double Radius { get; set; } // m
    }
}
