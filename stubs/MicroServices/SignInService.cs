// Stand-in for the program's sign-in service (security/v1/sessions/create), answering
// MicroServiceAuthenticator.Authenticate. It knows the one account in <data>/security/v1/account.json,
// issues a signed JWT (HS256) for it and checks that token on every other request.
//
// Sign-in: POST security/v1/sessions/create with {"username": ..., "password": ...}
//   200 {"accessToken": "<jwt>", "tokenType": "Bearer", "expiresIn": <seconds>, "expireDate": "<ISO 8601, local time and offset>",
//        "featureUserRoles": [...], "isTCUser": bool, "isPreviewUser": bool, "user": {...}}
//   401 for any other username/password.
// The token's claims: sub (the account's _id), username, email, firstName, lastName, featureUserRoles,
// isTCUser, isPreviewUser, iat, exp. Its signing key is derived from the account's name and password,
// so tokens stay valid across restarts and end when the account changes.
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MicroServices
{
    public class SignInService
    {
        public const string SignInPath = "security/v1/sessions/create";
        private static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(8);
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly JObject _account;
        private readonly byte[] _key;

        private SignInService(JObject account)
        {
            _account = account;
            _key = new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes("sign-in stand-in|" + Username + "|" + Password));
        }

        public static SignInService Load(string dataFolder)
        {
            var file = Path.Combine(dataFolder, "security", "v1", "account.json");
            var account = JObject.Parse(File.ReadAllText(file));
            if (string.IsNullOrEmpty((string)account["username"]) || string.IsNullOrEmpty((string)account["password"]))
            {
                throw new InvalidDataException(file + " needs a username and a password");
            }
            return new SignInService(account);
        }

        public string Username => (string)_account["username"];
        private string Password => (string)_account["password"];

        /// <summary>The sign-in answer for the account, or null when the name or password is wrong.</summary>
        public JObject SignIn(JToken request)
        {
            var username = (string)request?["username"];
            var password = (string)request?["password"];
            if (!string.Equals(username?.Trim(), Username, StringComparison.OrdinalIgnoreCase) || password != Password)
            {
                return null;
            }

            var now = DateTime.UtcNow;
            var expires = now + TokenLifetime;
            var roles = _account["featureUserRoles"] ?? new JArray();
            var claims = new JObject
            {
                ["sub"] = _account["_id"],
                ["username"] = Username,
                ["email"] = _account["email"],
                ["firstName"] = _account["firstName"],
                ["lastName"] = _account["lastName"],
                ["featureUserRoles"] = roles,
                ["isTCUser"] = _account["isTCUser"] ?? false,
                ["isPreviewUser"] = _account["isPreviewUser"] ?? false,
                ["iat"] = (long)(now - Epoch).TotalSeconds,
                ["exp"] = (long)(expires - Epoch).TotalSeconds,
            };

            return new JObject
            {
                ["accessToken"] = CreateToken(claims),
                ["tokenType"] = "Bearer",
                ["expiresIn"] = (long)TokenLifetime.TotalSeconds,
                ["expireDate"] = expires.ToLocalTime().ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture),
                ["featureUserRoles"] = roles,
                ["isTCUser"] = claims["isTCUser"],
                ["isPreviewUser"] = claims["isPreviewUser"],
                ["user"] = new JObject
                {
                    ["_id"] = _account["_id"],
                    ["username"] = Username,
                    ["firstName"] = _account["firstName"],
                    ["lastName"] = _account["lastName"],
                    ["email"] = _account["email"],
                },
            };
        }

        /// <summary>The username of a valid, unexpired token in an "Authorization: Bearer" header; else null.</summary>
        public string VerifyBearer(string authorizationHeader)
        {
            const string bearer = "Bearer ";
            if (authorizationHeader == null || !authorizationHeader.StartsWith(bearer, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            var parts = authorizationHeader.Substring(bearer.Length).Trim().Split('.');
            if (parts.Length != 3)
            {
                return null;
            }
            var expected = Sign(parts[0] + "." + parts[1]);
            if (!FixedTimeEquals(expected, parts[2]))
            {
                return null;
            }
            try
            {
                var claims = JObject.Parse(Encoding.UTF8.GetString(FromBase64Url(parts[1])));
                var exp = (long?)claims["exp"] ?? 0;
                var username = (string)claims["username"];
                if (exp <= (long)(DateTime.UtcNow - Epoch).TotalSeconds || !string.Equals(username, Username, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                return username;
            }
            catch (Exception e) when (e is JsonException || e is FormatException)
            {
                return null;
            }
        }

        private string CreateToken(JObject claims)
        {
            var header = ToBase64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"));
            var payload = ToBase64Url(Encoding.UTF8.GetBytes(claims.ToString(Formatting.None)));
            return header + "." + payload + "." + Sign(header + "." + payload);
        }

        private string Sign(string signedPart)
        {
            using (var hmac = new HMACSHA256(_key))
            {
                return ToBase64Url(hmac.ComputeHash(Encoding.ASCII.GetBytes(signedPart)));
            }
        }

        private static bool FixedTimeEquals(string a, string b)
        {
            if (a.Length != b.Length) return false;
            var diff = 0;
            for (var i = 0; i < a.Length; i++) diff |= a[i] ^ b[i];
            return diff == 0;
        }

        private static string ToBase64Url(byte[] bytes)
            => Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        private static byte[] FromBase64Url(string text)
        {
            var s = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4));
        }
    }
}
