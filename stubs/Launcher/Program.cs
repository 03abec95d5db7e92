// Starts the phone: the Android stand-in with the app assembly, as Android starts an installed app.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Settings;
using Stubs;
using Stubs.Headless;

namespace Launcher
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Start(args, Console.In, Console.Out).Wait();
        }

        /// <summary>
        /// Switches the phone on: its main thread runs on a new thread, its screen reads commands from input and prints on
        /// output. Options: --data FOLDER (the phone's data folder), --position LAT,LON (what the geolocator reports), and
        /// key=value settings written into the settings store before the app starts. The task ends when the phone is off.
        /// </summary>
        public static Task Start(string[] args, TextReader input, TextWriter output)
        {
            // Android's runtime has the code pages (the protocol's cp1251) built in.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Phone.Out = output;
            Phone.AppAssembly = Assembly.Load("LorbeRo");
            var settings = new List<string[]>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data")
                    Phone.DataDir = Path.GetFullPath(args[++i]);
                else if (args[i] == "--position")
                {
                    var position = args[++i].Split(',');
                    Phone.Latitude = double.Parse(position[0], CultureInfo.InvariantCulture);
                    Phone.Longitude = double.Parse(position[1], CultureInfo.InvariantCulture);
                }
                else
                    settings.Add(args[i].Split('=', 2));
            }
            foreach (var setting in settings)
                CrossSettings.Current.AddOrUpdateValue(setting[0], setting.Length > 1 ? setting[1] : "");

            var screen = new ConsoleScreen(input, output);
            var off = new TaskCompletionSource<bool>();
            new Thread(() =>
            {
                MainLoop.Run();
                off.SetResult(true);
            }).Start();
            AndroidHost.Start();
            screen.Start();
            return off.Task;
        }
    }
}
