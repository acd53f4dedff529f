/*
 * Holds the ordered list of crowd provider types that the crowd manager resolves.
 */
using Volo.Abp.Collections;

namespace EvreVex.Vcp.MessageService
{
    public class VcpMessageServiceOptions
    {
        public ITypeList<IUserCrowdProvider> Contributors { get; }

        public VcpMessageServiceOptions()
        {
            Contributors = new TypeList<IUserCrowdProvider>();
        }
    }
}
