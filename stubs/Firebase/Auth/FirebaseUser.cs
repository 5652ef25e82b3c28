// Stand-in for Firebase.Auth.FirebaseUser: a signed-in account of the local accounts file.
using System;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Firebase.Auth
{
    public sealed class FirebaseUser
    {
        internal FirebaseUser(string userId, string email, string displayName)
        {
            UserId = userId;
            Email = email;
            DisplayName = displayName;
        }

        public string UserId { get; }

        public string Email { get; }

        public string DisplayName { get; }

        // An ID token shaped as Firebase's (a JWT whose "sub"/"user_id" is the uid), unsigned: the local
        // cloud-functions replacement reads the user from it.
        public Task<string> TokenAsync(bool forceRefresh)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var header = new JObject { ["alg"] = "none", ["typ"] = "JWT" };
            var payload = new JObject
            {
                ["sub"] = UserId,
                ["user_id"] = UserId,
                ["email"] = Email,
                ["name"] = DisplayName,
                ["iat"] = now,
                ["exp"] = now + 3600
            };
            string token = Base64Url(header.ToString(Newtonsoft.Json.Formatting.None)) + "."
                + Base64Url(payload.ToString(Newtonsoft.Json.Formatting.None)) + ".";
            return Task.FromResult(token);
        }

        static string Base64Url(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
