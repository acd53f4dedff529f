// Stand-ins for the framework's threading and object-extending modules, which no registry here
// serves: empty, as the library calls none of their services.
using Volo.Abp.Modularity;

namespace Volo.Abp.Threading
{
    public class AbpThreadingModule : AbpModule
    {
    }
}

namespace Volo.Abp.ObjectExtending
{
    public class AbpObjectExtendingModule : AbpModule
    {
    }
}
