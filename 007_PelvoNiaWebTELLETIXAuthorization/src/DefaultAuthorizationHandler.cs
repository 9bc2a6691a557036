/*
 * Decides the DefaultAuthorizationRequirement for a request by reading the IAuthorizeData attached
 * to the matched endpoint and comparing its comma-separated Roles with the current user. An
 * authenticated user passes when no roles are named, or when they hold at least one named role. A
 * resource that is not an HttpContext, missing authorize metadata or an unauthenticated user fails
 * outright.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using System;
using System.Threading.Tasks;

namespace PelvoNia.Web.TELLETIX.Authorization
{
    /// <summary>
    /// Default Authorize Handler
    /// </summary>
    public class DefaultAuthorizationHandler : AuthorizationHandler<DefaultAuthorizationRequirement>
    {
        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, DefaultAuthorizationRequirement requirement)
        {
            Console.WriteLine("Authroization");

            // Endpoint metadata is reached only through the HttpContext resource, so any other
            // resource type fails.
            if (context.Resource is HttpContext httpContext)
            {
                var endpoint = httpContext.GetEndpoint();
                var authData = endpoint?.Metadata.GetMetadata<IAuthorizeData>();

                if (authData != null)
                {
                    Console.WriteLine(authData.Roles);
                    Console.WriteLine(context.User.Identity.Name);
                    Console.WriteLine(context.User.Identity.IsAuthenticated);
                    Console.WriteLine(context.User.Identity.AuthenticationType);

                    if (context.User.Identity.IsAuthenticated && string.IsNullOrEmpty(authData.Roles))
                    {
                        context.Succeed(requirement);
                        Console.WriteLine("Succeeded!!!!!!!");
                        return Task.CompletedTask;
                    }

                    // When none of the listed roles match, the handler neither succeeds nor fails,
                    // so the requirement stays unmet.
                    if (context.User.Identity.IsAuthenticated && !string.IsNullOrEmpty(authData.Roles))
                    {
                        // Roles are split on commas and trimmed, so "Admin, User" checks "User".
                        string[] roles = authData.Roles.Split(",", StringSplitOptions.TrimEntries);
                        foreach (string role in roles)
                        {
                            if (context.User.IsInRole(role))
                            {
                                context.Succeed(requirement);
                                // One matching role is enough, and later roles are not checked.
                                break;
                            }
                        }

                    }
                    else
                    {
                        context.Fail();
                    }
                }
                else
                {
                    context.Fail();
                }

            }
            else
            {
                context.Fail();
            }
            return Task.CompletedTask;
        }
    }
}
