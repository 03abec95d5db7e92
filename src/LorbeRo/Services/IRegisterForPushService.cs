/*
 * Starts registration for push notifications.
 */
namespace LorbeRo.Services
{
	public interface IRegisterForPushService
	{
        void Register();
    }
}
