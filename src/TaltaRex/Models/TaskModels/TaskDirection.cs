/*
 * Task direction, In or Out; In is 0 and so the default.
 */
namespace TaltaRex.Models.TaskModels
{
    public enum TaskDirection
    {
        In,
        Out
    }
}
