/*
 * Carries an OperatorsStat object in Stat, alongside the inherited Message text.
 */
using LorbeRo.Models.TaskModels;

namespace LorbeRo.Messages
{
    public class UpdStatMessage : BaseMessage
    {
        public OperatorsStat Stat { get; set; }
    }
}
