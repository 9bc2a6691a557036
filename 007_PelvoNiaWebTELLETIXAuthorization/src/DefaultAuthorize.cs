using Microsoft.AspNetCore.Authorization;

namespace PelvoNia.Web.TELLETIX.Authorization
{
    /// <summary>
    /// Default Authorize attribute customization
    /// </summary>
    public class DefaultAuthorize: AuthorizeAttribute
    {
        
    }
}
