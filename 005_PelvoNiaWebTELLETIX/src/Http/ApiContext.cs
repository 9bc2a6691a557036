namespace PelvoNia.Web.TELLETIX.Http;

using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

/// <summary>
/// The request a route serves and the route's name, handed to the service's contract members.
/// </summary>
public class ApiContext
{
    public HttpContext HttpContext { get; set; }
    public string Name { get; set; }

    public static ApiContext GetApiContext(HttpContext context, string name)
    {
        return new ApiContext { HttpContext = context, Name = name };
    }
}

public static class ApiRequestExtension
{
    /// <summary>
    /// Registers what a route's request needs: the antiforgery service its check resolves.
    /// </summary>
    public static IServiceCollection AddApiRequest(this IServiceCollection services)
    {
        services.AddAntiforgery();
        return services;
    }
}
