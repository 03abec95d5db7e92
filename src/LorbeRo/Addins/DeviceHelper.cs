using System;
using Xamarin.Forms;

namespace LorbeRo.Addins
{
    /// <summary>
    /// What the login and the push token tell the server about the phone.
    /// </summary>
    public static class DeviceHelper
    {
        private const string DeviceIdKey = "device_id";

        /// <summary>
        /// Made once and kept in the settings, so it stays the same for this phone.
        /// </summary>
        public static string GetDeviceId()
        {
            var id = Settings.AppSettings.GetValueOrDefault(DeviceIdKey, string.Empty);
            if (string.IsNullOrEmpty(id))
            {
                id = Guid.NewGuid().ToString("N");
                Settings.AppSettings.AddOrUpdateValue(DeviceIdKey, id);
            }
            return id;
        }

        public static string GetDeviceModel()
        {
            return Environment.MachineName;
        }

        public static string GetDeviceOsVersion()
        {
            return Environment.OSVersion.Version.ToString();
        }

        public static string GetDevicePlatfom()
        {
            return Device.RuntimePlatform;
        }

        /// <summary>
        /// True on a phone (Android or iOS).
        /// </summary>
        public static bool IsDevice()
        {
            return Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS;
        }
    }
}
