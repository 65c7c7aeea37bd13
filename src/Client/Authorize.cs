/*
 * Runs a browser-based OAuth authorization-code sign-in with PKCE and returns the authorization
 * code together with its verifier. DoAuth makes a verifier, challenge and random state, and builds
 * the authorize URL from the static AuthorizeUrlsAndCredentials values, so Initialize must run
 * first. It then listens on the redirect URI and raises InvokeProcessStart with that URL for the
 * caller to open. It then awaits one incoming request and checks its query string. A five-minute
 * timer or StopHttpListenerOnCancel closes the shared static listener, which makes the wait throw;
 * the static flag tells the catch block to report this as a timeout.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Sysadex.Naa.Sdk.Model;
using Sysadex.Naa.Sdk.NaaLogger;
using Sysadex.Naa.Sdk.Initialize;
using Sysadex.Naa.Sdk.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Sysadex.Naa.Sdk.Client
{
    public class Authorize
    {
        /// <summary>
        /// Prefix used in some of the log messages.
        /// </summary>
        private const string EventSource = "Authorize";
        /// <summary>
        /// Static, so every Authorize instance shares it; the timer handler and
        /// StopHttpListenerOnCancel close whichever listener the latest DoAuth stored here.
        /// </summary>
        private static HttpListener _httpListener;
        /// <summary>
        /// Set true by both stop paths before they close the listener; DoAuth resets it at the
        /// start and in its catch.
        /// </summary>
        private static bool _isHttpListenerStoppedByTimer;

        /// <summary>
        /// Raised once per DoAuth with the full authorize URL, after the listener has started. With
        /// no subscriber the Invoke call throws, and the catch turns that into a failed result.
        /// </summary>
        public event EventHandler<string> InvokeProcessStart;

        /// <summary>
        /// Failures inside the try come back as a result with IsSuccess false and ErrorDetail set.
        /// On success Result carries the code and the verifier; no token is requested here.
        /// </summary>
        public async Task<BaseResult<AuthTokenResponse>> DoAuth()
        {
            // The BaseResultRoot constructor sets IsSuccess to true, so the success path only has
            // to fill Result.
            BaseResult<AuthTokenResponse> authtokenresponse = new BaseResult<AuthTokenResponse>();
            // initiate OAuth flow to get user to login and get AccessCode and CodeVerifier
            _httpListener = new HttpListener();
            HttpListenerContext context = null;

            // Stop the HTTP listening by Timer
            _isHttpListenerStoppedByTimer = false;
            // The timer fires on a thread-pool thread. Closing the listener from there makes the
            // pending GetContextAsync throw.
            System.Timers.Timer httpListeningTimer = new System.Timers.Timer();
            // 5 minutes is 300000 ms. The timer repeats until stopped, but StopHttpListening does
            // nothing once the listener is no longer listening.
            httpListeningTimer.Interval = TimeSpan.FromMinutes(5).TotalMilliseconds;
            httpListeningTimer.Elapsed += StopHttpListening;
            httpListeningTimer.Start();
            NaaSdkFileLogger.Info($"{EventSource} : httpListeningTimer started- {DateTime.Now}");

            try
            {
                CodeChallengeAndVerifier codeChallengeAndVerifier = new CodeChallengeAndVerifier();
                // The verifier has 128 characters drawn from 66 URL-safe ones. The challenge is
                // the base64url SHA-256 of the verifier: 32 bytes give 43 characters once the
                // padding is removed.
                var (code_verifier, code_challenge) = codeChallengeAndVerifier.GenerateVerifierAndChallenge(128);
                // 32 random bytes become a 43-character state, which is compared with the returned
                // one below.
                var state = GenerateRandomState.randomDataBase64url(32);
                AuthorizeRequestCredentials request = new AuthorizeRequestCredentials()
                {
                    AuthorizeUrl = AuthorizeUrlsAndCredentials.Url + "/authorize",
                    ClientID = AuthorizeUrlsAndCredentials.ClientID,
                    RedirectURI = AuthorizeUrlsAndCredentials.RedirectURI,
                    DefaultPage = AuthorizeUrlsAndCredentials.DefaultPage
                };
                NaaSdkFileLogger.Info("Authorize : Filled api credentials");
                // Only the scope is escaped ("openid profile email" becomes
                // openid%20profile%20email); the verifier-derived and state values use URL-safe
                // characters only. S256 matches the SHA-256 challenge.
                var openauth = $"{request.AuthorizeUrl}?response_type=code&client_id={request.ClientID}&state={state}" +
                    $"&code_challenge={code_challenge}&code_challenge_method=S256" +
                    $"&redirect_uri={request.RedirectURI}&scope={Uri.EscapeDataString("openid profile email")}";
                NaaSdkFileLogger.Info("Authorize : Auth request formed");
                // The redirect URI doubles as the listener prefix, so the browser's redirect lands
                // on this listener; HttpListener rejects prefixes that do not end in '/'.
                _httpListener.Prefixes.Add(request.RedirectURI);
                _httpListener.Start();
                NaaSdkFileLogger.Info("Authorize : Http start listening");
                // Raised only after Start, so the listener is already up before the browser can
                // redirect.
                InvokeProcessStart.Invoke(this, openauth);
                NaaSdkFileLogger.Info("Authorize : Event Handler invoked for browser window open");
                // Takes the first request to arrive, whatever its path.
                context = await _httpListener.GetContextAsync();

                if (context != null)
                {
                    // no timeout
                    httpListeningTimer.Stop();
                    NaaSdkFileLogger.Info($"{EventSource} : httpListeningTimer stopped- {DateTime.Now}");
                    var response = context.Response;
                    // The page sends the browser on to DefaultPage with no delay.
                    string responseString = $"<html><head><meta http-equiv='refresh' content='0;url={request.DefaultPage}'></head><body></body></html>";
                    var buffer = Encoding.UTF8.GetBytes(responseString);
                    response.ContentLength64 = buffer.Length;
                    var responseOutput = response.OutputStream;
                    // The write is not awaited. This sign-in's listener closes once the write finishes,
                    // while the checks below go on; a later DoAuth has a listener of its own.
                    var httpListener = _httpListener;
                    // ContinueWith runs whether the write succeeds or faults, so the stream and
                    // this listener are closed either way.
                    var task = responseOutput.WriteAsync(buffer, 0, buffer.Length)
                                            .ContinueWith(t =>
                                            {
                                                responseOutput.Close();
                                                httpListener.Close();
                                                NaaSdkFileLogger.Info("Authorize : HTTP Response received, closing the Http Listener");
                                            });
                    // No response- Error
                    if (context.Response.StatusCode != 200)
                    {
                        NaaSdkFileLogger.Info($"{EventSource} : Auth Request Failed with Response Status Code- {context.Response.StatusCode}");
                        authtokenresponse.StatusCode = (HttpStatusCode)context.Response.StatusCode;
                        authtokenresponse.ErrorDetail = $"Error Authenticating from Naa. Auth Request Failed with Response Status Code- {authtokenresponse.StatusCode}";
                        authtokenresponse.IsSuccess = false;
                        return authtokenresponse;
                    }
                    // An error parameter from the authorization server ends the sign-in before the
                    // code is looked at.
                    if (context.Request.QueryString.Get("error") != null)
                    {
                        NaaSdkFileLogger.Info("Authorize : Received error code- " + context.Request.QueryString.Get("error"));
                        authtokenresponse.StatusCode = (HttpStatusCode)context.Response.StatusCode;
                        authtokenresponse.ErrorDetail = "Error Authenticating from Naa. Received error code- " + context.Request.QueryString.Get("error");
                        authtokenresponse.IsSuccess = false;
                        return authtokenresponse;
                    }
                    if (context.Request.QueryString.Get("code") == null
                        || context.Request.QueryString.Get("state") == null)
                    {
                        NaaSdkFileLogger.Info("Authorize : Received null Code and State from Naa");
                        authtokenresponse.StatusCode = (HttpStatusCode)context.Response.StatusCode;
                        authtokenresponse.ErrorDetail = $"Error Authenticating from Naa. Received null Code and State from Naa- {authtokenresponse.StatusCode}";
                        authtokenresponse.IsSuccess = false;
                        return authtokenresponse;
                    }
                    // Exact ordinal match with the state sent above; any other value is rejected.
                    if (!string.Equals(context.Request.QueryString.Get("state"), state, StringComparison.Ordinal))
                    {
                        NaaSdkFileLogger.Info("Authorize : Received State does not match the request State");
                        authtokenresponse.StatusCode = (HttpStatusCode)context.Response.StatusCode;
                        authtokenresponse.ErrorDetail = "Error Authenticating from Naa. Received State does not match the request State";
                        authtokenresponse.IsSuccess = false;
                        return authtokenresponse;
                    }
                    string code = context.Request.QueryString.Get("code");
                    // The verifier must travel with the code, since it is what the exchange of
                    // that code checks against the challenge.
                    authtokenresponse.Result = new AuthTokenResponse { CodeVerifier = code_verifier, AccessCode = code };
                }
                else
                {
                    // timeout of listening - no error, state, code means timed out
                    httpListeningTimer.Stop();
                    // Closes only if still listening, as the timer or a cancel may already have
                    // closed it.
                    if (_httpListener != null && _httpListener.IsListening)
                    {
                        _httpListener.Close();
                    }
                    NaaSdkFileLogger.Info("Authorize : HTTP Response NOT received, closing the Http Listener");
                    authtokenresponse.ErrorDetail = "Error Authenticating from Naa- HTTP Response NOT received";
                    authtokenresponse.IsSuccess = false;
                }
                return authtokenresponse;
            }
            catch (Exception e)
            {
                // timeout of listening - no error, state, code means timed out
                httpListeningTimer.Stop();
                if (_httpListener != null && _httpListener.IsListening)
                {
                    _httpListener.Close();
                }
                // Closing the listener through the timer or a cancel makes GetContextAsync throw,
                // so that path ends here.
                if (_isHttpListenerStoppedByTimer)
                {
                    _isHttpListenerStoppedByTimer = false;
                    NaaSdkFileLogger.Error("Authorize : NAA HTTP Listener Stopped By Timer : " + e.Message, e);
                    authtokenresponse.ErrorDetail = "NAA HTTP Listener Stopped By Timer";
                    // The Error setter also sets IsSuccess to false.
                    authtokenresponse.Error = "NAA HTTP Listener Stopped By Timer";
                }
                else
                {
                    // Any other failure, such as a rejected listener prefix or an empty event,
                    // lands here with its message.
                    NaaSdkFileLogger.Error($"Authorize : Exception in authentication : " + e.Message, e);
                    authtokenresponse.ErrorDetail = "Error Authenticating from Naa- " + e.Message;
                }

                authtokenresponse.IsSuccess = false;
                return authtokenresponse;
            }
        }

        /// <summary>
        /// Stop the HTTP Listening on Timer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StopHttpListening(Object sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread when the timer elapses.
            NaaSdkFileLogger.Info($"Authorize : StopHttpListening() called");

            if (_httpListener != null && _httpListener.IsListening)
            {
                // The flag lets DoAuth tell a timeout apart from a real failure when the wait
                // throws, so it is set before the listener is closed.
                _isHttpListenerStoppedByTimer = true;
                _httpListener.Close();
                NaaSdkFileLogger.Info($"{EventSource} : Http Listener Stopped at- {DateTime.Now}");
            }
        }

        /// <summary>
        /// Stop HTTP Listening in case Login window loses focus
        /// </summary>
        public void StopHttpListenerOnCancel()
        {
            NaaSdkFileLogger.Info($"Authorize : StopHttpListenerOnCancel() called");
            if (_httpListener != null && _httpListener.IsListening)
            {
                // Shares the timer's flag, so DoAuth reports a cancel as a timeout.
                _isHttpListenerStoppedByTimer = true;
                _httpListener.Close();
                NaaSdkFileLogger.Info($"{EventSource} : Http Listener Stopped on Cancel at- {DateTime.Now}");
            }
        }
    }
}
