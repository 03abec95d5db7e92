// Stands in for AndroidX.Core.Content.FileProvider (Xamarin.AndroidX.Core): content uris for the app's files, by the provider its manifest declares.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;

namespace AndroidX.Core.Content
{
    public class FileProvider
    {
        /// <summary>content://authority/root-name/relative-path for a file under one of the provider's roots (its paths xml); throws otherwise.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var provider = Resources.Manifest.Root.Element("application")?.Elements("provider")
                .FirstOrDefault(p => (string)p.Attribute(Resources.Ns + "authorities") == authority)
                ?? throw new ArgumentException("Couldn't find meta-data for provider with authority " + authority);
            var paths = (string)provider.Elements("meta-data").First(m => (string)m.Attribute(Resources.Ns + "name") == "android.support.FILE_PROVIDER_PATHS").Attribute(Resources.Ns + "resource");
            var path = file.AbsolutePath;
            foreach (var root in XDocument.Load(Resources.Open(paths)).Root.Elements())
            {
                // Only external-path and files-path roots can match in this stub; AndroidX
                // FileProvider also maps cache-path, external-files-path, external-cache-path and
                // other root types, which are skipped here.
                var dir = root.Name.LocalName switch
                {
                    "external-path" => Android.OS.Environment.ExternalStorageDirectory.AbsolutePath,
                    "files-path" => context.FilesDir.AbsolutePath,
                    _ => null
                };
                if (dir == null)
                    continue;
                dir = Path.GetFullPath(Path.Combine(dir, (string)root.Attribute("path") ?? ""));
                var relative = Path.GetRelativePath(dir, path);
                if (!relative.StartsWith(".."))
                    return Android.Net.Uri.Content(authority, (string)root.Attribute("name") + "/" + relative, path);
            }
            throw new ArgumentException("Failed to find configured root that contains " + path);
        }
    }
}
