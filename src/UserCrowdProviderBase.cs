/*
 * Base for crowd providers that serve their crowd list from a queryable supplied by the subclass.
 * GetListAsync filters that queryable by name, counts the matches and returns one name-ordered
 * page, running both steps through the async queryable executer. Subclasses supply Name,
 * DisplayName, the queryable and the user lookup. Services come lazily from the injected lazy
 * service provider. The localizer is created on first use and rebuilt after LocalizationResource
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using EvreVex.Vcp.Notifications;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Linq;
using Volo.Abp.Localization;

namespace EvreVex.Vcp.MessageService
{
    public abstract class UserCrowdProviderBase : IUserCrowdProvider, ITransientDependency
    {
        public abstract string Name { get; }
        public abstract ILocalizableString DisplayName { get; }

        /// <summary>
        /// Set by property injection; every service accessor below depends on it being assigned
        /// before use.
        /// </summary>
        public IAbpLazyServiceProvider LazyServiceProvider { get; set; } = default!;

        protected IAsyncQueryableExecuter AsyncExecuter => LazyServiceProvider.GetRequiredService<IAsyncQueryableExecuter>();

        protected ILoggerFactory LoggerFactory => LazyServiceProvider.LazyGetRequiredService<ILoggerFactory>();

        /// <summary>
        /// Lazy gets the <see cref="IStringLocalizerFactory"/>.
        /// </summary>
        protected IStringLocalizerFactory StringLocalizerFactory => LazyServiceProvider.LazyGetRequiredService<IStringLocalizerFactory>();

        private Type _localizationResource = typeof(DefaultResource);

        private IStringLocalizer? _localizer;

        protected IStringLocalizer L
        {
            get
            {
                // The localizer is cached after first creation, and the LocalizationResource
                // setter clears it to force a rebuild.
                if (_localizer == null)
                {
                    _localizer = CreateLocalizer();
                }

                return _localizer;
            }
        }

        /// <summary>
        /// Optional.
        /// </summary>
        protected Type LocalizationResource
        {
            get => _localizationResource;
            set
            {
                _localizationResource = value;
                _localizer = null;
            }
        }
        
        /// <summary>
        /// Created once per lazy provider from the factory using the runtime type's full name,
        /// falling back to the null logger when no factory is available.
        /// </summary>
        protected ILogger Logger => LazyServiceProvider.LazyGetService<ILogger>(provider =>
                                        LoggerFactory?.CreateLogger(GetType().FullName) ??
                                        NullLogger.Instance);

        protected virtual IStringLocalizer CreateLocalizer()
        {
            // This defaults to DefaultResource, so the default-resource fallback below is reached
            // only when a subclass sets it to null.
            if (LocalizationResource != null)
            {
                return StringLocalizerFactory.Create(LocalizationResource);
            }

            var localizer = StringLocalizerFactory.CreateDefaultOrNull();
            if (localizer == null)
            {
                throw new AbpException("Set LocalizationResource or define the default localization resource type (by configuring the AbpLocalizationOptions.DefaultResourceType) to be able to use the L object!");
            }

            return localizer;
        }

        public virtual async Task<(long TotalCount, IList<IUserCrowd> Items)> GetListAsync(string? filter = null, int skipCount = 0,
            int maxResultCount = 10, string? sorting = "Name")
        {
            var queryable = (await GetQueryableAsync())
                .WhereIf(!string.IsNullOrWhiteSpace(filter), x => x.Name.Contains(filter));
            // Counting runs on the filtered query before paging, so with 25 matches, skipCount 20
            // and maxResultCount 10 the result is total 25 with 5 items.
            var totalCount = await AsyncExecuter.LongCountAsync(queryable);
            var items = queryable
                .OrderBy(x => x.Name)
                .PageBy(skipCount, maxResultCount);
            var entities = await AsyncExecuter.ToListAsync(items);

            return (totalCount, entities);
        }

        public abstract Task<(long total, IReadOnlyList<UserIdentifier> users)> GetUsersAsync(string crowd, int skipCount, int maxResultCount);

        protected abstract Task<IQueryable<IUserCrowd>> GetQueryableAsync();

    }
}
