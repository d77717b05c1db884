// The device side of Xamarin.Essentials for the phone stand-in: only the members the app calls.
// The package's netstandard build throws for these off a device; here the phone supplies them.
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        // The version of the app's package: the entry program that stands in for it
        public static string VersionString => Assembly.GetEntryAssembly()?.GetName().Version.ToString(3);
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
        public double? Altitude { get; set; }
        public bool IsFromMockProvider { get; set; }
    }

    public enum GeolocationAccuracy
    {
        High
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
            DesiredAccuracy = accuracy;
        }

        public GeolocationAccuracy DesiredAccuracy { get; }
    }

    public static class Geolocation
    {
        // Where the phone is, as its GPS gives it; null until it has a fix
        public static Location DeviceLocation { get; set; }

        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(DeviceLocation);

        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult(DeviceLocation);
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
    }

    public class PermissionException : UnauthorizedAccessException
    {
    }
}
