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
        private const string UserNameKey = "username_key";
        private static readonly string UserNameDefault = string.Empty;

        private const string PassKey = "pass_key";
        private static readonly string PassDefault = string.Empty;

        private const string TokenKey = "token_key";
        private static readonly string TokenDefault = string.Empty;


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

    }
}
