// Test rig: the back office and the phone in this process; the phone is driven through its console screen as a user drives it.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using System.Runtime.InteropServices;
using AisServer;
using SkiaSharp;
using ZXing;
using ZXing.Common;
using Stubs.Headless;
using Xamarin.Forms;
using Xunit;

namespace LorbeRo.Tests
{
    public class Harness : IDisposable
    {
        public readonly BackOffice Office;
        /// <summary>What the back office printed (its log and its operator console's answers).</summary>
        public readonly PhoneOutput OfficeLog = new PhoneOutput();
        public readonly string Data = Path.Combine(AppContext.BaseDirectory, "phones", Guid.NewGuid().ToString("N"));
        PhoneInput input;
        PhoneOutput output;
        Task off;
        /// <summary>The phone's process, when it runs in its own.</summary>
        public Process Process;
        int mark;
        bool granted;

        /// <summary>The rig of the last test: a test that failed before its Dispose still frees the phone and the ports.</summary>
        static Harness last;

        public Harness()
        {
            last?.Dispose();
            last = this;
            Assert.True(File.Exists(Environment.GetEnvironmentVariable("SSL_CERT_FILE") ?? ""), "SSL_CERT_FILE must name stubs/AisServer/cert.pem");
            Office = new BackOffice(OfficeLog);
            Office.Start();
        }

        /// <summary>
        /// Switches the phone on (its data folder stays between starts) and waits for the first page; with process, the
        /// phone runs as the README starts it, in a process of its own.
        /// </summary>
        public string Start(string expect = "=== LoginPage ===", bool process = false)
        {
            // A phone switched on again runs a new process on Android: no subscriber of the last run hears Forms' messages.
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).Invoke(MessagingCenter.Instance, null);
            // Nor do the crash handlers that the activities of earlier phones attached.
            foreach (var handlers in new[] { typeof(AppContext).GetField("UnhandledException", BindingFlags.NonPublic | BindingFlags.Static), typeof(TaskScheduler).GetField("UnobservedTaskException", BindingFlags.NonPublic | BindingFlags.Static) })
                handlers.SetValue(null, Delegate.Combine(((Delegate)handlers.GetValue(null))?.GetInvocationList().Where(d => d.Method.DeclaringType != typeof(LorbeRo.Droid.MainActivity)).ToArray() ?? new Delegate[0]));
            input = new PhoneInput();
            output = new PhoneOutput();
            mark = 0;
            var args = new[] { "--data", Data, "aishost_key=::1", "passporturl_key=https://localhost:8043/ords/rest/bot/" };
            if (!process)
            {
                off = Launcher.Program.Start(args, input, output);
                return See(expect);
            }
            var start = new ProcessStartInfo("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "Launcher.dll") }.Concat(args))
                { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            Process = Process.Start(start);
            Task.Run(() => { for (int c; (c = Process.StandardOutput.Read()) >= 0;) output.Write((char)c); });
            Task.Run(() => { for (string line; (line = input.ReadLine()) != null;) Process.StandardInput.WriteLine(line); });
            return See(expect);
        }

        /// <summary>Types a line; with expect, waits until the phone prints it and returns what was printed since the line.</summary>
        public string Do(string line, string expect = null)
        {
            mark = output.Mark;
            input.Send(line);
            return expect == null ? null : See(expect);
        }

        /// <summary>Types a line for the element shown with the text: "tap", "type", "row", ... with its number put in.</summary>
        public string On(string element, string command, string expect, string arg = "")
        {
            return Do($"{command} {N(element)} {arg}".TrimEnd(), expect);
        }

        /// <summary>Waits until the phone has printed the text since the last line typed.</summary>
        public string See(string text, int timeoutMs = 20000)
        {
            if (!output.WaitFor(text, mark, timeoutMs))
                Assert.Fail($"no \"{text}\" on the phone; after the last line it printed:\n{output.ToString().Substring(mark)}");
            return output.ToString().Substring(mark);
        }

        /// <summary>Waits until the screen holds the pattern (a regular expression); returns the screen.</summary>
        public string Shows(string pattern)
        {
            for (var end = DateTime.UtcNow.AddSeconds(20); !Regex.IsMatch(Screen ?? "", pattern); Thread.Sleep(20))
                if (DateTime.UtcNow > end)
                    Assert.Fail($"the screen does not show /{pattern}/:\n{Screen}");
            return Screen;
        }

        /// <summary>Waits until the back office has printed the text; returns all it printed.</summary>
        public string Seen(string text)
        {
            Assert.True(OfficeLog.WaitFor(text), $"no \"{text}\" from the back office:\n{OfficeLog}");
            return OfficeLog.ToString();
        }

        /// <summary>Waits until the phone's main thread has done the work posted to it so far.</summary>
        public void Idle()
        {
            using var done = new ManualResetEventSlim();
            MainLoop.Post(done.Set);
            Assert.True(done.Wait(30000), "the phone's main thread is stuck");
        }

        /// <summary>The connections to the back office (port 11115) on this machine: inode and state.</summary>
        static (string Inode, string State)[] Connections() => File.ReadLines("/proc/net/tcp6").Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(s => s[2].EndsWith(":2B6B")).Select(s => (s[9], s[3])).ToArray();

        /// <summary>Those of earlier phones, which may have been switched off in the middle of an exchange.</summary>
        readonly string[] earlierConnections = Connections().Select(c => c.Inode).ToArray();

        /// <summary>Whether the phone, within a second, has closed each connection whose exchange ended: none waits half-closed by the back office.</summary>
        public bool ConnectionsClosed() => SpinWait.SpinUntil(() => !Connections().Any(c => c.State == "08" && !earlierConnections.Contains(c.Inode)), 1000);

        /// <summary>A line on the back office's operator console.</summary>
        public void Operator(string line) => new OperatorConsole(Office).Execute(line);

        /// <summary>The screen as printed last.</summary>
        public string Screen => Process == null ? ConsoleScreen.Current.Text : Regex.Split(output.ToString(), "\n(?==== )").Last();

        /// <summary>The screen once nothing on it is loading: its elements and rows keep their numbers.</summary>
        string Settled => Shows(@"^(?![\s\S]*\((loading|refreshing)\))");

        /// <summary>The number of the element shown with the text.</summary>
        public int N(string text)
        {
            var m = Regex.Match(Settled, @"^ *(\d+)\. .*" + Regex.Escape(text), RegexOptions.Multiline);
            Assert.True(m.Success, $"no element \"{text}\" on the screen:\n{Screen}");
            return int.Parse(m.Groups[1].Value);
        }

        /// <summary>The number of the list row shown with the text.</summary>
        public int Row(string text)
        {
            var m = Regex.Match(Settled, @"^ +(\d+)\) .*" + Regex.Escape(text), RegexOptions.Multiline);
            Assert.True(m.Success, $"no row \"{text}\" on the screen:\n{Screen}");
            return int.Parse(m.Groups[1].Value);
        }

        /// <summary>Taps the row shown with the text in the list shown first.</summary>
        public string OpenRow(string text, string expect) => Do($"row {N("list")} {Row(text)}", expect);

        /// <summary>A picture file, as a camera or a gallery would hand it over.</summary>
        public string Picture(int width = 300, int height = 400)
        {
            using var bitmap = new SKBitmap(width, height);
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.LightBlue);
                canvas.DrawCircle(width / 2, height / 2, width / 3, new SKPaint { Color = SKColors.DarkRed });
            }
            return Save(bitmap);
        }

