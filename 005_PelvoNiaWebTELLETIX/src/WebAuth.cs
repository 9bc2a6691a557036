/*
 * Reads a user's role as the value of the first role claim on a claims principal.
 */
#nullable enable
namespace PelvoNia.Web.TELLETIX
{
    using System;
    using System.Linq;
    using System.Security.Claims;
    using System.Security.Principal;
    using Microsoft.AspNetCore.Authorization;

    public class WebAuth
    {
        public static string GetRole(ClaimsPrincipal user)
        {
            // First throws InvalidOperationException when no role claim exists.
            return user.Claims.First(x => x.Type == ClaimTypes.Role).Value;
        }

    }

}
