/*
 * Compresses and decompresses whole byte arrays in zlib format through the ZlibStream buffer
 * helpers of Ionic.Zlib.
 */
using Ionic.Zlib;

namespace TaltaRex.Addins
{
    class Zip
    {
        /// <summary>
        /// The input must be zlib data, such as the output of CompressBytes.
        /// </summary>
        public static byte[] DecompressBytes(byte[] compressedBytes)
        {
            return ZlibStream.UncompressBuffer(compressedBytes);
        }

        public static byte[] CompressBytes(byte[] sourceBytes)
        {
            return ZlibStream.CompressBuffer(sourceBytes);
        }
    }
}
