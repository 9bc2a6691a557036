using System;

namespace PelvoNia.Web.TELLETIX.Http
{
    /// <summary>
    /// Authentication failure, with the address the client may be sent to (empty for none).
    /// </summary>
    public class AuthException : Exception
    {
        public string RedirectUrl { get; }

        public AuthException(string message, string redirectUrl) : base(message)
        {
            RedirectUrl = redirectUrl;
        }
    }
}
