/*
 * Name and localized label identifying one crowd provider as a cluster.
 */
using Volo.Abp.Localization;

namespace EvreVex.Vcp.MessageService
{
    public class UserCrowdClusterInfo
    {
        public string Name { get; set; }

        public ILocalizableString DisplayName { get; set; }
    }
}
