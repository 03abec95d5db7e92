/*
 * Static helpers for file I/O, timing and copying objects. The save methods create any missing
 * parent directory through FlushDirectories before they write. GetFilesFromDir returns an empty
 * array when the directory is missing. CloneJson copies an object with a Json.NET serialize and
 * deserialize round trip.
 */
using System.IO;
using System.Xml.Serialization;
using TaltaRex.Models.BaseModels;
using Newtonsoft.Json;

namespace LorbeRo.Extensions
{
    public static class Ext
    {
        public static AIS_OBJECT AsAisObject(this object obj)
        {
            // This is a direct cast, so an object of an unrelated type throws InvalidCastException
            // rather than giving null.
            return (AIS_OBJECT)obj;
        }

        public static void FlushDirectories(string aFilePath)
        {
            var dirName = Path.GetDirectoryName(aFilePath);
            // Path.GetDirectoryName returns null for a root path and an empty string for a bare
            // file name; both are skipped here.
            if (!string.IsNullOrEmpty(dirName) && !Directory.Exists(dirName))
                Directory.CreateDirectory(dirName);
        }

        public static string[] GetFilesFromDir(string aDirPath, string aSearchTemplate = "*")
        {
            // Directory.GetFiles would throw DirectoryNotFoundException here, so callers get an
            // empty array instead.
            if (!Directory.Exists(aDirPath))
                return new string[0];
            return Directory.GetFiles(aDirPath, aSearchTemplate);
        }

        public static void SaveToFile(this byte[] bytes, string pFileName)
        {
            // The parent directory must exist first, or WriteAllBytes throws
            // DirectoryNotFoundException; an existing file is overwritten.
            FlushDirectories(pFileName);
            File.WriteAllBytes(pFileName, bytes);
        }

        public static void SaveToFile(this string str, string pFileName)
        {
            FlushDirectories(pFileName);
            File.WriteAllText(pFileName, str);
        }

        public static string ReadStringFromFile(string pFileName)
        {
            return File.ReadAllText(pFileName);
        }

        public static long StopAndGet(this System.Diagnostics.Stopwatch sw)
        {
            // Stopping before reading freezes the value, so later reads of ElapsedMilliseconds
            // return the same number.
            sw.Stop();
            return sw.ElapsedMilliseconds;
        }

        public static T CloneJson<T>(this T source)
        {
            // The copy holds only what Json.NET writes by default, so private state it skips comes
            // back at its default value.
            if (ReferenceEquals(source, null))
                return default(T);

            // Don't serialize a null object, simply return the default for that object
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }
    }
}
