// The phone's own state that the stand-ins share: its data folder, its console screen's output, its position and the app.
using System.IO;
using System.Reflection;

namespace Stubs
{
    public static class Phone
    {
        /// <summary>The phone's data folder (FilesDir, external storage, settings, caches live under it).</summary>
        public static string DataDir = Path.Combine(Directory.GetCurrentDirectory(), "phone-data");

        /// <summary>The console screen's output: toasts, loading texts, notifications and logs are printed here.</summary>
        public static TextWriter Out = System.Console.Out;

        /// <summary>The position the geolocator reports (a launcher option).</summary>
        public static double Latitude = 55.7558, Longitude = 37.6173;

        /// <summary>The installed app's assembly (set by the launcher).</summary>
        public static Assembly AppAssembly;

        public static string Dir(params string[] parts)
        {
            var path = Path.Combine(DataDir, Path.Combine(parts));
            Directory.CreateDirectory(path);
            return path;
        }

        public static void Print(string line)
        {
            lock (Out) Out.WriteLine(line);
        }
    }
}
