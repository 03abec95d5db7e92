// Stands in for Xam.Plugin.VersionTracking: the installed app's version, from its assembly.
using System.Reflection;
using Stubs;

namespace Plugin.VersionTracking
{
    public static class CrossVersionTracking
    {
        public static VersionTrackingImplementation Current { get; } = new VersionTrackingImplementation();
    }

    public class VersionTrackingImplementation
    {
        public string CurrentVersion => (Phone.AppAssembly ?? Assembly.GetEntryAssembly()).GetName().Version.ToString(3);

        /// <summary>The version history it would record (first launch, earlier versions) is read by nothing here.</summary>
        public void Track()
        {
        }
    }
}
