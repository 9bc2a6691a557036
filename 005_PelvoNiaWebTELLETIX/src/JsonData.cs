/*
 * Holds a data string together with its cookie data, both freely settable.
 */
namespace PelvoNia.Web.TELLETIX
{
    public class JsonData
    {
        public string Data { get; set; }

        public string CookieData { get; set; }
    }
}
