using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Pelnetix.Models
{
    /// <summary>
    /// The account of the signed-in user. Password is the server's hash of the password.
    /// </summary>
    public class User
    {
        private ILogger Log { get; }
        public string Id { get; private set; }
        public string Uuid { get; private set; }
        public string Username { get; private set; }
        public string Email { get; private set; }
        /// <summary>
        /// The user's own code, which they share with others.
        /// </summary>
        public string Code { get; private set; }
        /// <summary>
        /// True once the user has confirmed their e-mail address.
        /// </summary>
        public bool IsValidated { get; private set; }
        public string Password { get; private set; }
        public string? PublicProfileURL { get; private set; }
        public string? StrengthsProfile { get; private set; }

        public User(ILogger<CoreLog> log, JsonElement json)
        {
            Log = log;
            Id = json.GetProperty("id").GetString();
            Uuid = json.GetProperty("uuid").GetString();
            Username = json.GetProperty("username").GetString();
            Email = json.GetProperty("email").GetString();
            Code = json.GetProperty("code").GetString();
            IsValidated = json.GetProperty("validated").GetBoolean();
            Password = json.GetProperty("password").GetString();
            PublicProfileURL = json.GetProperty("public_profile_url").GetString();
            StrengthsProfile = json.GetProperty("strengths_profile").GetString();
        }
    }
}
