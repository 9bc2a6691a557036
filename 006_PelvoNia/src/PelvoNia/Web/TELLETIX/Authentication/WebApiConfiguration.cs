/*
 * Registers web API authentication in one call: a cookie handler under the WebApiTokenScheme
 * scheme, an optional authorization callback that can read services, then the email services built
 * from the given EmailOptions.
 */
using PelvoNia.Account;
using PelvoNia.Mail;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace PelvoNia.Web.TELLETIX.Authentication
{
    public class WebApiConfiguration
    {
        public const string Schema = "WebApiTokenScheme";

        /// <summary>
        /// Cookie authentication under the "WebApiTokenScheme" scheme, built from the cookie
        /// settings only (no database).
        /// </summary>
        public static void ConfigureWebApi(IServiceCollection services, AccountConfigurationOptions options, EmailOptions emailOptions, Action<AuthorizationOptions, IServiceProvider> authorizeOptions = null)
        {
            // The scheme is both the default and the cookie handler's name. A null options or
            // Cookies falls back to a new CookiesConfiguration, which keeps HttpOnly true and the
            // handler's default cookie name.
            services.AddAuthentication(Schema).AddCookie(Schema, (cookieOptions) => {
                (options?.Cookies ?? new CookiesConfiguration()).GetAuthenticationOptions(cookieOptions);
            });

            // Configure<IServiceProvider> runs the callback when AuthorizationOptions are first
            // built, with the provider passed in.
            if (authorizeOptions != null) services.AddOptions<AuthorizationOptions>().Configure<IServiceProvider>(authorizeOptions);

            services.AddAuthorization();

            EmailDependancyService emailService = new EmailDependancyService();
            emailService.ConfigureService(services, emailOptions);
        }
    }
}
