/*
 * Exception that wraps its message in a fixed apology sentence and keeps a redirect URL, empty by
 * default.
 */
namespace PelvoNia.Web.TELLETIX
{
    using System; 

    [Serializable]
    public class WebException : Exception
    {
        public string RedirectUrl { get; set; }
        /// <summary>
        /// The message fills the {0} slot as an argument, so braces inside it stay literal text.
        /// </summary>
        public WebException(string message, string redirectUrl = "")
            : base(string.Format("We are sorry to inform you that we could not process the operation as {0} \r\n Thanks for your understanding", message))
        {
            this.RedirectUrl = redirectUrl;
        }
    }
}
