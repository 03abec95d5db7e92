using Ionic.Zlib;

namespace TaltaRex.Addins
{
    class Zip
    {
        /// <summary>
        /// Uses the zlib format with header and checksum, so input must have been written by a zlib
        /// writer such as CompressBytes.
        /// </summary>
        public static byte[] DecompressBytes(byte[] compressedBytes)
        {
            byte[] decompressedBytes = ZlibStream.UncompressBuffer(compressedBytes);
            return decompressedBytes;
        }

        public static byte[] CompressBytes(byte[] sourceBytes)
        {
            byte[] compressedBytes = ZlibStream.CompressBuffer(sourceBytes);
            return compressedBytes;
        }
    }
}
