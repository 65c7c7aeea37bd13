/*
 * Holds the process-wide sign-in settings as static properties, which Authorize reads when it
 * builds its request. Initialize picks the base URL and default page for an environment name,
 * copies the client values from the given credentials, and then sets up file logging for that
 * environment.
 */
using Sysadex.Naa.Sdk.Model;
using Sysadex.Naa.Sdk.NaaLogger;
using System;

namespace Sysadex.Naa.Sdk.Initialize
{
    /// <summary>
    /// Base class of Client Credential and Url Mapping
    /// </summary>
    public static class AuthorizeUrlsAndCredentials
    {
        #region Getters and Setters

        /// <summary>
        /// Base URL
        /// </summary>
        public static string Url { get; set; }

        /// <summary>
        /// Client ID
        /// </summary>
        public static string ClientID { get; set; }

        /// <summary>
        /// Client Secret
        /// </summary>
        public static string ClientSecret { get; set; }

        /// <summary>
        /// Client Redirect URI
        /// </summary>
        public static string RedirectURI { get; set; }

        /// <summary>
        /// Default page
        /// </summary>
        public static string DefaultPage { get; set; }
        #endregion
                
        /// <summary>
        /// Initialize Url and credentials based on the Environment Type
        /// </summary>
        public static void Initialize(string env, APICredentials credentials)
        {
            // Upper-casing makes the match case-insensitive, so "prod" selects PROD; a null name
            // throws here.
            string sysadexEnvironment = env.ToUpper();
            switch (sysadexEnvironment)
            {
                // LOCAL, DEV and TEST all select the same pair of addresses.
                case "LOCAL":
                    Url = "https://test-api.instrumentcloud.example/naa";
                    DefaultPage = "https://test.apps.instrumentcloud.example/apps/lsms/inst/#/register";
                    break;
                case "DEV":
                    Url = "https://test-api.instrumentcloud.example/naa";
                    DefaultPage = "https://test.apps.instrumentcloud.example/apps/lsms/inst/#/register";
                    break;
                case "TEST":
                    Url = "https://test-api.instrumentcloud.example/naa";
                    DefaultPage = "https://test.apps.instrumentcloud.example/apps/lsms/inst/#/register";
                    break;
                case "STAGE":
                    Url = "https://stage-api.instrumentcloud.example/naa";
                    DefaultPage = "https://stage.apps.instrumentcloud.example/apps/lsms/inst/#/register";
                    break;
                case "PROD":
                    Url = "https://api.instrumentcloud.example/naa";
                    DefaultPage = "https://apps.instrumentcloud.example/apps/lsms/inst/#/register";
                    break;
                default:
                    // An unknown name throws before the credentials are copied or logging is set
                    // up.
                    throw new ArgumentException($"SYSADEX Environment '{env}' not recognized");
            }
            // Url and DefaultPage are already set at this point, so null credentials throw here
            // with those two already changed.
            ClientID = credentials.clientId;
            ClientSecret = credentials.clientSecret;
            RedirectURI = credentials.redirectUris;

            // Runs last, with the upper-cased name, which becomes part of the log file name.
            NaaSdkFileLogger.Init(sysadexEnvironment);
        }
    }    
}
