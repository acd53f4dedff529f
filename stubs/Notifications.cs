// Stand-in for the notifications core: the user identifier that crowds list, and its empty module.
using System;
using Volo.Abp.Modularity;

namespace EvreVex.Vcp.Notifications
{
    public class UserIdentifier
    {
        public Guid UserId { get; }

        public UserIdentifier(Guid userId)
        {
            UserId = userId;
        }
    }

    public class VcpNotificationsCoreModule : AbpModule
    {
    }
}
