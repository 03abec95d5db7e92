/*
 * Response shape that carries a list of reference-type items in Data.
 */
using System.Collections.Generic;

namespace TaltaRex.Models
{
    public interface IDataResponse<T> where T:class
    {
        List<T> Data { get; set; }
    }
}
