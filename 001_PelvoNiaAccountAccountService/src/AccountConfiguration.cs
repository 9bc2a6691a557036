using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Identity;

namespace PelvoNia.Account
{
    /// <summary>
    /// Identity and cookie settings handed to the authentication setup; either may be null, in
    /// which case the defaults below are used.
    /// </summary>
    public class AccountConfigurationOptions
    {
        public IdentityConfiguration Identity { get; set; }
        public CookiesConfiguration Cookies { get; set; }
    }

    public class CookiesConfiguration
    {
        public string CookieName { get; set; }
        public bool HttpOnly { get; set; } = true;

        /// <summary>
        /// Copies these settings onto the given options; a null or empty CookieName keeps the
        /// options' own name.
        /// </summary>
        public CookieAuthenticationOptions GetAuthenticationOptions(CookieAuthenticationOptions options)
        {
            if (!string.IsNullOrEmpty(CookieName)) options.Cookie.Name = CookieName;
            options.Cookie.HttpOnly = HttpOnly;
            return options;
        }
    }

    public class IdentityConfiguration
    {
        /// <summary>
        /// Lifespan of the data-protection tokens (codes, reset tokens); default 15 minutes.
        /// </summary>
        public int TokenExpireInMinute { get; set; } = 15;

        /// <summary>
        /// Applies these settings to the given options. TokenExpireInMinute is applied to the
        /// token provider options by the caller, so nothing here changes IdentityOptions.
        /// </summary>
        public IdentityOptions ConfigureIdentityOption(IdentityOptions options)
        {
            return options;
        }
    }

    public class AccountConfiguration<TContext, TUser> where TContext : ApplicationContext<TUser> where TUser : UserIdentity
    {
    }
}
