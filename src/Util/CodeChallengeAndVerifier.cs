using System;
using System.Security.Cryptography;
using System.Text;

namespace Sysadex.Naa.Sdk.Util
{
    /// <summary>
    /// Utility class for generation of Oauth2.0 PKCE Challenge and Verifier pair.
    /// </summary>
    public class CodeChallengeAndVerifier
    {
        /// <summary>
        /// Generating Code Challenge
        /// </summary>
        /// <param name="verifier">Verifier generated for authentication process.</param>
        /// <returns>Code Challenge computed from generated SHA256 encoded byte stream.</returns>
        public string GenerateCodeChallenge(string verifier)
        {
            // The verifier is hashed as ASCII; every character produced by GenerateVerifier is
            // ASCII, so each one becomes exactly one input byte.
            var sha256 = new SHA256Managed();
            var challengeBytes = sha256.ComputeHash(Encoding.ASCII.GetBytes(verifier));
            return GenerateCodeChallengeFromByte(challengeBytes);
        }

        /// <summary>
        /// Convert hash code to base64 encoding
        /// </summary>
        /// <param name="codeChallenge">Generated SHA256 encoded byte stream for the against code challenge</param>
        /// <returns>Base64 encoded String after encoding and relace characters and remove padding.</returns>
        private string GenerateCodeChallengeFromByte(byte[] codeChallenge)
        {
            // Base64url without padding: "+" becomes "-", "/" becomes "_", and the trailing "=" is
            // dropped. A 32-byte SHA-256 hash always gives 43 characters.
            return Convert.ToBase64String(codeChallenge).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// Generate Verifier Code of specific length
        /// </summary>
        /// <param name="length">Length of the verifier to be generated</param>
        /// <returns>Verifier of required length with url supported characters.</returns>
        public string GenerateVerifier(int length = 128)
        {
            // Built by string concatenation, so every pass allocates a new string. At the default
            // length of 128 this costs little.
            var result = "";
            // the set of characters supported in the verifier, convert to char array
            var chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-._~".ToCharArray();
            using (var random = new RNGCryptoServiceProvider())
            {
                var buffer = new byte[4];
                // add the loop for each random character
                for (var i = 0; i < length; i++)
                {
                    random.GetBytes(buffer);
                    // A random 32-bit value reduced modulo the 66-character alphabet picks each
                    // character. The result uses only the characters listed above.
                    result += chars[BitConverter.ToUInt32(buffer, 0) % (uint)chars.Length];
                }
            }
            return result;
        }

        /// <summary>
        /// Generate Verifier and Challenge Pair
        /// </summary>
        /// <param name="length">Length of the verifier to be generated</param>
        /// <returns>The verifier and Challenge Pair.</returns>
        public (string, string) GenerateVerifierAndChallenge(int length = 128)
        {
            // The challenge is derived from this exact verifier. The caller must keep the verifier
            // to send later with the authorization code.
            var verifier = GenerateVerifier(length);
            return (verifier, GenerateCodeChallenge(verifier));
        }
    }
}
