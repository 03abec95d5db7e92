using TaltaRex.Models.BaseModels;

namespace LorbeRo.Models
{
    /// <summary>
    /// Point where policies are issued, with its position on the map.
    /// </summary>
    public class PvpInfo : AIS_NAME_NOTE
    {
        public double LAT { get; set; }
        public double LNG { get; set; }
    }
}
