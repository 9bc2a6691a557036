/*
 * Registers a ConfigurationOption and the Configuration implementation of IConfiguration in the
 * service container. The option is built once, during registration. A caller-supplied builder can
 * shape it, starting from a fresh instance; otherwise its path defaults to appsettings.json in the
 * current working directory. Every scope then receives that same instance.
 */
using PelvoNia.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace PelvoNia.Web.Extension
{
    public static class ConfigurationExtension
    {
        /// <summary>
        /// The builder's return value replaces the fresh instance, so a builder must return the
        /// object it wants registered, whether modified or new.
        /// </summary>
        public static IServiceCollection AddConfigurationOption(this IServiceCollection services, Func<ConfigurationOption, ConfigurationOption> optionBuilder = null)
        {
            ConfigurationOption optionValue = new ConfigurationOption();

            if (optionBuilder != null)
            {
                optionValue = optionBuilder.Invoke(optionValue);
            }
            else
            {
                // Reached only without a builder; with working directory /app the path becomes
                // /app/appsettings.json.
                optionValue.ConfigurationPath = Path.Combine(Directory.GetCurrentDirectory(), "appsettings.json");
            }

            services.AddScoped(provider =>
            {
                return optionValue;
            });

            return services;

        }
        public static IServiceCollection AddConfiguration(this IServiceCollection services, Func<ConfigurationOption,ConfigurationOption> optionBuilder = null)
        {
            // With no builder, no ConfigurationOption is registered by this method;
            // AddDefaultConfiguration registers the default one.
            if (optionBuilder != null)
            {
                services = services.AddConfigurationOption(optionBuilder);
            }


            services.AddScoped<IConfiguration, Configuration.Configuration>();

            return services;
        }
        public static IServiceCollection AddDefaultConfiguration(this IServiceCollection services)
        {
            services = services.AddConfigurationOption();
            services.AddScoped<IConfiguration, Configuration.Configuration>();
            return services;
        }
    }
}
