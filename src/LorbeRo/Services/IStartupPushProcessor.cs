/*
 * Handles push data at startup; the Android StartupPushProcessor implements it.
 */
namespace LorbeRo.Services
{
    public interface IStartupPushProcessor
    {
        void Process();
    }
}
