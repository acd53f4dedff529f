/*
 * Registers crowd provider types into the message service options automatically and applies any
 * pre-configuration actions for those options.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using EvreVex.Vcp.Notifications;
using Volo.Abp.Localization;
using Volo.Abp.Modularity;
using Volo.Abp.ObjectExtending;
using Volo.Abp.Threading;

namespace EvreVex.Vcp.MessageService
{
    [DependsOn(
        typeof(AbpThreadingModule),
        typeof(AbpLocalizationModule),
        typeof(VcpNotificationsCoreModule),
        typeof(AbpObjectExtendingModule)
    )]
    public class VcpMessageServiceAbstractionsModule: AbpModule
    {
        public override void PreConfigureServices(ServiceConfigurationContext context)
        {
            AutoAddDefinitionProviders(context.Services);
        }

        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            // Actions registered through PreConfigure for these options are replayed onto the real
            // options instance.
            var preActions = context.Services.GetPreConfigureActions<VcpMessageServiceOptions>();

            Configure<VcpMessageServiceOptions>(options =>
            {
                preActions.Configure(options);
            });
        }

        private void AutoAddDefinitionProviders(IServiceCollection services)
        {
            var definitionProviders = new List<Type>();
            // Runs for each service registration after this point and collects every
            // implementation type assignable to IUserCrowdProvider, adding each type only once.
            services.OnRegistered(context =>
            {
                if (typeof(IUserCrowdProvider).IsAssignableFrom(context.ImplementationType))
                {
                    definitionProviders.AddIfNotContains(context.ImplementationType);
                }
            });

            // The delegate runs when the options are built, after registration has finished, so
            // the captured list is complete by then.
            Configure<VcpMessageServiceOptions>(options =>
            {
                options.Contributors.AddIfNotContains(definitionProviders);
            });
        }
    }
}
