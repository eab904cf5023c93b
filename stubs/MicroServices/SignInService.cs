// Stand-in for the program's sign-in service (security/v1/...), answering MicroServiceAuthenticator.
// It knows the accounts listed in <data>/security/v1/account.json (a JSON array), issues a signed JWT
// (HS256) for them and checks that token on every other request.
//
// Sign-in: POST security/v1/sessions/create with {"username": ..., "password": ...}
//   200 {"accessToken": "<jwt>", "tokenType": "Bearer", "expiresIn": <seconds>, "expireDate": "<ISO 8601, local time and offset>",
//        "featureUserRoles": [...], "isTCUser": bool, "isPreviewUser": bool, "user": {...}}
//   401 for any other username/password.
// Forgot password (ForgotPassword, ConfirmOTP, SubmitNewPassword):
//   POST security/v1/resetPasswordRequest {"email"}: for an account with that e-mail, records a
//     six-digit one-time code and prints it on this console (as the e-mail would carry it); 200 {},
//     404 for an unknown e-mail.
//   POST security/v1/resetPasswordRequest/withOTP {"email", "otp" (number or text)}: for the recorded
//     code, the sign-in answer for that account (the code is used up); 401 for any other code.
//   POST security/v1/user/resetPasswordEvent {"newPassword", "confirmedPassword"} with that token as
//     bearer: sets the account's password (in memory only); 400 when the two differ or are empty.
// The token's claims: sub (the account's _id), username, email, firstName, lastName, featureUserRoles,
// isTCUser, isPreviewUser, iat, exp. Its signing key is derived from the account's name and password,
// so tokens stay valid across restarts and end when the account's password changes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MicroServices
{
    public class SignInService
    {
        public const string SignInPath = "security/v1/sessions/create";
        public const string ResetRequestPath = "security/v1/resetPasswordRequest";
        public const string ResetCodePath = "security/v1/resetPasswordRequest/withOTP";
        public const string NewPasswordPath = "security/v1/user/resetPasswordEvent";
        private static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(8);
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly JArray _accounts;
        private readonly Dictionary<JObject, string> _codes = new Dictionary<JObject, string>();
        private readonly Random _random = new Random();

        private SignInService(JArray accounts)
        {
            _accounts = accounts;
        }

        public static SignInService Load(string dataFolder)
        {
            var file = Path.Combine(dataFolder, "security", "v1", "account.json");
            var accounts = JArray.Parse(File.ReadAllText(file));
            if (accounts.Count == 0 || accounts.Any(a => string.IsNullOrEmpty((string)a["username"]) || string.IsNullOrEmpty((string)a["password"])))
            {
                throw new InvalidDataException(file + " needs accounts, each with a username and a password");
            }
            return new SignInService(accounts);
        }

        public IEnumerable<string> Usernames => _accounts.Select(a => (string)a["username"]);

        private JObject Account(string field, string value)
            => _accounts.OfType<JObject>().FirstOrDefault(a => string.Equals((string)a[field], value?.Trim(), StringComparison.OrdinalIgnoreCase));

        private static byte[] Key(JObject account)
            => new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes("sign-in stand-in|" + account["username"] + "|" + account["password"]));

        /// <summary>The sign-in answer for the account, or null when the name or password is wrong.</summary>
        public JObject SignIn(JToken request)
        {
            var account = Account("username", (string)request?["username"]);
            if (account == null || (string)request["password"] != (string)account["password"])
            {
                return null;
            }
            return Answer(account);
        }

        /// <summary>Records a one-time code for the account with the e-mail and prints it; false when none has it.</summary>
        public bool RequestReset(JToken request)
        {
            var account = Account("email", (string)request?["email"]);
            if (account == null) return false;
            lock (_codes)
            {
                _codes[account] = _random.Next(100000, 1000000).ToString(CultureInfo.InvariantCulture);
                Console.WriteLine($"one-time code for {account["email"]}: {_codes[account]}");
            }
            return true;
        }

        /// <summary>The sign-in answer for the account whose recorded code this is (using the code up), else null.</summary>
        public JObject ConfirmCode(JToken request)
        {
            var account = Account("email", (string)request?["email"]);
            lock (_codes)
            {
                if (account == null || !_codes.TryGetValue(account, out var code) || (string)request["otp"] != code) return null;
                _codes.Remove(account);
            }
            return Answer(account);
        }

        /// <summary>Sets the account's password to the request's new one; false when it is empty or not confirmed.</summary>
        public bool SetPassword(JObject account, JToken request)
        {
            var password = (string)request?["newPassword"];
            if (string.IsNullOrEmpty(password) || password != (string)request["confirmedPassword"]) return false;
            account["password"] = password;
            return true;
        }

        private JObject Answer(JObject account)
        {
            var now = DateTime.UtcNow;
            var expires = now + TokenLifetime;
            var roles = account["featureUserRoles"] ?? new JArray();
            var claims = new JObject
            {
                ["sub"] = account["_id"],
                ["username"] = account["username"],
                ["email"] = account["email"],
                ["firstName"] = account["firstName"],
                ["lastName"] = account["lastName"],
                ["featureUserRoles"] = roles,
                ["isTCUser"] = account["isTCUser"] ?? false,
                ["isPreviewUser"] = account["isPreviewUser"] ?? false,
                ["iat"] = (long)(now - Epoch).TotalSeconds,
                ["exp"] = (long)(expires - Epoch).TotalSeconds,
            };

            return new JObject
            {
                ["accessToken"] = CreateToken(claims, account),
                ["tokenType"] = "Bearer",
                ["expiresIn"] = (long)TokenLifetime.TotalSeconds,
                ["expireDate"] = expires.ToLocalTime().ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture),
                ["featureUserRoles"] = roles,
                ["isTCUser"] = claims["isTCUser"],
                ["isPreviewUser"] = claims["isPreviewUser"],
                ["user"] = new JObject
                {
                    ["_id"] = account["_id"],
                    ["username"] = account["username"],
                    ["firstName"] = account["firstName"],
                    ["lastName"] = account["lastName"],
                    ["email"] = account["email"],
                },
            };
        }

        /// <summary>The account of a valid, unexpired token in an "Authorization: Bearer" header; else null.</summary>
        public JObject VerifyBearer(string authorizationHeader)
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
            try
            {
                var claims = JObject.Parse(Encoding.UTF8.GetString(FromBase64Url(parts[1])));
                var exp = (long?)claims["exp"] ?? 0;
                var account = Account("username", (string)claims["username"]);
                if (account == null || !FixedTimeEquals(Sign(parts[0] + "." + parts[1], account), parts[2])
                    || exp <= (long)(DateTime.UtcNow - Epoch).TotalSeconds)
                {
                    return null;
                }
                return account;
            }
            catch (Exception e) when (e is JsonException || e is FormatException)
            {
                return null;
            }
        }

        private string CreateToken(JObject claims, JObject account)
        {
            var header = ToBase64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"));
            var payload = ToBase64Url(Encoding.UTF8.GetBytes(claims.ToString(Formatting.None)));
            return header + "." + payload + "." + Sign(header + "." + payload, account);
        }

        private static string Sign(string signedPart, JObject account)
        {
            using (var hmac = new HMACSHA256(Key(account)))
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
