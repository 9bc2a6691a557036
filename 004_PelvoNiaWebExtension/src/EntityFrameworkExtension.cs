/*
 * Registers database options and Entity Framework DbContext types. AddDatabaseOption builds a
 * temporary provider from the current registrations and resolves IDatabaseOption from it. It
 * computes DatabaseOptions once and passes the result to ReplaceService, which adds a registration
 * or replaces an existing one. AddEntityDbContext and AddEntityDbContextFromRuntime call
 * AddDatabaseOption first. They then register a context type, given explicitly or found by
 * reflection in an assembly, with the chosen lifetime.
 */
using PelvoNia.Web.Extension.EntityFramewrok;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System;
using System.Linq;
using System.Reflection;

namespace PelvoNia.Web.Extension
{
    public static class EntityFrameworkExtension
    {
        /// <summary>
        /// Resolves T through a throwaway scope to choose between adding and replacing. Every
        /// branch registers a factory that returns the same item, so Transient and Scope change
        /// only the descriptor's lifetime, and all resolutions share one object.
        /// </summary>
        public static IServiceCollection ReplaceService<T>(this IServiceCollection services,T item,LifeTime lifeTime)where T:class
        {
            var instance = services.BuildServiceProvider().CreateScope().ServiceProvider.GetService<T>();

            if (instance == null)
            {
                if (lifeTime == LifeTime.Transient)
                {
                    services.AddTransient<T>(provider =>
                    {
                        return item;

                    });
                }
                else if (lifeTime == LifeTime.Scope)
                {
                    services.AddScoped<T>(provider =>
                    {
                        return item;

                    });
                }
            }
            else
            {
                if (lifeTime == LifeTime.Transient)
                {
                    // Replace removes the first descriptor whose service type is T and adds this
                    // one in its place.
                    services.Replace(ServiceDescriptor.Transient<T>(provider =>
                    {
                        return item;

                    }));
                }
                else if (lifeTime == LifeTime.Scope)
                {
                    services.Replace(ServiceDescriptor.Scoped<T>(provider =>
                    {
                        return item;

                    }));
                }
            }

            return services;
        }
        /// <summary>
        /// The options are computed here, during registration, not per request. They use whatever
        /// IConfiguration and IHttpContextAccessor are registered at this point. Outside a request
        /// HttpContext is null, so GetOptions takes its non-test path.
        /// </summary>
        public static IServiceCollection AddDatabaseOption(this IServiceCollection services, Func<EntityFramework.DatabaseOptions,EntityFramework.DatabaseOptions> builder = null,LifeTime lifeTime = LifeTime.Transient)
        {
            services.AddTransient<IDatabaseOption, Extension.EntityFramewrok.DatabaseOptionService>();
            var serviceProvider = services.BuildServiceProvider().CreateScope().ServiceProvider;

            var databaseOptionService = serviceProvider.GetService<IDatabaseOption>();

            // A null builder leaves the fresh options untouched, so the connection string then
            // comes from configuration.
            var options = databaseOptionService.GetOptions(builder);

            services.ReplaceService(options, lifeTime);     

            return services;
        }

        public static IServiceCollection AddEntityDbContext<T>(this IServiceCollection services,Func<EntityFramework.DatabaseOptions,EntityFramework.DatabaseOptions> builder, LifeTime lifeTime = LifeTime.Transient) where T:EntityFramework.DbContext
        {
            // The options are registered as transient regardless of the lifetime chosen for the
            // context itself.
            services.AddDatabaseOption(builder, LifeTime.Transient);


            if (lifeTime == LifeTime.Transient)
            {
                services.AddTransient<T>();        
            }
            else if (lifeTime == LifeTime.Scope)
            {
                services.AddScoped<T>();
            }

            return services;
        }

        /// <summary>
        /// Returns the first type from the assembly's type list that is assignable to DbContext, or
        /// null when none is.
        /// </summary>
        private static Type GetContextFromAssembly(Assembly assembly)
        {

            var types = assembly.GetTypes();

            var allDbContextType = types.Where(x => x.IsAssignableTo(typeof(EntityFramework.DbContext)));

            return allDbContextType.FirstOrDefault();
        }
        public static IServiceCollection AddEntityDbContextFromRuntime(this IServiceCollection services,Assembly assembly, LifeTime lifeTime = LifeTime.Transient)
        {
            services.AddTransient<IDatabaseOption, Extension.EntityFramewrok.DatabaseOptionService>();

            services.AddDatabaseOption(null, LifeTime.Transient);

            var dbContextType = GetContextFromAssembly(assembly);

            // A null result stops registration with a DatabaseException before any context type is
            // added.
            if (dbContextType == null) throw new EntityFramework.DatabaseException("DbContext can not be found in the calling assembly");


            if (lifeTime == LifeTime.Transient)
            {
                services.AddTransient(dbContextType);
            }
            else if (lifeTime == LifeTime.Scope)
            {
                services.AddScoped(dbContextType);
            }

            return services;
        }

    }
}
