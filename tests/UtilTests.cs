/*
 * Checks the PKCE helper against a known verifier and challenge pair, and the character set and
 * length of a generated verifier. It also checks that the random state is unpadded base64url.
 */
using System.Text.RegularExpressions;
using Sysadex.Naa.Sdk.Util;
using Xunit;

namespace Sysadex.Naa.Sdk.Tests
{
    public class UtilTests
    {
        [Fact]
        public void CodeChallengeAndVerifier_FollowsRfc7636()
        {
            var pkce = new CodeChallengeAndVerifier();

            // The verifier and challenge pair of RFC 7636, appendix B.
            Assert.Equal("E9Melhoa2OwvFrEMTJguCHaoeK1t8URWbuGJSstw-cM", pkce.GenerateCodeChallenge("dBjftJeZ4CVP-mB92K27uhbUJU1p1r_wW1gFWFOEjXk"));
            Assert.Matches("^[A-Za-z0-9._~-]{43}$", pkce.GenerateVerifier(43));
        }

        [Fact]
        public void RandomState_IsUnpaddedBase64url()
        {
            // 32 bytes encode to 43 unpadded base64url characters.
            Assert.Matches("^[A-Za-z0-9_-]{43}$", GenerateRandomState.randomDataBase64url(32));
        }
    }
}
