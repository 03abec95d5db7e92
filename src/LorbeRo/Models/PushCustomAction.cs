/*
 * Explicit action codes 1 to 3; a default of 0 matches none of them.
 */
namespace LorbeRo.Models
{
    public enum PushCustomAction {
        NewTaskState=1,
        NewTaskMessage=2,
        NewOperatorsStat=3
    }
}
