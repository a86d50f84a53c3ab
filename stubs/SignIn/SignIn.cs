// Stands in for the sign-in services of both calendars, which are not rebuilt: it writes what a finished sign-in
// leaves behind, so each calendar's Login() takes its own already-signed-in path with no browser.
//   SignIn.exe google   the login-name file GCalender reads and a fresh token with a refresh token stored under that
//                       name in the FileDataStore folder GCalender opens (the same path strings as GCalender).
//   SignIn.exe outlook  an MSAL token cache with the account, its id token, a refresh token and an access token for
//                       Constant.SCOPES valid for an hour, protected as TokenCacheHelper reads it, at MEETING_TOKEN_FILE.
using BatteryCalender.Helper;
using Canlender;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SignInStandIn
{
    /// <summary>
    /// Main writes the sign-in for the calendar named by its first argument and returns 1 with a
    /// usage line for any other argument, including none; the tests call WriteGoogle and
    /// WriteOutlook directly.
    /// </summary>
    public static class SignIn
    {
        private static readonly string googleFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\NEC\Vantage\token\google\";

        public static int Main(string[] args)
        {
            string calendar = args.Length > 0 ? args[0] : string.Empty;
            if (calendar == "google")
            {
                Console.WriteLine("signed in to Google as " + WriteGoogle());
            }
            else if (calendar == "outlook")
            {
                Console.WriteLine("signed in to Outlook as " + WriteOutlook());
            }
            else
            {
                Console.WriteLine("usage: SignIn.exe google|outlook");
                return 1;
            }
            return 0;
        }

        public static string WriteGoogle()
        {
            string loginName = Guid.NewGuid().ToString();
            var token = new TokenResponse
            {
                AccessToken = "stand-in-access-" + Guid.NewGuid(),
                RefreshToken = "stand-in-refresh-" + Guid.NewGuid(),
                TokenType = "Bearer",
                ExpiresInSeconds = 3600,
                Scope = string.Join(" ", Constant.G_SCOPES),
                IssuedUtc = DateTime.UtcNow,
            };
            new FileDataStore(googleFolder, true).StoreAsync(loginName, token).Wait();
            File.WriteAllText(googleFolder + "loginname.login", loginName);
            return loginName;
        }

        public static string WriteOutlook()
        {
            const string environment = "login.microsoftonline.com";
            const string username = "user@example.invalid";
            string clientId = CustomHelper.GetOutlookInfo().clientId;
            string uid = Guid.NewGuid().ToString();
            string tenant = Guid.NewGuid().ToString();
            string home = uid + "." + tenant;
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            string target = string.Join(" ", Constant.SCOPES);

            var claims = new JObject
            {
                ["aud"] = clientId, ["iss"] = $"https://{environment}/{tenant}/v2.0", ["iat"] = now, ["nbf"] = now, ["exp"] = now + 3600,
                ["oid"] = uid, ["sub"] = uid, ["tid"] = tenant, ["preferred_username"] = username, ["name"] = "Stand-in User",
            };
            // Unlike the id tokens a real Microsoft sign-in stores, this one is unsigned: its
            // header says alg none and its signature part is empty. The access and refresh tokens
            // in both methods are random strings that neither Google nor Microsoft issued.
            string idToken = Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Base64Url(claims.ToString()) + ".";
            JObject Credential(string type, string secret) => new JObject
            {
                ["home_account_id"] = home, ["environment"] = environment, ["credential_type"] = type,
                ["client_id"] = clientId, ["secret"] = secret,
            };
            var idTokenItem = Credential("IdToken", idToken);
            idTokenItem["realm"] = tenant;
            var accessToken = Credential("AccessToken", "stand-in-access-" + Guid.NewGuid());
            accessToken["realm"] = tenant;
            accessToken["target"] = target;
            accessToken["cached_at"] = now.ToString();
            accessToken["expires_on"] = (now + 3600).ToString();
            accessToken["extended_expires_on"] = (now + 3600).ToString();

            var cache = new JObject
            {
                ["Account"] = new JObject
                {
                    [$"{home}-{environment}-{tenant}"] = new JObject
                    {
                        ["home_account_id"] = home, ["environment"] = environment, ["realm"] = tenant, ["local_account_id"] = uid,
                        ["username"] = username, ["name"] = "Stand-in User", ["authority_type"] = "MSSTS",
                        ["client_info"] = Base64Url(new JObject { ["uid"] = uid, ["utid"] = tenant }.ToString()),
                    },
                },
                ["IdToken"] = new JObject { [$"{home}-{environment}-idtoken-{clientId}-{tenant}-"] = idTokenItem },
                ["AccessToken"] = new JObject { [$"{home}-{environment}-accesstoken-{clientId}-{tenant}-{target.ToLowerInvariant()}"] = accessToken },
                ["RefreshToken"] = new JObject { [$"{home}-{environment}-refreshtoken-{clientId}--"] = Credential("RefreshToken", "stand-in-refresh-" + Guid.NewGuid()) },
                ["AppMetadata"] = new JObject { [$"appmetadata-{environment}-{clientId}"] = new JObject { ["environment"] = environment, ["client_id"] = clientId } },
            };
            Directory.CreateDirectory(Constant.MEETING_TOKEN_FOLDER);
            File.WriteAllBytes(Constant.MEETING_TOKEN_FILE, ProtectedData.Protect(Encoding.UTF8.GetBytes(cache.ToString()), null, DataProtectionScope.CurrentUser));
            return username;
        }

        private static string Base64Url(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
