/*
 * Per-request context handed to route methods, pairing the HTTP context with the route's
 * ApiContext.
 */
using PelvoNia.Web.TELLETIX.Http;
using Microsoft.AspNetCore.Http;

namespace PelvoNia.Web.TELLETIX
{
    public class TELLETIXContext
    {
        public HttpContext HttpContext { get; set; }
        public ApiContext ApiContext { get; set; }
    }
}
