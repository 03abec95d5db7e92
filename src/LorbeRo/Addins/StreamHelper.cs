using System.IO;
using System.Threading.Tasks;

namespace LorbeRo.Addins
{
    public static class StreamHelper
    {
        /// <summary>
        /// Reads the stream from its current position to the end; the stream is left open.
        /// </summary>
        public static async Task<byte[]> GetBytes(this Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                await stream.CopyToAsync(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}
