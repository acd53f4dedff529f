// Stand-in for the Verto.Vcp framework's localization: Microsoft.Extensions.Localization with a
// default resource type.
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Verto.Vcp.Modularity;

namespace Verto.Vcp.Localization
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

    public class VcpLocalizationOptions
    {
        public Type? DefaultResourceType { get; set; }
    }

    public class VcpStringLocalizerFactory : ResourceManagerStringLocalizerFactory
    {
        protected VcpLocalizationOptions VcpOptions { get; }

        public VcpStringLocalizerFactory(IOptions<LocalizationOptions> localizationOptions,
            ILoggerFactory loggerFactory, IOptions<VcpLocalizationOptions> vcpOptions)
            : base(localizationOptions, loggerFactory)
        {
            VcpOptions = vcpOptions.Value;
        }

        public virtual IStringLocalizer? CreateDefaultOrNull()
        {
            return VcpOptions.DefaultResourceType == null ? null : Create(VcpOptions.DefaultResourceType);
        }
    }

    public class VcpLocalizationModule : VcpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddSingleton<IStringLocalizerFactory, VcpStringLocalizerFactory>();
            context.Services.AddLocalization();
        }
    }
}

namespace Microsoft.Extensions.Localization
{
    public static class VcpStringLocalizerFactoryExtensions
    {
        public static IStringLocalizer? CreateDefaultOrNull(this IStringLocalizerFactory factory)
        {
            return (factory as Verto.Vcp.Localization.VcpStringLocalizerFactory)?.CreateDefaultOrNull();
        }
    }
}
