/*
 * Encrypts a request string with DES in CFB mode with zero padding, using the same eight bytes as
 * key and IV, and returns the ciphertext as base64. RequestEncode is the public entry point;
 * Encrypt does the work.
 */
using System;
using System.Security.Cryptography;
using System.IO;

using CoreUtils.Common;

namespace DALMEVIA.PCSuit.Music
{
    public class KuwoEncode
    {
        /// <summary>
        /// Eight bytes, the DES key size; they serve as both key and IV.
        /// </summary>
        private static readonly byte[] Key = {
            (byte)'K',
            (byte)'E',
            (byte)'Y',
            (byte)'_',
            (byte)'H',
            (byte)'E',
            (byte)'R',
            (byte)'E'
        };

        /**
         * 请求路径中的参数经验encode过程
         * @param src
         * @return
         */
        /* Base64+DES加密 */
        public static string RequestEncode(string src)
        {
            string dest = Encrypt(src);
            return dest;
        }

        private static String Encrypt(string sourceString)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();

            des.Mode = CipherMode.CFB;
            des.Padding = PaddingMode.Zeros;
            byte[] key = Key;
            byte[] IV = Key;

            using (MemoryStream memStream = new MemoryStream())
            {
                try
                {
                    using (CryptoStream crypStream = new CryptoStream(memStream, des.CreateEncryptor(key, IV), CryptoStreamMode.Write))
                    {
                        // Disposing the writer closes the CryptoStream, which writes the final
                        // padded block. memStream.ToArray still returns the data after the
                        // CryptoStream has closed memStream.
                        using (StreamWriter strmWriter = new StreamWriter(crypStream))
                        {
                            strmWriter.Write(sourceString);
                        }
                    }

                    return Convert.ToBase64String(memStream.ToArray());
                }

                catch (CryptographicException e)
                {
                    // Encryption errors are logged and yield null, so callers of RequestEncode
                    // must handle a null result.
                    LogEx.WARN("[Music]", "Encrypt CryptographicException " + e.Message);
                    return null;
                }
                catch (NotSupportedException e)
                {
                    LogEx.WARN("[Music]", "Encrypt NotSupportedException " + e.Message);
                    return null;
                }
            }
        }
    }
}
