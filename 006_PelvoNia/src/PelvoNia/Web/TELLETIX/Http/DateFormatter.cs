using Microsoft.Extensions.DependencyInjection;
using System;

namespace PelvoNia.Web.TELLETIX.Http
{
    /// <summary>
    /// Source of the current time for the token services, so every stamp comes from one place.
    /// </summary>
    public class DateFormatter
    {
        /// <summary>
        /// The current local date and time.
        /// </summary>
        public DateTime Convert()
        {
            return DateTime.Now;
        }
    }

    public static class DateFormatterExtension
    {
        /// <summary>
        /// Registers the DateFormatter.
        /// </summary>
        public static IServiceCollection AddDateFormat(this IServiceCollection services, Configuration.Configuration configuration)
        {
            services.AddScoped<DateFormatter>();
            return services;
        }
    }
}
