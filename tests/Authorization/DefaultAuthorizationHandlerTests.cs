/*
 * Tests that a user passes or fails authorization depending on the role lists attached to a
 * request or a route. Each handler case builds a request whose endpoint carries a DefaultAuthorize
 * role list, runs DefaultAuthorizationHandler against a single DefaultAuthorizationRequirement,
 * and reads the outcome from the returned context. One case also runs the route-level
 * validateAuthorization on the same kind of spaced role list.
 */
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using PelvoNia.Web.TELLETIX;
using PelvoNia.Web.TELLETIX.Authorization;
using Xunit;

namespace Backend.Tests.Authorization
{
    public class DefaultAuthorizationHandlerTests
    {
        /// <summary>
        /// The roles reach the handler only as DefaultAuthorize metadata on the endpoint of the
        /// HttpContext, which is passed as the context's resource; callers read HasSucceeded or
        /// HasFailed on the returned context.
        /// </summary>
        private static async Task<AuthorizationHandlerContext> Evaluate(string roles, ClaimsPrincipal user)
        {
            var httpContext = new DefaultHttpContext();
            httpContext.SetEndpoint(new Endpoint(null, new EndpointMetadataCollection(new DefaultAuthorize { Roles = roles }), "test"));
            var requirement = new DefaultAuthorizationRequirement();
            var context = new AuthorizationHandlerContext(new[] { requirement }, user, httpContext);
            await new DefaultAuthorizationHandler().HandleAsync(context);
            return context;
        }

        /// <summary>
        /// Giving the identity an authentication type ("test") makes it authenticated, which sets
        /// these users apart from the anonymous one below.
        /// </summary>
        private static ClaimsPrincipal User(string role) =>
            new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, "ada"), new Claim(ClaimTypes.Role, role) }, "test"));

        [Fact]
        public async Task AUserInOneOfTheEndpointRolesSucceedsAndAnotherRoleDoesNot()
        {
            Assert.True((await Evaluate("Teacher,Admin", User("Admin"))).HasSucceeded);
            Assert.False((await Evaluate("Teacher,Admin", User("Student"))).HasSucceeded);
        }

        [Fact]
        public async Task RoleListsWrittenWithSpacesMatchInTheHandlerAndOnARoute()
        {
            // The entry after the comma carries a leading space, yet must still match "Admin".
            Assert.True((await Evaluate("Teacher, Admin", User("Admin"))).HasSucceeded);

            var route = new Route("/report", RouteMethod.POST) { EnableAuthorization = true, AccessRole = "Principal, Admin" };
            // Passing here means only that no exception was thrown; the call returns nothing to
            // assert on.
            PelvoNia.Web.TELLETIX.Http.Authorization.validateAuthorization(new DefaultHttpContext { User = User("Admin") }, route);
            Assert.ThrowsAny<System.Exception>(() => PelvoNia.Web.TELLETIX.Http.Authorization.validateAuthorization(new DefaultHttpContext { User = User("Teacher") }, route));
        }

        [Fact]
        public async Task AnAnonymousUserFails()
        {
            // An identity built with no authentication type is not authenticated, so an empty role
            // list must still end in HasFailed, not merely in lack of success.
            var context = await Evaluate("", new ClaimsPrincipal(new ClaimsIdentity()));
            Assert.True(context.HasFailed);
        }
    }
}
