/*
 * Registers one SecurityUtilities, built from the given options or from their defaults, with
 * dependency injection.
 */
using PelvoNia.Web.Security;
using Microsoft.Extensions.DependencyInjection;


namespace PelvoNia.Web.Security
{
    public static class ServiceExtension
    {
        public static IServiceCollection AddSecurity(this IServiceCollection services,SecurityOptions securityOptions = null)
        {
            securityOptions=securityOptions ?? new SecurityOptions();
            var securityUtilities = new SecurityUtilities(securityOptions.Password, securityOptions.Signature);
            // The factory returns the single prebuilt instance, so every scope shares the same
            // object.
            services.AddScoped(options => securityUtilities);
            return services;
        }
    }
}
