/*
 * Stores user credentials, a token and two server addresses in the platform settings store through
 * CrossSettings. Each property reads straight from the store on every get and falls back to its
 * default when the key is absent. Each set writes through AddOrUpdateValue, so nothing is cached
 * here.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace LorbeRo
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// The key strings are what is persisted; renaming one makes previously saved values
        /// unreachable, and the getter then returns the default again.
        /// </summary>
        private const string UserNameKey = "username_key";
        private static readonly string UserNameDefault = string.Empty;

        private const string PassKey = "pass_key";
        private static readonly string PassDefault = string.Empty;

        private const string TokenKey = "token_key";
        private static readonly string TokenDefault = string.Empty;

        private const string AisHostKey = "aishost_key";
        /// <summary>
        /// Returned until AisHost is first set; once set, the stored value replaces this one on
        /// later reads.
        /// </summary>
        private static readonly string AisHostDefault = "app-server.example";

        private const string PassportUrlKey = "passporturl_key";
        private static readonly string PassportUrlDefault = "https://api.example:8043/ords/rest/bot/";


        /// <summary>
        /// Expression-bodied, so CrossSettings.Current is read on each access rather than kept in a
        /// field.
        /// </summary>
        public static ISettings AppSettings => CrossSettings.Current;

        public static string UserName
        {
            get => AppSettings.GetValueOrDefault(UserNameKey, UserNameDefault);
            set => AppSettings.AddOrUpdateValue(UserNameKey, value);
        }

        public static string PassWord
        {
            get => AppSettings.GetValueOrDefault(PassKey, PassDefault);
            set => AppSettings.AddOrUpdateValue(PassKey, value);
        }

        public static string Token
        {
            get => AppSettings.GetValueOrDefault(TokenKey, TokenDefault);
            set => AppSettings.AddOrUpdateValue(TokenKey, value);
        }

        public static string AisHost
        {
            get => AppSettings.GetValueOrDefault(AisHostKey, AisHostDefault);
            set => AppSettings.AddOrUpdateValue(AisHostKey, value);
        }

        public static string PassportUrl
        {
            get => AppSettings.GetValueOrDefault(PassportUrlKey, PassportUrlDefault);
            set => AppSettings.AddOrUpdateValue(PassportUrlKey, value);
        }

    }
}
