// Stand-in for the Verto.Vcp framework's exception and module system: modules are plain classes
// that AddApplication creates and calls in dependency order.
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Verto.Vcp
{
    public class VcpException : Exception
    {
        public VcpException(string message)
            : base(message)
        {
        }
    }
}

namespace Verto.Vcp.Modularity
{
    public class DependsOnAttribute : Attribute
    {
        public Type[] DependedTypes { get; }

        public DependsOnAttribute(params Type[] dependedTypes)
        {
            DependedTypes = dependedTypes;
        }
    }

    public class ServiceConfigurationContext
    {
        public IServiceCollection Services { get; }

        public ServiceConfigurationContext(IServiceCollection services)
        {
            Services = services;
        }
    }

    public abstract class VcpModule
    {
        internal ServiceConfigurationContext ServiceConfigurationContext { get; set; } = default!;

        public virtual void PreConfigureServices(ServiceConfigurationContext context)
        {
        }

        public virtual void ConfigureServices(ServiceConfigurationContext context)
        {
        }

        protected void Configure<TOptions>(Action<TOptions> configureOptions)
            where TOptions : class
        {
            ServiceConfigurationContext.Services.Configure(configureOptions);
        }
    }
}

namespace Verto.Vcp.Threading
{
    public class VcpThreadingModule : Verto.Vcp.Modularity.VcpModule
    {
    }
}

namespace Verto.Vcp.ObjectExtending
{
    public class VcpObjectExtendingModule : Verto.Vcp.Modularity.VcpModule
    {
    }
}