        /// <summary>A picture of a QR or PDF417 code of the text, as the camera sees it.</summary>
        public string Code(BarcodeFormat format, string text, bool inverted = false)
        {
            var pixels = new BarcodeWriterPixelData { Format = format, Options = new EncodingOptions { Width = 600, Height = 300, Margin = 10 } }.Write(text);
            for (var i = 0; inverted && i < pixels.Pixels.Length; i++)
                pixels.Pixels[i] = i % 4 == 3 ? pixels.Pixels[i] : (byte)(255 - pixels.Pixels[i]);
            using var bitmap = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888));
            Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
            return Save(bitmap);
        }

        string Save(SKBitmap bitmap)
        {
            var file = Path.Combine(Directory.CreateDirectory(Path.Combine(Data, "in")).FullName, Guid.NewGuid().ToString("N") + ".png");
            using (var stream = File.Create(file))
                bitmap.Encode(stream, SKEncodedImageFormat.Png, 100);
            return file;
        }

        /// <summary>Logs in with the password; on a new phone it grants the camera and the location first.</summary>
        public string Login(string user = "agent1", string pass = "pass1", string expect = "Среднее время ожидания")
        {
            On("Имя пользователя", "type", user + "]", user);
            On("Пароль", "type", "*]", pass);
            if (granted)
                return On("<Войти>", "tap", expect);
            granted = true;
            On("<Войти>", "tap", "Camera?");
            Do("Да", "Location?");
            return Do("Да", expect);
        }

        /// <summary>Switches the phone off as its user does.</summary>
        public void Quit()
        {
            Do("quit", "(the phone is off)");
            Assert.True(off.Wait(30000), "the phone did not switch off");
        }

        public void Dispose()
        {
            if (last != this)
                return;
            last = null;
            if (Process != null && !Process.HasExited)
                Process.Kill();
            if (off != null && !off.IsCompleted)
            {
                MainLoop.Post(ConsoleScreen.Current.Quit);
                off.Wait(30000);
            }
            Office.Stop();
            // The phone's last writes may still be on their way.
            for (var i = 0; i < 10 && Directory.Exists(Data); i++)
                try { Directory.Delete(Data, true); } catch (IOException) { Thread.Sleep(100); }
        }
    }
}
