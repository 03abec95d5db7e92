// Starts the phone: the Android stand-in with the app assembly, as Android starts an installed app.
namespace Launcher
{
    public static class Program
    {
        public static void Main(string[] args)
        {
        }
    }
}
