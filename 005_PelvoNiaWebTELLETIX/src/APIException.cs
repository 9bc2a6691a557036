/*
 * Defines a serializable exception whose message is passed through string.Format with no
 * arguments.
 */
namespace PelvoNia.Web.TELLETIX
{
    using System;

    [Serializable]
    public class APIException : Exception
    {
        public APIException(string message, string redirectUrl = "")
         : base(string.Format(message))
        {
        }
    }
}
