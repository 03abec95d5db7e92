// Stands in for Xam.Plugins.TextToSpeech: the machine's locales are the installed languages; speaking prints the text on the console.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Plugin.TextToSpeech.Abstractions;
using Stubs;

namespace Plugin.TextToSpeech.Abstractions
{
    public struct CrossLocale
    {
        public string Language;
        public string Country;
    }
}

namespace Plugin.TextToSpeech
{
    public static class CrossTextToSpeech
    {
        public static TextToSpeechImplementation Current { get; } = new TextToSpeechImplementation();
    }

    public class TextToSpeechImplementation
    {
        public Task<IEnumerable<CrossLocale>> GetInstalledLanguages()
        {
            IEnumerable<CrossLocale> locales = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Select(c => new CrossLocale { Language = c.TwoLetterISOLanguageName, Country = c.Name.Split('-').Last() })
                .ToList();
            return Task.FromResult(locales);
        }

        /// <summary>
        /// The plugin's Speak also takes pitch, rate, volume and a cancellation token, and its task
        /// ends when the speech does; here it ends at once.
        /// </summary>
        public Task Speak(string text, CrossLocale? crossLocale)
        {
            Phone.Print($"[speak {crossLocale?.Language}-{crossLocale?.Country}] {text}");
            return Task.CompletedTask;
        }
    }
}
