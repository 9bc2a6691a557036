/*
 * Registers cookie-based ASP.NET Core Identity for a user type, together with authentication,
 * authorization and email services, on the service collection. Identity and cookie settings come
 * from the caller's AccountConfigurationOptions when given and from default configuration objects
 * otherwise. The Configure delegates run when each options type is first resolved, not during this
 * call, so the captured options are read at that point.
 */
using PelvoNia.Account;
using PelvoNia.Mail;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace PelvoNia.Web.TELLETIX.Authentication.Identity
{
    public class IdentityConfiguration 
    {

        /// <summary>
        /// TUser must derive from UserIdentity because the Identity stores are bound to
        /// ApplicationContext&lt;TUser&gt;; options and its Identity and Cookies members may each
        /// be null and then fall back to defaults.
        /// </summary>
        public static void ConfigureIdentity<TUser>(IServiceCollection services, AccountConfigurationOptions options, EmailOptions emailOptions)
            where TUser : UserIdentity
        {


            // The caller's Identity settings are used only when both options and options.Identity
            // are non-null; in every other case a fresh default IdentityConfiguration is applied.
            services.Configure<IdentityOptions>((identityOption) => {

                var defaultconfig = new PelvoNia.Account.IdentityConfiguration();
                if (options != null)
                {
                    if (options.Identity != null)
                    {
                        identityOption = options.Identity.ConfigureIdentityOption(identityOption);
                    }
                    else
                    {
                        identityOption = defaultconfig.ConfigureIdentityOption(identityOption);
                    }

                }
                else
                {
                    identityOption = defaultconfig.ConfigureIdentityOption(identityOption);
                }

            });
            services.Configure<DataProtectionTokenProviderOptions>((tokenOptions) => {
                // Lifespan of tokens from the default token providers: for example
                // TokenExpireInMinute of 30 gives 30 minutes, and a null options, Identity or
                // value gives 15 minutes.
                tokenOptions.TokenLifespan = TimeSpan.FromMinutes(options?.Identity?.TokenExpireInMinute ?? 15);
            });


            // Same choice as the Identity settings: caller cookies when options.Cookies is
            // non-null, otherwise a default CookiesConfiguration.
            services.ConfigureApplicationCookie((cookieOptions) => {


                var defaultCookie = new CookiesConfiguration();
                if (options != null)
                {
                    if (options.Cookies != null)
                    {
                        cookieOptions = options.Cookies.GetAuthenticationOptions(cookieOptions);
                    }
                    else
                    {
                        cookieOptions = defaultCookie.GetAuthenticationOptions(cookieOptions);
                    }

                }
                else
                {
                    cookieOptions = defaultCookie.GetAuthenticationOptions(cookieOptions);
                }

            });

            // Makes the Identity application cookie the default authentication scheme.
            services.AddAuthentication(IdentityConstants.ApplicationScheme);
            services.AddAuthorization();
            // Users and IdentityRole roles are stored through ApplicationContext<TUser>, and the
            // default token providers back password-reset and similar tokens.
            services.AddIdentity<TUser, IdentityRole>()
                .AddDefaultTokenProviders()
                .AddEntityFrameworkStores<PelvoNia.Account.ApplicationContext<TUser>>();
             


            EmailDependancyService emailService = new EmailDependancyService();
            emailService.ConfigureService(services, emailOptions);

        }

       

    }
}
