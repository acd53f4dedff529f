// Stand-in for the framework's localization, which no registry here serves:
// Microsoft.Extensions.Localization with a default resource type.
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Volo.Abp.Modularity;

namespace Volo.Abp.Localization
{
    public interface ILocalizableString
    {
        LocalizedString Localize(IStringLocalizerFactory stringLocalizerFactory);
    }

    public class LocalizableString : ILocalizableString
    {
        public Type ResourceType { get; }

        public string Name { get; }

        public LocalizableString(Type resourceType, string name)
        {
            ResourceType = resourceType;
            Name = name;
        }

        public static LocalizableString Create<TResource>(string name)
        {
            return new LocalizableString(typeof(TResource), name);
        }

        public virtual LocalizedString Localize(IStringLocalizerFactory stringLocalizerFactory)
        {
            return stringLocalizerFactory.Create(ResourceType)[Name];
        }
    }

    public class DefaultResource
    {
    }

    public class AbpLocalizationOptions
    {
        public Type? DefaultResourceType { get; set; }
    }

    /// <summary>
    /// Texts come from ResourceManager (.resx) lookups. A key that is not found comes back as the
    /// key itself with ResourceNotFound set, which the tests depend on. The framework's own factory
    /// reads its localization resources instead.
    /// </summary>
    public class AbpStringLocalizerFactory : ResourceManagerStringLocalizerFactory
    {
        protected AbpLocalizationOptions AbpOptions { get; }

        public AbpStringLocalizerFactory(IOptions<LocalizationOptions> localizationOptions,
            ILoggerFactory loggerFactory, IOptions<AbpLocalizationOptions> abpOptions)
            : base(localizationOptions, loggerFactory)
        {
            AbpOptions = abpOptions.Value;
        }

        public virtual IStringLocalizer? CreateDefaultOrNull()
        {
            return AbpOptions.DefaultResourceType == null ? null : Create(AbpOptions.DefaultResourceType);
        }
    }

    public class AbpLocalizationModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddSingleton<IStringLocalizerFactory, AbpStringLocalizerFactory>();
        }
    }
}

namespace Microsoft.Extensions.Localization
{
    public static class AbpStringLocalizerFactoryExtensions
    {
        public static IStringLocalizer? CreateDefaultOrNull(this IStringLocalizerFactory factory)
        {
            return (factory as Volo.Abp.Localization.AbpStringLocalizerFactory)?.CreateDefaultOrNull();
        }
    }
}
