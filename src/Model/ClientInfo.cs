namespace Sysadex.Naa.Sdk.Model
{
    /// <summary>
    /// Client Info Class
    /// </summary>
    public class ClientInfo
    {
        /// <summary>
        /// Consumer client application name
        /// </summary>
        public const string ClientAgentName = "Alm";
        /// <summary>
        /// Consumer client application version
        /// </summary>
        public string ClientVersion { get; set; }
        /// <summary>
        /// Consumer client application environment
        /// </summary>
        public string ClientEnv { get; set; }
    }
}
