/*
 * Holds the password and signature passed to SecurityUtilities by AddSecurity.
 */
namespace PelvoNia.Web.Security
{
    public class SecurityOptions
    {
        public  string Password { get; set; } = "Default";
        public  string Signature { get; set; } = "Default";
    }
}
