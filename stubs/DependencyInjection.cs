// Stand-in for the Verto.Vcp framework's dependency injection and host start, over
// Microsoft.Extensions.DependencyInjection. It makes no proxies.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Verto.Vcp.DependencyInjection;
using Verto.Vcp.Modularity;

namespace Verto.Vcp.DependencyInjection
{
    public interface ITransientDependency
    {
    }

    public interface IVcpLazyServiceProvider : IServiceProvider
    {
        T LazyGetRequiredService<T>();

        T LazyGetService<T>(Func<IServiceProvider, object> factory);
    }

    public class VcpLazyServiceProvider : IVcpLazyServiceProvider, ITransientDependency
    {
        private readonly Dictionary<Type, object> _services = new();

        protected IServiceProvider ServiceProvider { get; }

        public VcpLazyServiceProvider(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }

        public object? GetService(Type serviceType)
        {
            return ServiceProvider.GetService(serviceType);
        }

        public virtual T LazyGetRequiredService<T>()
        {
            return LazyGetService<T>(provider => provider.GetRequiredService(typeof(T)));
        }

        public virtual T LazyGetService<T>(Func<IServiceProvider, object> factory)
        {
            if (!_services.TryGetValue(typeof(T), out var service))
            {
                service = ServiceProvider.GetService(typeof(T)) ?? factory(ServiceProvider);
                _services[typeof(T)] = service;
            }

            return (T)service;
        }
    }

    public class OnServiceRegisteredContext
    {
        public Type ImplementationType { get; }

        public OnServiceRegisteredContext(Type implementationType)
        {
            ImplementationType = implementationType;
        }
    }

    public class ServiceRegistrationActionList : List<Action<OnServiceRegisteredContext>>
    {
    }
}

namespace Verto.Vcp.DynamicProxy
{
    public static class ProxyHelper
    {
        public static Type GetUnProxiedType(object obj)
        {
            return obj.GetType();
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public class PreConfigureActionList<TOptions> : List<Action<TOptions>>
    {
        public void Configure(TOptions options)
        {
            ForEach(action => action(options));
        }
    }

    public static class VcpServiceCollectionExtensions
    {
        public static void OnRegistered(this IServiceCollection services,
            Action<OnServiceRegisteredContext> registrationAction)
        {
            GetSingletonInstance<ServiceRegistrationActionList>(services).Add(registrationAction);
        }

        public static PreConfigureActionList<TOptions> GetPreConfigureActions<TOptions>(
            this IServiceCollection services)
        {
            return GetSingletonInstance<PreConfigureActionList<TOptions>>(services);
        }

        public static void PreConfigure<TOptions>(this IServiceCollection services, Action<TOptions> optionsAction)
        {
            services.GetPreConfigureActions<TOptions>().Add(optionsAction);
        }

        public static IServiceCollection AddApplication<TStartupModule>(this IServiceCollection services)
            where TStartupModule : VcpModule
        {
            services.AddOptions();
            services.AddLogging();

            var modules = new List<VcpModule>();
            AddModule(typeof(TStartupModule), new HashSet<Type>(), modules);

            var context = new ServiceConfigurationContext(services);
            foreach (var module in modules)
            {
                module.ServiceConfigurationContext = context;
                module.PreConfigureServices(context);
            }

            var registeredAssemblies = new HashSet<Assembly>();
            foreach (var module in modules)
            {
                if (registeredAssemblies.Add(module.GetType().Assembly))
                {
                    AddConventionalServices(services, module.GetType().Assembly);
                }

                module.ConfigureServices(context);
            }

            return services;
        }

        private static void AddModule(Type moduleType, HashSet<Type> visited, List<VcpModule> modules)
        {
            if (!visited.Add(moduleType))
            {
                return;
            }

            foreach (var dependedType in moduleType.GetCustomAttributes<DependsOnAttribute>()
                .SelectMany(x => x.DependedTypes))
            {
                AddModule(dependedType, visited, modules);
            }

            modules.Add((VcpModule)Activator.CreateInstance(moduleType)!);
        }

        private static void AddConventionalServices(IServiceCollection services, Assembly assembly)
        {
            var registrationActions = GetSingletonInstance<ServiceRegistrationActionList>(services);
            foreach (var type in assembly.GetTypes().Where(x => x.IsClass && !x.IsAbstract &&
                !x.IsGenericTypeDefinition && typeof(ITransientDependency).IsAssignableFrom(x)))
            {
                foreach (var serviceType in type.GetInterfaces().Prepend(type))
                {
                    services.AddTransient(serviceType,
                        provider => InjectProperties(provider, ActivatorUtilities.CreateInstance(provider, type)));
                }

                var context = new OnServiceRegisteredContext(type);
                registrationActions.ForEach(action => action(context));
            }
        }

        private static object InjectProperties(IServiceProvider provider, object instance)
        {
            foreach (var property in instance.GetType().GetProperties()
                .Where(x => x.CanWrite && x.SetMethod!.IsPublic))
            {
                var service = provider.GetService(property.PropertyType);
                if (service != null)
                {
                    property.SetValue(instance, service);
                }
            }

            return instance;
        }

        private static T GetSingletonInstance<T>(IServiceCollection services)
            where T : new()
        {
            var instance = services.FirstOrDefault(x => x.ServiceType == typeof(T))?.ImplementationInstance;
            if (instance == null)
            {
                instance = new T();
                services.AddSingleton(typeof(T), instance);
            }

            return (T)instance;
        }
    }
}
