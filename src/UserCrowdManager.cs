/*
 * Routes crowd and user queries to registered crowd providers, each exposed as a cluster keyed by
 * its Name. On first use of the lookup, CreateClusters resolves every contributor type from the
 * options in a temporary scope and records its cluster info and unproxied type. That result is
 * cached for the manager's lifetime. GetClustersAsync reads only that cache. GetCrowdsAsync and
 * GetUsersAsync look up the cluster, open a fresh scope and unit of work, resolve the provider by
 * its recorded type and delegate the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using EvreVex.Vcp.Notifications;
using Volo.Abp.DependencyInjection;
using Volo.Abp.DynamicProxy;
using Volo.Abp.Uow;

namespace EvreVex.Vcp.MessageService
{
    public class UserCrowdManager : ITransientDependency
    {
        /// <summary>
        /// Built once by CreateClusters on first access; the true flag makes construction
        /// thread-safe, so concurrent callers share one dictionary.
        /// </summary>
        private readonly Lazy<Dictionary<string, (UserCrowdClusterInfo clusterInfo, Type userCrowdProviderType)>>
            _lazyUserCrowdProviders;

        private readonly IServiceScopeFactory _serviceScopeFactory;

        protected IDictionary<string, (UserCrowdClusterInfo clusterInfo, Type userCrowdProviderType)>
            UserCrowdProviders => _lazyUserCrowdProviders.Value;

        protected VcpMessageServiceOptions Options { get; }

        public UserCrowdManager(
            IServiceScopeFactory serviceScopeFactory,
            IOptions<VcpMessageServiceOptions> options)
        {
            _serviceScopeFactory = serviceScopeFactory;
            Options = options.Value;

            _lazyUserCrowdProviders =
                new Lazy<Dictionary<string, (UserCrowdClusterInfo, Type)>>(CreateClusters, true);
        }

        public virtual Task<(long TotalCount, IList<UserCrowdClusterInfo> Items)> GetClustersAsync(string? filter = null,
            int skipCount = 0, int maxResultCount = 10, string? sorting = null)
        {
            // Filtering is an ordinal, case-sensitive Contains on Name, and the count is taken
            // before paging so it reflects all matches; for example, clusters Roles and Users with
            // filter "se" give total 1 and the single item Users.
            var query = UserCrowdProviders.Values.Select(x => x.clusterInfo)
                .AsQueryable()
                .WhereIf(!string.IsNullOrWhiteSpace(filter), x => x.Name.Contains(filter));
            var totalCount = query.Count();
            var items = query
                .OrderBy(x => x.Name)
                .PageBy(skipCount, maxResultCount)
                .ToList();

            return Task.FromResult(((long)totalCount, (IList<UserCrowdClusterInfo>)items));
        }

        public virtual async Task<(long? TotalCount, IList<IUserCrowd>? Items)> GetCrowdsAsync(string cluster,
            string? filter = null, int skipCount = 0, int maxResultCount = 10, string? sorting = "Name")
        {
            // An unknown cluster yields null for both parts rather than throwing.
            if (!UserCrowdProviders.TryGetValue(cluster, out var crowdProviderInfo))
            {
                return (null, null);
            }

            // Each call gets its own scope, so the provider and its scoped dependencies are
            // disposed with it.
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                using (var uow = scope.ServiceProvider.GetRequiredService<IUnitOfWorkManager>().Begin())
                {
                    var crowdProvider =
                        (IUserCrowdProvider)scope.ServiceProvider.GetRequiredService(crowdProviderInfo.userCrowdProviderType);
                    return await crowdProvider.GetListAsync(filter, skipCount, maxResultCount, sorting);
                }
            }
        }

        public virtual async Task<(long total, IReadOnlyList<UserIdentifier> users)> GetUsersAsync(string cluster,
            string crowd, int skipCount, int maxResultCount)
        {
            if (!UserCrowdProviders.TryGetValue(cluster, out var crowdProviderInfo))
            {
                // Unlike GetCrowdsAsync, an unknown cluster here gives a zero total and an empty
                // list.
                return (0, Enumerable.Empty<UserIdentifier>().ToList());
            }

            using (var scope = _serviceScopeFactory.CreateScope())
            {
                using (var uow = scope.ServiceProvider.GetRequiredService<IUnitOfWorkManager>().Begin())
                {
                    var crowdProvider =
                        (IUserCrowdProvider)scope.ServiceProvider.GetRequiredService(crowdProviderInfo
                            .userCrowdProviderType);
                    return await crowdProvider.GetUsersAsync(crowd, skipCount, maxResultCount);
                }
            }
        }

        protected virtual Dictionary<string, (UserCrowdClusterInfo, Type)> CreateClusters()
        {
            var userCrowdProviders = new Dictionary<string, (UserCrowdClusterInfo, Type)>();
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                foreach (var crowdProvider in Options.Contributors
                    .Select(p => scope.ServiceProvider.GetRequiredService(p) as IUserCrowdProvider).ToList())
                {
                    var cluster = new UserCrowdClusterInfo()
                    {
                        Name = crowdProvider.Name,
                        DisplayName = crowdProvider.DisplayName
                    };
                    // The concrete type behind any dynamic proxy is stored so that later calls
                    // resolve the provider by that type.
                    var realType = ProxyHelper.GetUnProxiedType(crowdProvider);

                    // Providers sharing a Name overwrite each other, so the last contributor in
                    // list order wins.
                    userCrowdProviders[crowdProvider.Name] = (cluster, realType);
                }
            }

            return userCrowdProviders;
        }
    }
}
