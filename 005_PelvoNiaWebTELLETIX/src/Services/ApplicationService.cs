/*
 * Finds every type in an assembly that carries the Service attribute and registers it, with the
 * lifetime the attribute names, either in the custom IServiceContainer or in a Microsoft
 * IServiceCollection. Each type is paired with the first interface GetInterfaces returns, or null
 * when it implements none. The Type overloads scan the whole assembly that contains the given
 * type, not just that type. Assembly.GetTypes throws ReflectionTypeLoadException if any type fails
 * to load, and nothing here catches it.
 */
using PelvoNia.Web.TELLETIX.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;

namespace PelvoNia.Web.TELLETIX.Services
{
    /// <summary>
    /// Holds no state, so each call depends only on its arguments.
    /// </summary>
    public class ApplicationService
    {
        public ApplicationService() { }

        /// <summary>
        /// Container registration: the container keeps the first entry per class, so a class
        /// already present keeps its earlier lifetime and interface.
        /// </summary>
        public IServiceContainer AddToServiceContainer(IServiceContainer servicesCollection, Assembly assembly)
        {
            var serviceTypes = assembly.GetTypes().Where(x => x.GetCustomAttribute<Service>() is not null);

            if (serviceTypes != null)
            {
                foreach (var service in serviceTypes)
                {
                    var serviceAttribute = service.GetCustomAttribute<Service>();

                    // A type implementing several interfaces is registered under only one of them;
                    // with none, the interface passed on is null.
                    var interfaceType = service.GetInterfaces().FirstOrDefault();

                    if (serviceAttribute != null)
                    {
                        switch (serviceAttribute.LifeTime)
                        {
                            case LifeTime.Transient:
                                servicesCollection.AddTransient(service, interfaceType);
                                break;
                            case LifeTime.Scope:
                                servicesCollection.AddScope(service, interfaceType);
                                break;
                            case LifeTime.Singleton:
                                servicesCollection.AddSignleton(service, interfaceType);
                                break;
                        }
                    }
                }
            }

            return servicesCollection;
        }
        
        /// <summary>
        /// Same as the Assembly overload, applied to destinationType.Assembly; for example passing
        /// typeof(Startup) scans every type in Startup's assembly.
        /// </summary>
        public IServiceContainer AddToServiceContainer(IServiceContainer servicesCollection, Type destinationType)
        {
            var serviceTypes = destinationType.Assembly.GetTypes().Where(x => x.GetCustomAttribute<Service>() is not null);

            if (serviceTypes != null)
            {
                foreach (var service in serviceTypes)
                {
                    var serviceAttribute = service.GetCustomAttribute<Service>();

                    var interfaceType = service.GetInterfaces().FirstOrDefault();

                    if (serviceAttribute != null)
                    {
                        switch (serviceAttribute.LifeTime)
                        {
                            case LifeTime.Transient:
                                servicesCollection.AddTransient(service, interfaceType);
                                break;
                            case LifeTime.Scope:
                                servicesCollection.AddScope(service, interfaceType);
                                break;
                            case LifeTime.Singleton:
                                servicesCollection.AddSignleton(service, interfaceType);
                                break;
                        }
                    }
                }
            }

            return servicesCollection;
        }

        #region AddToServiceCollection

        /// <summary>
        /// Registers interface-to-implementation when an interface is known, otherwise the class as
        /// itself; a lifetime outside the three enum values registers nothing.
        /// </summary>
        void Add(IServiceCollection serviceDescriptors, Type? interfaceType, Type value, LifeTime lifeTime)
        {
            switch (lifeTime)
            {
                case LifeTime.Transient:
                    serviceDescriptors = interfaceType != null ? serviceDescriptors.AddTransient(interfaceType, value) : serviceDescriptors.AddTransient(value);
                    break;
                case LifeTime.Scope:
                    serviceDescriptors = interfaceType != null ? serviceDescriptors.AddScoped(interfaceType, value) : serviceDescriptors.AddScoped(value);
                    break;
                case LifeTime.Singleton:
                    serviceDescriptors = interfaceType != null ? serviceDescriptors.AddSingleton(interfaceType, value) : serviceDescriptors.AddSingleton(value);
                    break;
            }
        }
        /// <summary>
        /// Maps the lifetime onto the container's add methods, passing the class first and the
        /// interface second, as those methods expect.
        /// </summary>
        void Add(IServiceContainer runtimeServices, Type? interfaceType, Type value, LifeTime lifeTime)
        {
            switch (lifeTime)
            {
                case LifeTime.Transient:
                    runtimeServices.AddTransient(value, interfaceType);
                    break;
                case LifeTime.Scope:
                    runtimeServices.AddScope(value, interfaceType);
                    break;
                case LifeTime.Singleton:
                    runtimeServices.AddSignleton(value, interfaceType);
                    break;
            }
        }

        /// <summary>
        /// Replaces an existing registration: the first descriptor whose ImplementationType is this
        /// class is removed, then the class is added again at the end with the new interface and
        /// lifetime. Example: Foo registered scoped as IFoo and now marked Singleton ends up as a
        /// single singleton IFoo descriptor. Only one match is removed, and factory or instance
        /// registrations have no ImplementationType, so they are never matched.
        /// </summary>
        void AddOrUpdate(IServiceCollection serviceDescriptors, Type? interfaceType, Type value, LifeTime lifeTime)
        {
            var currentService = serviceDescriptors.FirstOrDefault(x => x.ImplementationType == value);

            if (currentService is null)
            {
                Add(serviceDescriptors, interfaceType, value, lifeTime);

                return;
            }

            serviceDescriptors.Remove(currentService);

            Add(serviceDescriptors, interfaceType, value, lifeTime);
        }

        /// <summary>
        /// Microsoft DI path; unlike the container path, a class already registered is replaced
        /// rather than kept, so the attribute's lifetime wins.
        /// </summary>
        public IServiceCollection AddToServiceCollection(IServiceCollection servicesCollection, Assembly assembly, bool updateIfExist = false)
        {
            var serviceTypes = assembly.GetTypes().Where(x => x.GetCustomAttribute<Service>() is not null);

            if (serviceTypes != null)
            {
                foreach (var service in serviceTypes)
                {
                    var serviceAttribute = service.GetCustomAttribute<Service>();

                    var interfaceType = service.GetInterfaces().FirstOrDefault();

                    if (serviceAttribute != null)
                    {
                        AddOrUpdate(servicesCollection, interfaceType, service, serviceAttribute.LifeTime);
                    }
                }
            }

            return servicesCollection;
        }

        /// <summary>
        /// Scans the assembly containing destinationType and applies the same replace-or-add rule
        /// to each attributed type.
        /// </summary>
        public IServiceCollection AddToServiceCollection(IServiceCollection servicesCollection, Type destinationType)
        {
            var serviceTypes = destinationType.Assembly.GetTypes().Where(x => x.GetCustomAttribute<Service>() is not null);

            if (serviceTypes != null)
            {
                foreach (var service in serviceTypes)
                {
                    var serviceAttribute = service.GetCustomAttribute<Service>();

                    var interfaceType = service.GetInterfaces().FirstOrDefault();

                    if (serviceAttribute != null)
                    {
                        AddOrUpdate(servicesCollection, interfaceType, service, serviceAttribute.LifeTime);
                    }
                }
            }

            return servicesCollection;
        }
        #endregion
    }
}
