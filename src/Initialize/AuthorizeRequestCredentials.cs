namespace Sysadex.Naa.Sdk.Initialize
{
    /// <summary>
    /// Request Class of AuthorizeRequestCredentials
    /// </summary>
    public class AuthorizeRequestCredentials
    {
        /// <summary>
        /// Authentication URL
        /// </summary>
        public string AuthorizeUrl { get; set; }
        /// <summary>
        /// Client ID
        /// </summary>
        public string ClientID { get; set; }
        /// <summary>
        /// Client Secret
        /// </summary>
        public string ClientSecret { get; set; }
        /// <summary>
        /// Client Redirect URI
        /// </summary>
        public string RedirectURI { get; set; }
        /// <summary>
        /// Default page
        /// </summary>
        public string DefaultPage { get; set; }
    }
}
