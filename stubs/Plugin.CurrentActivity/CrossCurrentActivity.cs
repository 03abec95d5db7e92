// Stands in for Plugin.CurrentActivity: the activity on top of the phone's activity stack.
using System.Linq;
using Android.App;
using Stubs;

namespace Plugin.CurrentActivity
{
    public static class CrossCurrentActivity
    {
        public static CurrentActivityImplementation Current { get; } = new CurrentActivityImplementation();
    }

    public class CurrentActivityImplementation
    {
        public Activity Activity => AndroidHost.Activities.LastOrDefault();
    }
}
