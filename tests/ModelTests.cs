/*
 * Checks the models on their own: how BaseResultRoot derives IsSuccess from Error and copies its
 * fields, and that the token, user and auth models read and write the OAuth JSON names.
 */
using System.Net;
using Newtonsoft.Json;
using Sysadex.Naa.Sdk.Model;
using Xunit;

namespace Sysadex.Naa.Sdk.Tests
{
    public class ModelTests
    {
        [Fact]
        public void BaseResultRoot_FailsOnErrorAndCopiesIsSuccessLast()
        {
            var failed = new BaseResultRoot();
            // With no Error set, a new result counts as a success.
            Assert.True(failed.IsSuccess);
            failed.Error = "boom";
            failed.StatusCode = HttpStatusCode.BadRequest;
            failed.ErrorDetail = "detail";
            Assert.False(failed.IsSuccess);

            var copy = new BaseResult();
            failed.CopyTo(copy);
            Assert.False(copy.IsSuccess);
            Assert.Equal("boom", copy.Error);
            Assert.Equal(HttpStatusCode.BadRequest, copy.StatusCode);
            Assert.Equal("detail", copy.ErrorDetail);

            // With a prefix a null Error still becomes text, yet IsSuccess is copied after it.
            var prefixed = new BaseResult<NullResult>();
            new BaseResultRoot().CopyTo(prefixed, "prefix");
            // A null Error joined with the prefix still yields the prefix and its separator.
            Assert.Equal("prefix; ", prefixed.Error);
            Assert.True(prefixed.IsSuccess);
        }

        [Fact]
        public void ResponseModels_UseTheOAuthJsonNames()
        {
            // The JSON keys differ from the property names, so a broken mapping would leave these
            // values null or 0.
            var token = JsonConvert.DeserializeObject<TokenResponse>("{\"access_token\":\"a\",\"expires_in\":3600}");
            var user = JsonConvert.DeserializeObject<UserInformationResponse>("{\"preferred_username\":\"u\"}");
            string auth = JsonConvert.SerializeObject(new AuthTokenResponse { AccessCode = "c", CodeVerifier = "v" });

            Assert.Equal("a", token.AccessToken);
            Assert.Equal(3600, token.Expires);
            Assert.Equal("u", user.UserName);
            // The expected text also fixes the property order: code_verifier is written before
            // code.
            Assert.Equal("{\"code_verifier\":\"v\",\"code\":\"c\"}", auth);
        }
    }
}
