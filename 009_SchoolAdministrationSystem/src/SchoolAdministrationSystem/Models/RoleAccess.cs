using System.Linq;
using System.Security.Claims;

namespace SchoolAdministrationSystem.Models
{
    public static class RoleAccess
    {
        /// <summary>
        /// True when the user is in one of the comma-separated roles, e.g. "Principal,Owner".
        /// </summary>
        public static bool IsRoleAccess(ClaimsPrincipal user, string roles)
        {
            return user != null && roles.Split(',').Any(role => user.IsInRole(role.Trim()));
        }
    }
}
