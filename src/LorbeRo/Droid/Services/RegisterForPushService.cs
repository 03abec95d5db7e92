/*
 * Lets the shared code start Android push registration through the dependency service, handing it
 * to VedroFuncs.StartRegistrationIntentService.
 */
using LorbeRo.Droid.Services;
using LorbeRo.Services;
using TaltaRex.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(RegisterForPushService))]

namespace LorbeRo.Droid.Services
{
    public class RegisterForPushService : IRegisterForPushService
    {
        public void Register()
        {
            VedroFuncs.StartRegistrationIntentService();
        }
    }
}
