using PelvoNia.Web.TELLETIX.Authentication.Payload;
using Microsoft.AspNetCore.Http;

namespace PelvoNia.Web.TELLETIX.Authentication.Token
{
    /// <summary>
    /// Runs the registered IRoleToken on every request (see TokenMiddleWareHandler), storing its
    /// result in HttpContext.Items["Token.Name"] and ["Token.Value"].
    /// </summary>
    public class GlobalTokenMiddleware<TPayload> : TokenMiddleWareHandler<TPayload> where TPayload : PayloadToken
    {
        public GlobalTokenMiddleware(RequestDelegate next) : base(next) { }
    }
}
