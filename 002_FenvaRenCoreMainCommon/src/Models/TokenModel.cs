/*
 * Bearer-token response, mapped with Json.NET onto the snake_case field names of an OAuth 2.0
 * token reply, with extra user fields and issue and expiry dates.
 */
using Newtonsoft.Json;
using System;

namespace FenvaRen.Core.MainCommon.Models
{
    public class TokenModel
    {
        [JsonProperty(PropertyName = "userId")]
        public int UserId { get; set; }

        [JsonProperty(PropertyName = "access_token")]
        public string AccessToken { get; set; }

        [JsonProperty(PropertyName = "token_type")]
        public string TokenType { get; set; }

        /// <summary>
        /// Under OAuth 2.0, expires_in is a lifetime in seconds; it counts from issue time and is
        /// not an absolute date.
        /// </summary>
        [JsonProperty(PropertyName = "expires_in")]
        public int expires_in { get; set; }

        [JsonProperty(PropertyName = "userName")]
        public string UserName { get; set; }

        [JsonProperty(PropertyName = "givenName")]
        public string GivenName { get; set; }

        [JsonProperty(PropertyName = "surName")]
        public string SurName { get; set; }

        /// <summary>
        /// The wire names ".issued" and ".expires" begin with a dot; Json.NET matches them exactly.
        /// </summary>
        [JsonProperty(PropertyName = ".issued")]
        public DateTime Issued { get; set; }

        [JsonProperty(PropertyName = ".expires")]
        public DateTime Expires { get; set; }

        [JsonProperty(PropertyName = "error_description")]
        public string ErrorDescription { get; set; }

        /// <summary>
        /// This has no JsonProperty, so its wire name is "ServerDateTime".
        /// </summary>
        public DateTime ServerDateTime { get; set; }
    }
}
