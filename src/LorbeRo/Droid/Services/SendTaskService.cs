using Android.App;

namespace LorbeRo.Droid.Services
{
    /// <summary>
    /// MainActivity stops it on StopSendTaskMessage. Tasks are sent by SendTaskRunner, so
    /// nothing starts it.
    /// </summary>
    [Service]
    public class SendTaskService : Service
    {
    }
}
