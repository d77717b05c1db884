// Stand-in for the Xamarin.Forms.Maps package, which no registry here serves: only the members
// that the app calls. The map itself is drawn by the platform (here the phone stand-in).
using System;

namespace Xamarin.Forms.Maps
{
    public struct Position : IEquatable<Position>
    {
        /// <summary>
        /// Latitude and longitude are stored as given here, whereas Xamarin.Forms.Maps clamps them
        /// to ±90 and ±180.
        /// </summary>
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public bool Equals(Position other) => Latitude == other.Latitude && Longitude == other.Longitude;
        public override bool Equals(object obj) => obj is Position other && Equals(other);
        public override int GetHashCode() => Latitude.GetHashCode() ^ Longitude.GetHashCode();
        public static bool operator ==(Position left, Position right) => left.Equals(right);
        public static bool operator !=(Position left, Position right) => !left.Equals(right);
    }

    public struct Distance
    {
        Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
    }

    public class MapSpan
    {
        MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }
        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
    }

    public enum MapType
    {
        Street,
        Satellite
    }

    public enum PinType
    {
        Generic
    }

    public class Pin
    {
        public string Label { get; set; }
        public Position Position { get; set; }
        public PinType Type { get; set; }

        public event EventHandler InfoWindowClicked;

        // Called by the platform when the user taps the pin's info window.
        public void SendInfoWindowClick()
        {
            InfoWindowClicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Map : View
    {
        public MapType MapType { get; set; }
        public bool HasZoomEnabled { get; set; }
        public bool IsShowingUser { get; set; }
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            // Sets VisibleRegion at once, whereas Xamarin.Forms.Maps only passes the span to the
            // renderer, which updates VisibleRegion once the map has moved.
            VisibleRegion = mapSpan;
        }
    }
}
