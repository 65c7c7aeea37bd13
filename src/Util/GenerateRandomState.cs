/*
 * Makes the random state string: fills the requested number of bytes from a cryptographic
 * generator and returns them base64url-encoded without padding.
 */
using System;
using System.Security.Cryptography;

namespace Sysadex.Naa.Sdk.Util
{
    public static class GenerateRandomState
    {
        public static string randomDataBase64url(uint length)
        {
            byte[] bytes = new byte[length];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            return base64urlencodeNoPadding(bytes);
        }

        private static string base64urlencodeNoPadding(byte[] buffer)
        {
            // 32 bytes give 44 base64 characters, one of them '=', so 43 remain after stripping.
            string base64 = Convert.ToBase64String(buffer);

            // Converts base64 to base64url.
            base64 = base64.Replace("+", "-");
            base64 = base64.Replace("/", "_");
            // Strips padding.
            base64 = base64.Replace("=", "");

            return base64;
        }
    }
}
