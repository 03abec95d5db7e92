/*
 * Collects Android platform helpers that work through the current activity or the application
 * context: permission prompting, account lookup, storage paths and media scanning.
 */
using Android.Accounts;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Java.IO;
using Java.Util.Regex;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using LorbeRo;
using LorbeRo.Droid;
using System;
using System.Threading.Tasks;
using File = Java.IO.File;
using Math = System.Math;
using Net = Android.Net;
using Uri = Android.Net.Uri;

namespace TaltaRex.Droid
{
    public static class VedroFuncs
    {
        /// <summary>
        /// Returns true when the permission is granted. Returns false when it is denied or
        /// restricted, or when any exception is thrown. A status still Unknown after the request
        /// falls through to true. The rationale alert appears only when the system asks for an
        /// explanation, and it is awaited before the request.
        /// </summary>
        public static async Task<bool> AskPermission(Permission perm, string message)
        {
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(perm);
                if (status != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(perm))
                    {
                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(
                            message,
                            "Внимание");
                    }
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(perm);
                    //Best practice to always check that the key exists
                    if (results.ContainsKey(perm))
                        status = results[perm];
                }

                if (status == PermissionStatus.Granted)
                {
                    return true;
                }
                else if (status != PermissionStatus.Unknown)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                App.Dbg(ex);
                return false;
            }

            return true;
        }

       
        public static bool StartRegistrationIntentService()
        {
            // Throws if the current activity is not a MainActivity. The return value is whatever
            // MainActivity's method reports.
            return ((MainActivity)Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity).StartRegistrationIntentService();
        }

        public static string GetGoogleEmail()
        {
            Context ctx = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.ApplicationContext;
            Pattern emailPattern = Patterns.EmailAddress;
            string possibleEmail = string.Empty;
            try
            {
                Account[] accounts = AccountManager.Get(ctx).GetAccounts();


                // The loop does not stop early, so when several account names match the email
                // pattern, the last one wins. If none match or the lookup fails, the result is an
                // empty string.
                foreach (Account account in accounts)
                {
                    if (emailPattern.Matcher(account.Name).Matches())
                    {
                        possibleEmail = account.Name;
                    }
                }
            }
            catch (Exception ex)
            {
                App.Dbg("Error get google email: " + ex.Message);
            }

            return possibleEmail;
        }

        public static string GetSdCardPath()
        {
            return Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
        }

        public static string GetFilesDirPath()
        {
            return Application.Context.FilesDir.AbsolutePath;
        }

        /// <summary>
        /// Broadcasts a media-scan request so the file gets indexed. SendBroadcast returns without
        /// waiting for the scan.
        /// </summary>
        public static void ScanFile(string path)
        {
            var file = new File(path);
            var mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
            var contentUri = Net.Uri.FromFile(file);
            mediaScanIntent.SetData(contentUri);
            Application.Context.SendBroadcast(mediaScanIntent);
        }
    }
}
