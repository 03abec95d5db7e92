using System;
using System.Security.Cryptography;
using System.Text;

namespace TaltaRex.Addins
{
    /// <summary>
    /// Ciphers of the protocol and of the QR code. The protocol uses AES-256-CBC with PKCS7 and the
    /// fixed key and IV below; the back office must use the same ones.
    /// </summary>
    public static class AesCryptPcl
    {
        private static readonly byte[] Key = Convert.FromHexString("f6c052508fa3228ba4571a9f6d5383ee34f164e226c4564865ad9dc8fcf79d2c");
        private static readonly byte[] IV = Convert.FromHexString("509053ec56d4eb9387818cedc45bf6a7");

        public static byte[] EncryptBytes(byte[] bytes)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                return aes.EncryptCbc(bytes, IV, PaddingMode.PKCS7);
            }
        }

        public static byte[] AES_Decrypt(byte[] bytes)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                return aes.DecryptCbc(bytes, IV, PaddingMode.PKCS7);
            }
        }

        /// <summary>
        /// DES-CBC of base64 text. The key is the first 8 bytes of the key text in the given
        /// encoding and is the IV as well. Zero padding is kept in the result: the caller strips
        /// the '\0' characters.
        /// </summary>
        public static string DecryptDes(string text, string key, Encoding enc)
        {
            var keyBytes = new byte[8];
            Array.Copy(enc.GetBytes(key), keyBytes, 8);
            using (var des = DES.Create())
            {
                des.Key = keyBytes;
                var bytes = des.DecryptCbc(Convert.FromBase64String(text), keyBytes, PaddingMode.Zeros);
                return enc.GetString(bytes);
            }
        }
    }
}
