/*
 * Holds the list of T that Newtonsoft maps from the JSON "DATA" field.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TaltaRex.Models
{
    public class DataResponse<T> : IDataResponse<T> where T : class
    {
        [JsonProperty("DATA")]
        public List<T> Data { get; set; }
    }
}
