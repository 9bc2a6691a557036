using PelvoNia.Web.TELLETIX.Authentication.Payload;
using PelvoNia.Web.TELLETIX.Authentication.Token;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace PelvoNia.Web.TELLETIX.Http
{
    /// <summary>
    /// The token ids a request carries: AuthorizationToken is the JsonToken id, PayloadToken the
    /// payload token id.
    /// </summary>
    public class RequestHeader
    {
        public string AuthorizationToken { get; set; }
        public string PayloadToken { get; set; }
    }

    public static class RequestHeaderExtension
    {
        public const string Authorization = "Authorization";
        public const string Payload = "PayloadToken";

        /// <summary>
        /// Reads the "Authorization" header (a leading "Bearer " is dropped) and the "PayloadToken"
        /// header; a missing header falls back to the cookie of the same name.
        /// </summary>
        public static RequestHeader GetRequestHeader(this HttpContext context)
        {
            var authorization = GetValue(context, Authorization);
            if (authorization != null && authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                authorization = authorization.Substring(7).Trim();
            }
            return new RequestHeader()
            {
                AuthorizationToken = authorization,
                PayloadToken = GetValue(context, Payload)
            };
        }

        /// <summary>
        /// The stored JsonToken the request's authorization token names, or null when the request
        /// has none; an unknown or malformed id throws AuthException.
        /// </summary>
        public static JsonToken GetJsonToken(this HttpContext context)
        {
            var tokenID = context.GetRequestHeader().AuthorizationToken;
            if (string.IsNullOrEmpty(tokenID)) return null;
            return context.RequestServices.GetService<IJwtToken>()?.GetToken(tokenID);
        }

        /// <summary>
        /// The stored payload token the request names, or null when the request has none; an
        /// unknown or malformed id throws AuthException. Uses the registered IPayloadToken&lt;T&gt;,
        /// or else reads the payload table through a TokenContext&lt;T&gt;.
        /// </summary>
        public static T GetPayloadToken<T>(this HttpContext context) where T : Authentication.Payload.PayloadToken
        {
            var tokenID = context.GetRequestHeader().PayloadToken;
            if (string.IsNullOrEmpty(tokenID)) return null;
            var services = context.RequestServices;
            var payloadService = services.GetService<IPayloadToken<T>>()
                ?? ActivatorUtilities.CreateInstance<PayloadService<T>>(services, ActivatorUtilities.GetServiceOrCreateInstance<TokenContext<T>>(services));
            return payloadService.GetToken(tokenID);
        }

        private static string GetValue(HttpContext context, string name)
        {
            string value = context.Request.Headers[name];
            if (string.IsNullOrEmpty(value)) context.Request.Cookies.TryGetValue(name, out value);
            return string.IsNullOrEmpty(value) ? null : value.Trim();
        }
    }
}
