// Stands in for Xam.Plugins.Settings (Plugin.Settings): the app's settings, kept in a file in the phone's data folder.
using Plugin.Settings.Abstractions;
using Stubs;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);

        bool AddOrUpdateValue(string key, string value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new SettingsImplementation();
    }

    public class SettingsImplementation : ISettings
    {
        const string File = "settings.json";

        public string GetValueOrDefault(string key, string defaultValue)
        {
            return Prefs.Get(File, key) ?? defaultValue;
        }

        /// <summary>A null value removes the setting, so its default is read again.</summary>
        public bool AddOrUpdateValue(string key, string value)
        {
            Prefs.Set(File, key, value);
            return true;
        }
    }
}
