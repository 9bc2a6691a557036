/*
 * Enforces a route's authentication and role rules against the current user, throwing APIException
 * carrying /account/login, or WebException, when access is denied.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authorization;

namespace PelvoNia.Web.TELLETIX.Http;

using PelvoNia.Web.TELLETIX;
using PelvoNia.Web.TELLETIX.Attributes;
using System;

public class Authorization
{
    public static void validateAuthorization(HttpContext context, Route route)
    {
        var currentIdentity = context.User.Identity;

        // Authorization is on and no role is set, so any authenticated user passes.
        if (route.EnableAuthorization && string.IsNullOrEmpty(route.AccessRole))
        {
            if (currentIdentity == null || currentIdentity.IsAuthenticated == false)
            {
                throw new APIException("you are not authorized to access this resource", "/account/login");
            }
        }
        else if ((route.EnableAuthorization && !string.IsNullOrEmpty(route.AccessRole)) || (!route.EnableAuthorization && !string.IsNullOrEmpty(route.AccessRole)))
        {
            // A non-empty AccessRole applies even when EnableAuthorization is false; the user must
            // be authenticated and hold at least one listed role.
            if (currentIdentity == null || currentIdentity.IsAuthenticated == false)
            {
                throw new APIException("you are not authorized to access this resource", "/account/login");
            }

            // Roles are comma separated and trimmed. For example, "Admin, User" checks "Admin"
            // and "User".
            var roles = route.AccessRole.Split(',', StringSplitOptions.TrimEntries);

            bool isValidatedRole = false;

            // The loop does not stop at the first match; one matching role is enough to pass.
            foreach (var item in roles)
            {
                if (context.User.IsInRole(item))
                {
                    isValidatedRole = true;
                }
            }

            if (isValidatedRole == false)
            {
                throw new APIException("you are not permitted to access this resource", "/account/login");
            }
        }
    }

    /// <summary>
    /// Passes only for a fully public route, with authorization off and no role; any other route
    /// throws at once, without looking at a user.
    /// </summary>
    public static void checkForAuthorization(Route route)
    {
        if ((route.EnableAuthorization == false) && string.IsNullOrEmpty(route.AccessRole))
        {
            return;
        }

        throw new WebException("you are not authorized to access this resource", string.Empty);
    }
}
