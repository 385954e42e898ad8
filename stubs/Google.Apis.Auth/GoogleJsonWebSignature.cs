// Stand-in for Google's sign-in library on this machine, where Google cannot be reached. It reads the
// claims of the ID token it is given (header.payload.signature, base64url JSON) without checking the
// signature, and throws for a malformed token. make-token.py beside this file makes such a token.
using System;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Google.Apis.Auth
{
    public class GoogleJsonWebSignature
    {
        public class Payload
        {
            [JsonProperty("sub")] public string Subject { get; set; }
            [JsonProperty("email")] public string Email { get; set; }
            [JsonProperty("given_name")] public string GivenName { get; set; }
            [JsonProperty("family_name")] public string FamilyName { get; set; }
            [JsonProperty("picture")] public string Picture { get; set; }
        }

        public static Task<Payload> ValidateAsync(string jwt)
        {
            string[] partes = (jwt ?? "").Split('.');
            if (partes.Length != 3)
                throw new FormatException("El token no tiene el formato header.payload.signature.");
            string base64 = partes[1].Replace('-', '+').Replace('_', '/');
            base64 = base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
            var payload = JsonConvert.DeserializeObject<Payload>(Encoding.UTF8.GetString(Convert.FromBase64String(base64)));
            if (payload == null || string.IsNullOrEmpty(payload.Subject) || string.IsNullOrEmpty(payload.Email))
                throw new FormatException("El token no trae sub y email.");
            return Task.FromResult(payload);
        }
    }
}
