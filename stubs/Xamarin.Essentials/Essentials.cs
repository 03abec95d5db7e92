// Stands in for Xamarin.Essentials (the served package throws off a phone and has no Android Platform): experimental flags, distances, secure storage.
using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Stubs;

namespace Xamarin.Essentials
{
    public static class ExperimentalFeatures
    {
        /// <summary>Only file sharing checks the flags, and nothing here shares.</summary>
        public static void Enable(params string[] featureNames)
        {
        }
    }

    public enum DistanceUnits
    {
        Kilometers
    }

    public static class Location
    {
        /// <summary>The great-circle (haversine) distance.</summary>
        public static double CalculateDistance(double latitudeStart, double longitudeStart, double latitudeEnd, double longitudeEnd, DistanceUnits units)
        {
            double Rad(double degrees) => degrees * Math.PI / 180;
            var dLat = Rad(latitudeEnd - latitudeStart);
            var dLon = Rad(longitudeEnd - longitudeStart);
            var a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(Rad(latitudeStart)) * Math.Cos(Rad(latitudeEnd)) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 6371 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }

    public static class SecureStorage
    {
        const string File = "secure_storage.json";

        public static Task<string> GetAsync(string key)
        {
            return Task.FromResult(Prefs.Get(File, key));
        }

        public static Task SetAsync(string key, string value)
        {
            Prefs.Set(File, key, value);
            return Task.CompletedTask;
        }
    }

    public static class Platform
    {
        /// <summary>None of the members here needs the activity.</summary>
        public static void Init(Activity activity, Bundle bundle)
        {
        }

        /// <summary>None of the members here asks for permissions.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}
