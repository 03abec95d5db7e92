// The back office's stand-in: answers the app's protocol from in-memory state seeded from data.json.
using System;
using System.Threading;

namespace AisServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var office = new BackOffice();
            office.Start();
            // Without a console (input at its end) the back office serves until it is stopped.
            if (!new OperatorConsole(office).Run(Console.In))
            {
                Thread.Sleep(Timeout.Infinite);
            }
            office.Stop();
        }
    }
}
