/*
 * Measures how far apart two map positions are, in metres, on a sphere with the earth's mean
 * radius.
 */
using System;
using Xamarin.Forms.Maps;

namespace Kulturjakten_Projekt.Utils
{
    public static class MathUtil
    {
        const double EarthRadius = 6371000; // m

        // Distance in metres between two positions along the earth's surface (haversine)
        public static double CalculateDistance(Position from, Position to)
        {
            double dLat = ToRadians(to.Latitude - from.Latitude);
            double dLon = ToRadians(to.Longitude - from.Longitude);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(ToRadians(from.Latitude)) * Math.Cos(ToRadians(to.Latitude)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            // a is the square of half the chord between the points over the radius, from 0 to 1;
            // points one degree of latitude apart give a ≈ 0.0000762 and about 111 195 m.
            return EarthRadius * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        static double ToRadians(double degrees) => degrees * Math.PI / 180;
    }
}
