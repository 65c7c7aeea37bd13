/*
 * Holds the client id, secret and redirect URI passed to Initialize.
 */
namespace Sysadex.Naa.Sdk.Model
{
    public class APICredentials
    {
        public string clientId { get; set; }
        public string clientSecret { get; set; }
        public string redirectUris { get; set; }
    }
}
