using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IXTADOR.Shared.Services.General.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXTADOR.Shared.Services.Authentication.Jwt
{
    /// <summary>
    /// The security service's answer to a sign-in: { "accessToken": "header.payload.signature" }.
    /// Expiry, feature roles and the user flags are read from the token's payload claims (exp,
    /// featureUserRoles, isTCUser, isPreviewUser); the signature is the service's to check.
    /// </summary>
    public class JwtToken
    {
        private string _accessToken;
        private JObject _claims = new JObject();

        public string AccessToken
        {
            get { return _accessToken; }
            set
            {
                _accessToken = value;
                _claims = ReadClaims(value);
            }
        }

        /// <summary>
        /// Local time, as callers compare it with DateTime.Now; no exp claim gives the epoch.
        /// </summary>
        [JsonIgnore]
        public DateTime ExpireDate => ((double?)_claims["exp"] ?? 0).DateFromUnixValue().ToLocalTime();

        [JsonIgnore]
        public bool IsExpired => ExpireDate <= DateTime.Now;

        [JsonIgnore]
        public List<string> FeatureUserRoles =>
            _claims["featureUserRoles"]?.Values<string>().ToList() ?? new List<string>();

        [JsonIgnore]
        public bool IsTCUser => (bool?)_claims["isTCUser"] ?? false;

        [JsonIgnore]
        public bool IsPreviewUser => (bool?)_claims["isPreviewUser"] ?? false;

        /// <summary>
        /// Decodes the payload, the second of the three dot-separated base64url parts.
        /// </summary>
        private static JObject ReadClaims(string token)
        {
            var parts = token?.Split('.');
            if (parts == null || parts.Length != 3)
            {
                return new JObject();
            }

            var payload = parts[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
        }
    }
}
