/*
 * Registers Identity, the custom "TokenScheme" authentication handler, authorization and email
 * services for a user and payload type. Identity, token-lifespan and cookie settings follow the
 * same choice between caller options and defaults as the cookie-based setup. AddAuthentication is
 * called after AddIdentity, so its default scheme settings are applied later and replace
 * Identity's cookie defaults. This makes JwtTokenAuthentication the default for both
 * authenticating and challenging.
 */
using PelvoNia.Account;
using PelvoNia.Mail;
using PelvoNia.Web.TELLETIX.Authentication.Payload;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace PelvoNia.Web.TELLETIX.Authentication.Token
{
    public class TokenConfiguration 
    {

        /// <summary>
        /// authorizeOptions is optional; when given it configures AuthorizationOptions with access
        /// to the service provider, for example to add policies that need resolved services.
        /// </summary>
        public static void ConfigureToken<TUser,TPayload>(IServiceCollection services,AccountConfigurationOptions options,EmailOptions emailOptions,Action<AuthorizationOptions,IServiceProvider> authorizeOptions = null)
            where TUser : UserIdentity where TPayload : PayloadToken
        {

            // Caller Identity settings are used only when options and options.Identity are both
            // non-null.
            services.Configure<IdentityOptions>((identityOption) => {
               
                var defaultconfig = new IdentityConfiguration();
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
                // Default-provider tokens live TokenExpireInMinute minutes, or 15 when options,
                // Identity or the value is null.
                tokenOptions.TokenLifespan = TimeSpan.FromMinutes(options?.Identity?.TokenExpireInMinute ?? 15);
            });


            // Caller cookie settings are used only when options.Cookies is non-null; otherwise a
            // default CookiesConfiguration applies.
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

            // Only registered when a delegate is passed.
            if(authorizeOptions != null) services.AddOptions<AuthorizationOptions>().Configure<IServiceProvider>(authorizeOptions);


            // Open-generic scoped registration, so the handler's IAccountContext<TUser> resolves
            // for whatever TUser is used.
            services.AddScoped(typeof(PelvoNia.Account.AccountService.IAccountContext<>), typeof(PelvoNia.Account.AccountService.AccountContext<>));


            services.AddIdentity<TUser, IdentityRole>()
                .AddDefaultTokenProviders()
                .AddEntityFrameworkStores<PelvoNia.Account.ApplicationContext<TUser>>();
             

            // Both defaults point at the token scheme, so unauthenticated requests get the
            // handler's plain 401 instead of a cookie redirect.
            services.AddAuthentication(option => {
                option.DefaultAuthenticateScheme = JwtTokenAuthentication<TUser, TPayload>.Schema;
                option.DefaultChallengeScheme = JwtTokenAuthentication<TUser, TPayload>.Schema;
            }).AddScheme<JwtTokenAuthenticationOption,JwtTokenAuthentication<TUser,TPayload>>(JwtTokenAuthentication<TUser,TPayload>.Schema, schemeOptions => {
                new JwtTokenAuthenticationOption();
            });

           
            services.AddAuthorization();

            // Email services are configured with emailOptions on the same collection.
            EmailDependancyService emailService = new EmailDependancyService();
            emailService.ConfigureService(services,emailOptions);


        }

       
    }
}
