// Stands in for Mono.Android's Java.IO.File, Java.Util.Regex, Android.Net.Uri, Android.Util (Log, Patterns), Android.Accounts and Android.Runtime.
using System;
using System.Text.RegularExpressions;
using Stubs;

namespace Java.IO
{
    public class File
    {
        public File(string path) { Path = path; }
        public string Path { get; }
        /// <summary>
        /// GetFullPath also resolves . and .. segments, which Java's getAbsolutePath leaves in
        /// place.
        /// </summary>
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public override string ToString() => Path;
    }
}

namespace Java.Util.Regex
{
    public class Pattern
    {
        readonly System.Text.RegularExpressions.Regex regex;

        Pattern(string regex) { this.regex = new System.Text.RegularExpressions.Regex("^(?:" + regex + ")$"); }

        public static Pattern Compile(string regex) => new Pattern(regex);
        public Matcher Matcher(string input) => new Matcher(regex, input);
    }

    public class Matcher
    {
        readonly System.Text.RegularExpressions.Regex regex;
        readonly string input;

        internal Matcher(System.Text.RegularExpressions.Regex regex, string input) { this.regex = regex; this.input = input; }

        /// <summary>Whether the whole input matches.</summary>
        public bool Matches() => regex.IsMatch(input);
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;

        Uri(string text, string filePath) { this.text = text; FilePath = filePath; }

        /// <summary>The file behind a file:// or content:// uri of this phone (what a viewer would open).</summary>
        internal string FilePath { get; }

        public static Uri Parse(string uriString) => new Uri(uriString, uriString.StartsWith("file://") ? uriString.Substring(7) : null);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath, file.AbsolutePath);
        internal static Uri Content(string authority, string path, string filePath) => new Uri($"content://{authority}/{path}", filePath);

        public override string ToString() => text;
    }
}

namespace Android.Util
{
    /// <summary>Logcat: each line goes to the phone's console.</summary>
    public static class Log
    {
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);

        static int Write(string level, string tag, string msg)
        {
            Phone.Print($"{level}/{tag}: {msg}");
            return msg.Length;
        }
    }

    public static class Patterns
    {
        public static readonly Java.Util.Regex.Pattern EmailAddress = Java.Util.Regex.Pattern.Compile(
            "[a-zA-Z0-9+._%\\-]{1,256}@[a-zA-Z0-9][a-zA-Z0-9\\-]{0,64}(\\.[a-zA-Z0-9][a-zA-Z0-9\\-]{0,25})+");
    }
}

namespace Android.Accounts
{
    public class Account
    {
        public string Name { get; set; }
    }

    public class AccountManager
    {
        public static AccountManager Get(Android.Content.Context context) => new AccountManager();

        /// <summary>No account is signed in on this phone.</summary>
        public Account[] GetAccounts() => new Account[0];
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public enum JniHandleOwnership { DoNotTransfer = 0 }

    public static class ResourceIdManager
    {
        /// <summary>The app's Resource ids are final here: there are no library resources to renumber.</summary>
        public static void UpdateIdValues() { }
    }
}
