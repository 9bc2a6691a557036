/*
 * Form model whose CookieData is filled from the _buttonRequestCookie cookie during form binding.
 */
namespace PelvoNia.Web.TELLETIX
{
    public class ButtonRequest
    {
        public object Data { get; set; }
        public string CookieData { get; set; }
    }
}
