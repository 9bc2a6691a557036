using Microsoft.AspNetCore.Authorization;

namespace PelvoNia.Web.TELLETIX.Authorization
{
    /// <summary>
    /// Jwt related constant and other details.
    /// </summary>
    public class JwtAuthorization
    {
        /// <summary>
        /// Name of the authentication scheme
        /// </summary>
        public const string Scheme = "JwtAuthorizationScheme";
    }
}
