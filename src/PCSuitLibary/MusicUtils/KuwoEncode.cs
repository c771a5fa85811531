/*
 * Encrypts a string with DES in CFB mode and returns the ciphertext as Base64, or null when
 * encryption throws. RequestEncode only forwards to the private routine, which builds a new
 * provider for each call, so no cipher state is shared between calls.
 */
using System.IO;
using CoreUtils.Common;
using System.Security.Cryptography;

namespace PCSuitLibary.MusicUtils
{
    public class KuwoEncode
    {       
        /// <summary>
        /// Eight bytes, which is the DES key and block size; the same array is used as both key and
        /// IV.
        /// </summary>
        private static readonly byte[] Key = { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF };

        public static string RequestEncode(string src)
        {
            return Encrypton(src);
        }

        private static string Encrypton(string text)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            des.Mode = CipherMode.CFB;
            // Zero padding fills the final block up to a multiple of 8 bytes.
            des.Padding = PaddingMode.Zeros;

            byte[] bKey = Key;
            byte[] iv = Key;

            using (MemoryStream ms = new MemoryStream())
            {
                try
                {
                    using (CryptoStream cStream = new CryptoStream(ms, des.CreateEncryptor(bKey, iv), CryptoStreamMode.Write))
                    {
                        // Disposing the writer flushes it and closes the crypto stream, which
                        // writes the final padded block into the memory stream.
                        using (StreamWriter sWriter = new StreamWriter(cStream))
                        {
                            sWriter.Write(text);
                        }
                    }
                    // This runs after both using blocks have closed, so the output includes the
                    // final block; MemoryStream.ToArray still works on a closed stream.
                    return System.Convert.ToBase64String(ms.ToArray());
                }
                catch (CryptographicException e) // Symmetric Cryptographic Exception
                {
                    LogEx.WARN("[Music]", "Encrypt CryptographicException " + e.Message);
                    // Callers receive null for any cryptographic or unsupported-operation failure.
                    return null;
                }
                catch (System.NotSupportedException e)
                {
                    LogEx.WARN("[Music]", "Encrypt NotSupportedException " + e.Message);
                    return null;
                }
            }
        }
    }
}
