using Newtonsoft.Json;

namespace Sysadex.Naa.Sdk.Model
{
    /// <summary>
    /// Response class of Token request
    /// </summary>
    public class TokenResponse
    {
        /// <summary>
        /// JSON names follow the OAuth token response field names.
        /// </summary>
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        /// <summary>
        /// This is the token lifetime from the response, counted in seconds.
        /// </summary>
        [JsonProperty("expires_in")]
        public int Expires { get; set; }

        [JsonProperty("id_token")]
        public string IdToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }
    }

    /// <summary>
    /// Response class of user information request
    /// </summary>
    public class UserInformationResponse
    {
        /// <summary>
        /// Unique user name
        /// </summary>
        [JsonProperty("preferred_username")]
        public string UserName { get; set; }

        /// <summary>
        /// User's Family Name
        /// </summary>
        [JsonProperty("FamilyName")]
        public string FamilyName { get; set; }

        /// <summary>
        /// User's First Name
        /// </summary>
        [JsonProperty("FirstName")]
        public string FirstName { get; set; }

        /// <summary>
        /// User's Last Name
        /// </summary>
        [JsonProperty("LastName")]
        public string LastName { get; set; }
    }

    /// <summary>
    /// Returned to the caller of DoAuth. It carries the code and its matching verifier for a later
    /// token exchange.
    /// </summary>
    public class AuthTokenResponse
    {
        /// <summary>
        /// User's Code verifier for authentication
        /// </summary>
        [JsonProperty("code_verifier")]
        public string CodeVerifier { get; set; }

        /// <summary>
        /// Users's access code for authentication
        /// </summary>
        [JsonProperty("code")]
        public string AccessCode { get; set; }
    }
}
