namespace Pelnetix.Models
{
    /// <summary>
    /// What the user entered to sign up, sign in or change their details.
    /// </summary>
    public class SignUp
    {
        public string Email { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
    }
}
