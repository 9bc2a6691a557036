/*
 * Controller base whose JsonResponse<T> binds the posted form and cookies into a T, runs the
 * action with a fresh JsonResponse and returns it as JSON.
 */
using PelvoNia.Web.TELLETIX.Http;
using Microsoft.AspNetCore.Mvc;

namespace PelvoNia.Web.TELLETIX
{
    public class MicsController : Controller
    {
        public IActionResult JsonResponse<T>(Action<T, JsonResponse, object> serviceAction) where T : class
        {
            JsonResponse jsonResponse = JsonResponseInvoker.Invoke(serviceAction, base.Request.Form, base.Request.Cookies, null);
            return Json(jsonResponse);
        }
    }
}
