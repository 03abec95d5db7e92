// Stands in for Plugin.Permissions: each permission is asked once on the console (a Forms alert, "Да"/"Нет") and the answer is remembered.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.Permissions.Abstractions;
using Stubs;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Camera,
        Location
    }

    public enum PermissionStatus
    {
        Denied,
        Granted,
        Unknown
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static PermissionsImplementation Current => PermissionsImplementation.Current;
    }

    public class PermissionsImplementation
    {
        const string File = "permissions.json";

        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        /// <summary>Not granted until the user has answered yes.</summary>
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(Enum.Parse<PermissionStatus>(Prefs.Get(File, permission.ToString()) ?? nameof(PermissionStatus.Denied)));
        }

        /// <summary>
        /// An answer is remembered for good (as Android's "don't ask again"), and before the first question Android
        /// shows no rationale either, so there is never one to show.
        /// </summary>
        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            return Task.FromResult(false);
        }

        public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                var answer = Prefs.Get(File, permission.ToString());
                if (answer == null)
                {
                    var granted = await UserDialogs.Instance.ConfirmAsync($"Разрешить приложению доступ: {permission}?", "Разрешение", "Да", "Нет");
                    answer = (granted ? PermissionStatus.Granted : PermissionStatus.Denied).ToString();
                    Prefs.Set(File, permission.ToString(), answer);
                }
                results[permission] = Enum.Parse<PermissionStatus>(answer);
            }
            return results;
        }

        /// <summary>Requests are answered on the console, so no Android result is awaited.</summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}
