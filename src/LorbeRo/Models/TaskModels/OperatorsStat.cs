namespace LorbeRo.Models.TaskModels
{
    /// <summary>
    /// The operators' statistics shown above the outgoing tasks. AvgWaitTime is "m:ss".
    /// </summary>
    public class OperatorsStat
    {
        public int TotalCount { get; set; }
        public int FreeCount { get; set; }
        public int ReadyCount { get; set; }
        public string AvgWaitTime { get; set; }

        public override string ToString()
        {
            return $"total={TotalCount}, free={FreeCount}, ready={ReadyCount}, wait={AvgWaitTime}";
        }
    }
}
