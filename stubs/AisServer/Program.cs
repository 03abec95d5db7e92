// The back office's stand-in: answers the app's protocol from in-memory state seeded from data.json.
namespace AisServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
        }
    }
}
