using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace LorbeRo
{
    public static class Funcs
    {
        /// <summary>
        /// Returns true when the permission is granted, false when it is refused or on any error.
        /// With showMessage the message explains the request first, when the platform asks for it.
        /// </summary>
        public static async Task<bool> AskPermission(Permission perm, string message = null, bool showMessage = true)
        {
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(perm);
                if (status == PermissionStatus.Granted)
                {
                    return true;
                }
                if (showMessage && !string.IsNullOrEmpty(message) && await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(perm))
                {
                    await UserDialogs.Instance.AlertAsync(message, "Внимание");
                }
                var results = await CrossPermissions.Current.RequestPermissionsAsync(perm);
                return results.ContainsKey(perm) && results[perm] == PermissionStatus.Granted;
            }
            catch (Exception ex)
            {
                App.Dbg(ex);
                return false;
            }
        }

        public static async Task<Position> GetCurrentPosition(int timeoutMs = 10000)
        {
            return await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromMilliseconds(timeoutMs));
        }

        /// <summary>
        /// The password as the server takes it: base64 of the MD5 of its UTF-8 bytes.
        /// </summary>
        public static string GetB64Md5(string text)
        {
            return Convert.ToBase64String(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }
    }
}
