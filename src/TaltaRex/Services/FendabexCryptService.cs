/*
 * Implements ICryptService by pairing Zip compression with AesCryptPcl encryption. EncryptBytes
 * compresses and then encrypts, and DecryptBytes undoes this in reverse order, decrypting before
 * decompressing, so bytes from one side are only readable through the other.
 */
using Akavache;
using TaltaRex.Addins;
using TaltaRex.Common;
using TaltaRex.Models;
using TaltaRex.Protocol;
using FreshMvvm;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LorbeRo;
using Splat;
using Application = Xamarin.Forms.Application;

namespace TaltaRex.Services
{
    public class FendabexCryptService : ICryptService
    {
        public static byte[] Compress(byte[] bytes)
        {
            return Zip.CompressBytes(bytes);
        }

        public static byte[] Decompress(byte[] compressedBytes)
        {
            return Zip.DecompressBytes(compressedBytes);
        }

        public static byte[] Encrypt(byte[] bytes)
        {
            return AesCryptPcl.EncryptBytes(bytes);
        }

        public static byte[] Decrypt(byte[] encryptedBytes)
        {
            return AesCryptPcl.AES_Decrypt(encryptedBytes);
        }

        public byte[] EncryptBytes(byte[] bytes)
        {
            return Encrypt(Compress(bytes));
        }

        public byte[] DecryptBytes(byte[] bytes)
        {
            return Decompress(Decrypt(bytes));
        }
    }
}
