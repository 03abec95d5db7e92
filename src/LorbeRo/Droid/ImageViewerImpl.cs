/*
 * Opens an image in whatever external app handles image viewing. The byte overload writes the
 * bytes to a fixed "tmp.jpg" in external storage, then passes that path to the string overload, so
 * each call overwrites the previous image. The string overload builds an ACTION_VIEW intent. From
 * Android N on, the path becomes a FileProvider content URI under the "<package>.fileprovider"
 * authority. Before N, the path is parsed directly as a URI.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using AndroidX.Core.Content;
using TaltaRex.Services;
using LorbeRo.Extensions;

namespace LorbeRo.Droid
{
    public class ImageViewerImpl : IImageViewer
    {
        public void ShowImage(byte[] bytes)
        {
            var tempPath = string.Empty;
            // Before N the file goes in the root of external storage; from N on it goes in the
            // public Pictures directory.
            if (Build.VERSION.SdkInt < BuildVersionCodes.N)
                tempPath = Android.OS.Environment.ExternalStorageDirectory.ToString();
            else
                tempPath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures).ToString();

            var tempfilename = Path.Combine(tempPath, "tmp.jpg");
            bytes.SaveToFile(tempfilename);
            if (Build.VERSION.SdkInt < BuildVersionCodes.N)
                tempfilename = "file://" + tempfilename;
            ShowImage(tempfilename);
        }

        public void ShowImage(string imgPath)
        {
            var intent = new Intent();
            // NewTask is needed because the activity is started from the application context, not
            // from an activity.
            intent.AddFlags(ActivityFlags.NewTask);
            intent.SetAction(Intent.ActionView);

            Android.Net.Uri dataUri;
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                // Added to the NewTask flag above, so the viewer may read the file.
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                var file = new Java.IO.File(imgPath);
                try
                {
                    string packageName = Application.Context.ApplicationContext.PackageName;
                    // The authority must match a FileProvider declared in the manifest.
                    // GetUriForFile throws if the file lies outside that provider's configured
                    // paths.
                    dataUri = FileProvider.GetUriForFile(Application.Context, packageName + ".fileprovider", file);
                }
                catch (Exception e)
                {
                    // The error is logged and rethrown, so no viewer is started and the caller
                    // sees the failure.
                    Console.WriteLine(e);
                    throw;
                }
            }
            else
            {
                dataUri = Android.Net.Uri.Parse(imgPath);
            }

            intent.SetDataAndType(dataUri, "image/*");
            Application.Context.StartActivity(intent);
        }
    }
}
