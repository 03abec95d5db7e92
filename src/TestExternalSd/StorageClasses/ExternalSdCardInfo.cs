using System.IO;
using System.Linq;

namespace TestExternalSd.StorageClasses
{
    public static class ExternalSdCardInfo
    {
        /// <summary>
        /// A removable card is mounted under /storage beside the phone's own "emulated" and "self".
        /// </summary>
        public static bool ExternalSdCardExists =>
            Directory.Exists("/storage") &&
            Directory.GetDirectories("/storage").Select(Path.GetFileName).Any(name => name != "emulated" && name != "self");
    }
}
