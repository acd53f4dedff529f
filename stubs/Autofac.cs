// Stand-in for the framework's Autofac integration, which no registry here serves: over Autofac, it
// runs the OnRegistered actions and injects the properties of the modules' classes. It makes no
// proxies.
using System;
using System.Linq;
using Autofac;
using Autofac.Core;
using Autofac.Core.Activators.Reflection;
using Autofac.Core.Resolving.Pipeline;
using Autofac.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AbpAutofacApplicationCreationOptionsExtensions
    {
        public static void UseAutofac(this AbpApplicationCreationOptions options)
        {
            options.Services.AddSingleton<IServiceProviderFactory<ContainerBuilder>>(
                new AbpAutofacServiceProviderFactory());
        }
    }

    public class AbpAutofacServiceProviderFactory : IServiceProviderFactory<ContainerBuilder>
    {
        public ContainerBuilder CreateBuilder(IServiceCollection services)
        {
            var registrationActions = services.GetRegistrationActionList();
            var moduleAssemblies = services.GetSingletonInstance<IModuleContainer>().Modules.Select(x => x.Assembly)
                .ToHashSet();
            var builder = new ContainerBuilder();
            builder.ComponentRegistryBuilder.Registered += (_, args) =>
            {
                if (args.ComponentRegistration.Activator is not ReflectionActivator activator)
                {
                    return;
                }

                var serviceType = args.ComponentRegistration.Services.OfType<IServiceWithType>().First().ServiceType;
                var context = new OnServiceRegistredContext(serviceType, activator.LimitType);
                // Interceptors that these actions add to the context are never applied here,
                // unlike the framework's Autofac integration, which builds proxies for them.
                registrationActions.ForEach(action => action(context));
                if (moduleAssemblies.Contains(activator.LimitType.Assembly))
                {
                    args.ComponentRegistration.PipelineBuilding += (_, pipeline) => pipeline.Use(
                        PipelinePhase.Activation, MiddlewareInsertionMode.EndOfPhase, (request, next) =>
                        {
                            next(request);
                            request.InjectProperties(request.Instance!);
                        });
                }
            };
            builder.Populate(services);
            return builder;
        }

        public IServiceProvider CreateServiceProvider(ContainerBuilder containerBuilder)
        {
            return new AutofacServiceProvider(containerBuilder.Build());
        }
    }
}
