using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;

namespace PelvoNia.Web.TELLETIX.Authentication.Payload
{
    /// <summary>
    /// Supplied by the application: gives the token name and value that TokenMiddleWareHandler
    /// stores in HttpContext.Items["Token.Name"] and ["Token.Value"] for each request.
    /// </summary>
    public interface IRoleToken
    {
        Task<(string, string)> OnExecuting<T>(HttpContext context, IPayloadToken<T> payloadToken) where T : PayloadToken;
    }
}
