/*
 * Marks a service method for RouteService: Action is the path template, Method picks the verb (GET
 * by default), Name selects the ApiContext, and the whole route goes to the antiforgery and
 * authorization checks.
 */
using System;

namespace PelvoNia.Web.TELLETIX
{
    [AttributeUsage(AttributeTargets.Method)]
    public class Route : Attribute
    {
        public string Action { get; set; }
        public RouteMethod Method { get; set; }
        public string Name { get; set; }
        public bool EnableAuthorization { get; set; }
        public string AccessRole { get; set; }
        public bool EnableAntiforgery { get; set; }
        public bool EnableCors { get; set; }
        public Route(string action, RouteMethod method = RouteMethod.GET)
        {
            Action = action;
            Method = method;
        }
        public Route()
        {
        }
    }
}
