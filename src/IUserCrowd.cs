/*
 * Describes a named user group, its localized label and member count.
 */
using Volo.Abp.Localization;

namespace EvreVex.Vcp.MessageService
{
    public interface IUserCrowd
    {
        string Name { get; }

        ILocalizableString DisplayName { get; }

        int UserCount { get; }
    }
}
