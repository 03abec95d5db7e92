/*
 * A list of found DocInfo records that also builds the summary line shown for them.
 */
using System.Collections.Generic;
using System.Linq;
using TaltaRex.Models.TaskModels;

namespace TaltaRex.Models.DocModels
{
    /// <summary>
    /// Результат поиска заявки
    /// </summary>
    public class DocSearchResult : List<DocInfo>
    {
        public string GetResultTitleString
        {
            get
            {
                // An empty list gives the "nothing found" text rather than a count of zero.
                if (!this.Any())
                    return "Ничего не найдено";
                return $"Найдено {Count} заявок";
            }
        }
    }
}
