/*
 * Adds a string extension that collapses each run of the given separator characters into one
 * replacement string, so "a,,b" with ',' and "-" gives "a-b". Leading and trailing separators
 * disappear.
 */
using Xamarin.Forms;

using Newtonsoft.Json;

namespace Masked.Library
{
    public static class Exts
    {
        public static string Replace(this string s, char[] separators, string newVal)
        {
            return string.Join(newVal, s.Split(separators, System.StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
