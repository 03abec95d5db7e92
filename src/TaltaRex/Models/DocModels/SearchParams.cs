using System;

namespace TaltaRex.Models.DocModels
{
    /// <summary>
    /// Параметры поиска заявок. A birth date left at its default means no birth date filter; the
    /// signing period starts as the last month.
    /// </summary>
    public class SearchParams
    {
        public string AGREEID { get; set; }
        public string ENP { get; set; }
        public string NPOLIS { get; set; }
        public string FAM { get; set; }
        public string IM { get; set; }
        public string OT { get; set; }
        public DateTime DR { get; set; }
        public DateTime SIGNFROM { get; set; } = DateTime.Today.AddMonths(-1);
        public DateTime SIGNTILL { get; set; } = DateTime.Today;
    }
}
