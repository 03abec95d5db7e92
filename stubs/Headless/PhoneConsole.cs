// Stands in for the person at the phone's console, for programs that drive it (tests): lines to type, and a record of what was printed.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;

namespace Stubs.Headless
{
    /// <summary>The console's input: each Send is a line typed; Close ends the input.</summary>
    public class PhoneInput : TextReader
    {
        readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        public void Send(string line) => lines.Add(line);

        public override void Close() => lines.CompleteAdding();

        public override string ReadLine() => lines.TryTake(out var line, Timeout.Infinite) ? line : null;
    }

    /// <summary>The console's output, kept whole: WaitFor waits until the text printed after a mark holds a given text.</summary>
    public class PhoneOutput : TextWriter
    {
        readonly StringBuilder text = new StringBuilder();

        public override Encoding Encoding => Encoding.UTF8;

        public override void Write(char value)
        {
            lock (this)
            {
                text.Append(value);
                Monitor.PulseAll(this);
            }
        }

        public override void Write(string value)
        {
            lock (this)
            {
                text.Append(value);
                Monitor.PulseAll(this);
            }
        }

        /// <summary>Everything printed so far.</summary>
        public override string ToString()
        {
            lock (this)
                return text.ToString();
        }

        /// <summary>A mark: the length of what was printed so far.</summary>
        public int Mark
        {
            get { lock (this) return text.Length; }
        }

        /// <summary>Waits until the text printed after the mark holds the given text; returns false when the time is up.</summary>
        public bool WaitFor(string value, int from = 0, int timeoutMs = 30000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (this)
            {
                while (text.ToString(from, text.Length - from).IndexOf(value, StringComparison.Ordinal) < 0)
                {
                    var left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        return false;
                    Monitor.Wait(this, left);
                }
                return true;
            }
        }
    }
}
