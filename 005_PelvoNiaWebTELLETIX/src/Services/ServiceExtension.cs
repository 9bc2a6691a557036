/*
 * Entry points that register every Service-attributed type into Microsoft DI, replacing existing
 * registrations of the same class. The generic and Type forms scan the whole assembly of that
 * type, while the Assembly form scans the given one. Each call uses a new ApplicationService.
 */
using System;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using PelvoNia.Web.TELLETIX.Services;

namespace PelvoNia.Web.TELLETIX.Services;

public static class ServiceExtension
{
    public static IServiceCollection AddRuntimeService<T>(this IServiceCollection services) where T : class 
    {
        var appService = new ApplicationService();

        services = appService.AddToServiceCollection(services, typeof(T));

        return services;
    }

    public static IServiceCollection AddRuntimeService(this IServiceCollection services, Type servicesType)
    {
        var appService = new ApplicationService();

        services = appService.AddToServiceCollection(services, servicesType);

        return services;
    }

    public static IServiceCollection AddRuntimeService(this IServiceCollection services, Assembly serviceAssembly)
    {
        var appService = new ApplicationService();

        services = appService.AddToServiceCollection(services, serviceAssembly);

        return services;
    }
}
