using System;
using Newtonsoft.Json;

namespace MobileHR.Data
{
    /// <summary>
    /// The token endpoint's answer; ExpiryTime is set locally when the token is received.
    /// </summary>
    public class OAuthToken
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        public DateTime ExpiryTime { get; set; }
    }
}
