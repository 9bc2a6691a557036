/*
 * HTTP verbs a route answers; antiforgery checks skip only GET.
 */
namespace PelvoNia.Web.TELLETIX;

public enum RouteMethod
{
    GET,
    POST,
    PUT,
    DELETE,
    PATCH,
}
