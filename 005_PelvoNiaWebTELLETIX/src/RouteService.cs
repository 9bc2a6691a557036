/*
 * Exposes service classes as HTTP endpoints. At startup it finds every type in an assembly that
 * carries the Service attribute, resolves it once from a scope and maps each of its public methods
 * that carries a Route attribute to a route for the chosen verb. On each request the handler
 * resolves a fresh instance, runs the antiforgery and authorization checks, binds the request body
 * to the method's first parameter and invokes it with that model, a new response object and a
 * TELLETIXContext. The resulting JsonResponse is written back as JSON, with failures reported
 * through Status and Message.
 */
using PelvoNia.Web.TELLETIX.Http;
using PelvoNia.Web.Security.Extensions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace PelvoNia.Web.TELLETIX
{
    public class RouteService
    {
        /// <summary>
        /// Convenience entry that registers every Service type in the assembly through a new
        /// RouteService.
        /// </summary>
        public static void RegisterAllServiceAsRoute(Assembly assembly, IEndpointRouteBuilder endpoint)
        {
            RouteService routeService = new RouteService();
            routeService.RegisterServiceAsRoute(assembly, endpoint);
        }
        /// <summary>
        /// Registers by the type's whole assembly, so every Service type there is mapped, not only
        /// serviceType.
        /// </summary>
        public void RegisterServiceAsRoute(Type serviceType, IEndpointRouteBuilder endpoint)
        {
            RegisterServiceAsRoute(serviceType.Assembly, endpoint);
        }
        public void RegisterServiceAsRoute(Assembly assembly, IEndpointRouteBuilder endpoint)
        {
            var services = GetService(assembly, endpoint);
            if (services != null)
            {
                foreach (var item in services)
                {
                    InvokeType(item.Service, item.Instance, endpoint);
                }
            }
        }

        private void InvokeType(Type service, object instance, IEndpointRouteBuilder endpoint)
        {
            // GetMethods returns public methods, inherited ones included; only those carrying
            // Route get mapped.
            var methods = service.GetMethods();
            if (methods.Length > 0)
            {
                InvokeMethods(methods, instance, endpoint);
            }
        }
        private Task _routeAction(object instance, MethodInfo methodInfo, HttpContext _context, Route route)
        {
            // Each request resolves the service from its own scope, under the type registered at startup.
            instance = _context.RequestServices.GetRequiredService(instance.GetType().GetInterfaces().FirstOrDefault() ?? instance.GetType());
            // Errors raised while calling the service come back as a failed JsonResponse rather
            // than escaping the handler.
            JsonResponse jsonResponse = ThreadSafeInvoke(instance, methodInfo, _context, route);
            _context.Response.ContentType = HttpContentType.Json;
            // A missing redirect or the literal "undefined" becomes an empty string before
            // serialization.
            if(string.IsNullOrEmpty(jsonResponse.RedirectUrl) || jsonResponse.RedirectUrl == "undefined")
            {
                jsonResponse.RedirectUrl = "";
            }
            return _context.Response.WriteAsync(JsonHelper.ObjectToString(jsonResponse, true), Encoding.UTF8);
        }
        private IEndpointConventionBuilder GetRouteBuilder(Route route, IEndpointConventionBuilder endpoint)
        {
            return endpoint;
        }
        private void InvokeMethods(MethodInfo[] methods, object instance, IEndpointRouteBuilder endpoint)
        {
            foreach (var method in methods)
            {
                var route = method.GetCustomAttribute<Route>();
                if (route != null)
                {
                    // A verb outside these five cases maps nothing. Each lambda captures its own
                    // method, since the foreach variable is fresh on each iteration.
                    switch (route.Method)
                    {
                        case RouteMethod.GET:
                            GetRouteBuilder(route, endpoint.MapGet(route.Action, async (HttpContext _context) => await _routeAction(instance, method, _context, route)));
                            break;
                        case RouteMethod.POST:
                            GetRouteBuilder(route, endpoint.MapPost(route.Action, async (HttpContext _context) => await _routeAction(instance, method, _context, route)));
                            break;
                        case RouteMethod.PUT:
                            GetRouteBuilder(route, endpoint.MapPut(route.Action, async (HttpContext _context) => await _routeAction(instance, method, _context, route)));
                            break;
                        case RouteMethod.DELETE:
                            GetRouteBuilder(route, endpoint.MapDelete(route.Action, async (HttpContext _context) => await _routeAction(instance, method, _context, route)));
                            break;
                        case RouteMethod.PATCH:
                            GetRouteBuilder(route, endpoint.MapPatch(route.Action, async (HttpContext _context) => await _routeAction(instance, method, _context, route)));
                            break;
                    }
                }

            }
        }
        private JsonResponse ThreadSafeInvoke(object instance, MethodInfo methodInfo, HttpContext context, Route route)
        {
            JsonResponse jsonResponse = new JsonResponse();
            try
            {

                // If this throws, jsonResponse stays the fresh instance created above.
                jsonResponse = InvokeMethod(instance, methodInfo, context, route);
                
                // A returned response with Status false goes through the catch below, which keeps
                // that object and its RedirectUrl and rewrites Message from the exception.
                if (!jsonResponse.Status)
                {
                    throw new WebException(jsonResponse.Message, jsonResponse.RedirectUrl);
                }
                jsonResponse.Status = true;

            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    // Reflection wraps a service method's own exception in a
                    // TargetInvocationException, so the inner exception carries the service's
                    // message.
                    if(ex.InnerException != null)
                    {
                        jsonResponse.Message = ex.InnerException.Message;
                    }
                    else
                    {
                        jsonResponse.Message = ex.Message;
                    }
                }
                jsonResponse.Status = false;

            }
            return jsonResponse;
        }
        /// <summary>
        /// Route methods take (model, response, TELLETIXContext) in that order: the first
        /// parameter's type drives body binding, the second must be JsonResponse or a type derived
        /// from it with a public parameterless constructor, and the method must return a non-null
        /// JsonResponse.
        /// </summary>
        private object _invokeServiceMethod(object instance, MethodInfo methodInfo, TELLETIXContext? telleTixContext, Route route)
        {
            var parameters = methodInfo.GetParameters();
            Type modelType = parameters[0].ParameterType;
            Type jsonResponseType = parameters[1].ParameterType;
            object data = ModelActivity.GetData(telleTixContext.HttpContext.Request, modelType);
            var jsonResponse = Activator.CreateInstance(jsonResponseType);
            if (jsonResponse == null)
            {
                throw new WebException("the JsonResponse instance can not be created", "");
            }
            var jsonResponseObject = (JsonResponse)jsonResponse;
            BindingFlags bindings = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static  |
                                    BindingFlags.CreateInstance;
            // Passing the TELLETIXContext third gives the method the raw HttpContext and the
            // ApiContext for the route's Name.
            object[]? arguments = new[] { data, jsonResponseObject, telleTixContext };
            var returnValue = methodInfo.Invoke(instance, bindings, null, arguments, CultureInfo.InvariantCulture);
            if (returnValue == null)
            {
                throw new WebException("the method return type must be JsonResponse Object", "");
            }

            return returnValue;
        }
        private JsonResponse InvokeMethod(object instance, MethodInfo methodInfo, HttpContext context, Route route)
        {
            JsonResponse jsonResponse = new JsonResponse();
            try
            {
                // A new context is built for each call, pairing the request with the ApiContext
                // looked up by the route's Name.
                TELLETIXContext telleTixContext = new TELLETIXContext();
                telleTixContext.HttpContext = context;
                telleTixContext.ApiContext = ApiContext.GetApiContext(context, route.Name);

                // These checks run before binding and invocation, so any exception they throw
                // stops the request there.
                Antiforgery.validateAntiforgery(context, route);
                Authorization.validateAuthorization(context, route);

                jsonResponse = (JsonResponse)_invokeServiceMethod(instance, methodInfo, telleTixContext, route);
            }
            catch
            {
                throw;
            }
            return jsonResponse;
        }
        /// <summary>
        /// Service instances are resolved once at startup, so that a missing registration stops the
        /// start; each request then resolves its own instance from the request's scope.
        /// </summary>
        private IEnumerable<(Type Service, object Instance)>? GetService(Assembly assembly, IEndpointRouteBuilder endpoint)
        {
            var types = assembly.GetTypes().Where(x => x.GetCustomAttribute<Service>() != null);
            List<(Type Service, object Instance)> regTypes = new List<(Type Service, object Instance)>();
            var serviceProvider = endpoint.ServiceProvider.CreateScope().ServiceProvider;
            foreach (var type in types) //actual instance
            {
                var interfaces = type.GetInterfaces();
                // GetInterfaces includes interfaces inherited from base types and from other
                // interfaces, so a service implementing IDisposable beside its own interface
                // counts as having two.
                if (interfaces.Length > 1)
                {
                    throw new WebException("the service interface can not be more than one","");
                }
                // A service with no interface is resolved by its own type, otherwise by its single
                // interface, matching the lookup done per request.
                var @interface = interfaces.FirstOrDefault();
               
                object? service = null;
                if(@interface == null)
                {
                    service = serviceProvider.GetRequiredService(type);
                }
                else
                {
                    service = serviceProvider.GetRequiredService(@interface);
                }
                
                if(service == null)
                {
                    throw new WebException(type.FullName + " can not be found in service container", "");
                }
                // The stored instance's runtime type drives the per-request service lookup in
                // _routeAction.
                regTypes.Add((Service: type, Instance: service));
            }
            return regTypes;
        }

    }
}
