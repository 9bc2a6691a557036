/*
 * Middleware that, on each request, asks an IRoleToken for a token name and value and stores them
 * in HttpContext.Items under "Token.Name" and "Token.Value" before passing the request on. Later
 * middleware and handlers in the same request can read those entries.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Threading.Tasks;

namespace PelvoNia.Web.TELLETIX.Authentication.Payload
{
    public class TokenMiddleWareHandler<TPayloadToken> where TPayloadToken : PayloadToken
    {
        private readonly RequestDelegate _next;

        public TokenMiddleWareHandler(RequestDelegate next)
        {
            _next = next;
        }

        /// <summary>
        /// The role and payload services are injected into InvokeAsync per request, not into the
        /// constructor.
        /// </summary>
        public async Task InvokeAsync(HttpContext context , IRoleToken tokenRole,IPayloadToken<TPayloadToken> payloadToken)
        {

            // Blocks on the task's Result until OnExecuting finishes.
            var tokenValues = tokenRole.OnExecuting(context, payloadToken).Result;

            context.Items["Token.Name"] = tokenValues.Item1;
            context.Items["Token.Value"] = tokenValues.Item2;

            // Call the next delegate/middleware in the pipeline.
            await _next.Invoke(context);
        }
    }
}
