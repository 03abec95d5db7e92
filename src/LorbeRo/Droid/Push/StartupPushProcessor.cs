/*
 * Asks the current MainApplication to process its startup bundle, and does nothing while no
 * application instance exists.
 */
using LorbeRo.Services;

namespace LorbeRo.Droid.Push
{
    public class StartupPushProcessor : IStartupPushProcessor
    {
        public void Process()
        {

            var application = MainApplication.Current;
            
            if (application == null) {
                return;
            }

            application.ProcessStartupBundle();

        }
    }
}
