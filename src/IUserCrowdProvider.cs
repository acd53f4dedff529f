/*
 * Contract for a source of user crowds: it pages and filters its own crowds, and pages the user
 * identifiers of one crowd named by string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvreVex.Vcp.Notifications;
using Volo.Abp.Localization;

namespace EvreVex.Vcp.MessageService
{
    public interface IUserCrowdProvider
    {
        string Name { get; }

        ILocalizableString DisplayName { get; }

        Task<(long TotalCount, IList<IUserCrowd> Items)> GetListAsync(string? filter = null, int skipCount = 0,
            int maxResultCount = 10, string? sorting = "Name");

        Task<(long total, IReadOnlyList<UserIdentifier> users)> GetUsersAsync(string crowd, int skipCount,
            int maxResultCount);
    }
}
