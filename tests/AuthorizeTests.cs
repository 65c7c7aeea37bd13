/*
 * Drives Authorize.DoAuth end to end over a loopback redirect. Each test initializes the TEST
 * environment on a free port, and a handler on InvokeProcessStart reads the state from the
 * authorize URL and sends the GET a browser would send. The tests check the success case and three
 * bad redirects, a run with no handler subscribed, and a pending wait ended by
 * StopHttpListenerOnCancel. The success case checks the authorize URL's query and the PKCE pair,
 * and each bad redirect checks its ErrorDetail.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Web;
using Sysadex.Naa.Sdk.Client;
using Sysadex.Naa.Sdk.Initialize;
using Sysadex.Naa.Sdk.Model;
using Sysadex.Naa.Sdk.Util;
using Xunit;

// Authorize and AuthorizeUrlsAndCredentials keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sysadex.Naa.Sdk.Tests
{
    public class AuthorizeTests
    {
        /// <summary>
        /// One HttpClient plays the browser for every test; GetStringAsync throws on a non-success
        /// status, which would surface when the page is awaited.
        /// </summary>
        private static readonly HttpClient Browser = new HttpClient();

        /// <summary>
        /// Initializes TEST with a redirect address on a free loopback port.
        /// </summary>
        internal static void InitializeOnFreePort()
        {
            // Port 0 lets the OS pick a free port, and the probe is stopped at once so the
            // listener started by DoAuth can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            AuthorizeUrlsAndCredentials.Initialize("TEST", new APICredentials
            {
                clientId = "test-client",
                clientSecret = "test-secret",
                redirectUris = $"http://127.0.0.1:{port}/"
            });
        }

        /// <summary>
        /// Runs DoAuth with a handler that plays the browser: it sends the redirect with the query
        /// that redirectQuery makes from the request's state.
        /// </summary>
        private static async Task<(BaseResult<AuthTokenResponse> Result, string AuthorizeUrl, string Page)> SignIn(Func<string, string> redirectQuery)
        {
            InitializeOnFreePort();
            var authorize = new Authorize();
            string authorizeUrl = null;
            Task<string> page = null;
            // The handler runs inside DoAuth, so authorizeUrl and page are set once DoAuth
            // returns; if the event is never raised, page stays null and awaiting it throws.
            authorize.InvokeProcessStart += (sender, url) =>
            {
                authorizeUrl = url;
                string state = HttpUtility.ParseQueryString(new Uri(url).Query)["state"];
                // The GET is not awaited in the handler; its page is awaited only after DoAuth has
                // returned.
                page = Browser.GetStringAsync(AuthorizeUrlsAndCredentials.RedirectURI + "?" + redirectQuery(state));
            };
            var result = await authorize.DoAuth();
            return (result, authorizeUrl, await page);
        }

        [Fact]
        public async Task DoAuth_ReturnsTheRedirectCodeWithItsVerifier()
        {
            var (result, authorizeUrl, page) = await SignIn(state => "code=the-code&state=" + state);

            Assert.True(result.IsSuccess);
            Assert.Equal("the-code", result.Result.AccessCode);
            // The challenge recomputed from the returned verifier must equal the code_challenge
            // that was sent, tying the verifier to this request.
            Assert.Equal(128, result.Result.CodeVerifier.Length);
            var query = HttpUtility.ParseQueryString(new Uri(authorizeUrl).Query);
            Assert.Equal(new CodeChallengeAndVerifier().GenerateCodeChallenge(result.Result.CodeVerifier), query["code_challenge"]);
            Assert.StartsWith(AuthorizeUrlsAndCredentials.Url + "/authorize?", authorizeUrl);
            Assert.Equal("test-client", query["client_id"]);
            Assert.Equal(AuthorizeUrlsAndCredentials.RedirectURI, query["redirect_uri"]);
            // 32 random bytes are 256 bits, and 256 / 6 rounds up to 43 unpadded base64url
            // characters.
            Assert.Equal(43, query["state"].Length);
            Assert.Contains("&code_challenge_method=S256&", authorizeUrl);
            Assert.Contains("&scope=openid%20profile%20email", authorizeUrl);
            // The listener's reply is expected to hold a meta refresh to the environment's
            // DefaultPage.
            Assert.Contains($"content='0;url={AuthorizeUrlsAndCredentials.DefaultPage}'", page);
        }

        /// <summary>
        /// {0} is filled with the real state; the second row sends no code, and the third appends x
        /// so the states differ.
        /// </summary>
        [Theory]
        [InlineData("error=access_denied&state={0}", "Error Authenticating from Naa. Received error code- access_denied")]
        [InlineData("state={0}", "Error Authenticating from Naa. Received null Code and State from Naa- OK")]
        [InlineData("code=the-code&state={0}x", "Error Authenticating from Naa. Received State does not match the request State")]
        public async Task DoAuth_RefusesAWrongRedirect(string queryFormat, string errorDetail)
        {
            var (result, _, _) = await SignIn(state => string.Format(queryFormat, state));

            Assert.False(result.IsSuccess);
            Assert.Null(result.Result);
            Assert.Equal(errorDetail, result.ErrorDetail);
        }

        [Fact]
        public async Task DoAuth_FailsWithNoHandlerSubscribed()
        {
            InitializeOnFreePort();

            // With nothing subscribed, raising the event is expected to fail inside DoAuth and
            // come back as a failed result, not an exception.
            var result = await new Authorize().DoAuth();

            Assert.False(result.IsSuccess);
            Assert.StartsWith("Error Authenticating from Naa- ", result.ErrorDetail);
        }

        [Fact]
        public async Task StopHttpListenerOnCancel_EndsAWaitingDoAuth()
        {
            InitializeOnFreePort();
            var authorize = new Authorize();
            authorize.InvokeProcessStart += (sender, url) => { };

            // DoAuth runs up to its wait for the redirect before it returns the task.
            var pending = authorize.DoAuth();
            // The empty handler sends no redirect, so only this call can end the wait, and the
            // result must carry the timer's error text.
            authorize.StopHttpListenerOnCancel();
            var result = await pending;

            Assert.False(result.IsSuccess);
            Assert.Equal("NAA HTTP Listener Stopped By Timer", result.Error);
        }
    }
}
