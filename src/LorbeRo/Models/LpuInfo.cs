using TaltaRex.Models.BaseModels;

namespace LorbeRo.Models
{
    /// <summary>
    /// Medical institution (LPU) of the server's list.
    /// </summary>
    public class LpuInfo : AIS_NAME_NOTE
    {
    }
}
