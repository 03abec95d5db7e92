using Newtonsoft.Json;

namespace TaltaRex.Extensions.JSON
{
    public static class MyJsonConverter
    {
        /// <summary>
        /// The object as JSON text, indented when asked.
        /// </summary>
        public static string GetAsString(object obj, bool indented)
        {
            return JsonConvert.SerializeObject(obj, indented ? Formatting.Indented : Formatting.None);
        }
    }
}
