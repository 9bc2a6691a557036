using Microsoft.AspNetCore.Authorization;

namespace PelvoNia.Web.TELLETIX.Authorization
{
    /// <summary>
    /// Default Authorization Requirement
    /// </summary>
    public class DefaultAuthorizationRequirement: IAuthorizationRequirement
    {
    }
}
