/*
 * Checks UserCrowdManager and the provider base against the in-memory providers, with each test
 * starting its own application from TestModule on Autofac. The expected totals and names follow
 * from the fixed data: the clusters are Cities, Hand and Teams, Teams' crowds are Admins, Authors
 * and Readers, and users are numbered by the first Guid field.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Volo.Abp;
using Volo.Abp.Localization;
using Xunit;

namespace EvreVex.Vcp.MessageService.Tests
{
    public class UserCrowdManagerTests
    {
        /// <summary>
        /// configure lets a test add or override services while the application is created. The
        /// returned provider belongs to an initialized application.
        /// </summary>
        private static IServiceProvider Start(Action<IServiceCollection>? configure = null)
        {
            var application = AbpApplicationFactory.Create<TestModule>(options =>
            {
                options.UseAutofac();
                configure?.Invoke(options.Services);
            });
            application.Initialize();
            return application.ServiceProvider;
        }

        private static UserCrowdManager Manager() => Start().GetRequiredService<UserCrowdManager>();

        [Fact]
        public void Start_collects_discovered_and_preconfigured_providers()
        {
            var contributors = Start().GetRequiredService<IOptions<VcpMessageServiceOptions>>().Value.Contributors;
            // Sorting by name makes the check independent of discovery order. The separate Last
            // check pins HandProvider, which was added in PreConfigure, at the end.
            Assert.Equal(
                new[] { typeof(CityProvider), typeof(HandProvider), typeof(ShadowedProvider), typeof(TeamProvider) },
                contributors.OrderBy(x => x.Name));
            Assert.Equal(typeof(HandProvider), contributors.Last());
        }

        [Fact]
        public async Task GetClustersAsync_filters_orders_pages_and_counts_the_matches()
        {
            // Filter "e" matches Cities and Teams, so the total is 2; ordered by name, skip 1 and
            // take 1 leave Teams.
            var (total, items) = await Manager().GetClustersAsync("e", 1, 1);

            Assert.Equal(2, total);
            Assert.Equal("Teams", Assert.Single(items).Name);
        }

        [Fact]
        public async Task GetClustersAsync_keeps_the_last_contributor_of_a_shared_name()
        {
            var services = Start();
            // ShadowedProvider and HandProvider are both named Hand, yet only one cluster remains.
            // Its "By hand" display name shows it is HandProvider.
            var (total, items) = await services.GetRequiredService<UserCrowdManager>().GetClustersAsync("Hand");

            Assert.Equal(1, total);
            var displayName = Assert.Single(items).DisplayName;
            // No resource text exists for TestResource, so the localized value is the key itself.
            Assert.Equal("By hand", displayName.Localize(services.GetRequiredService<IStringLocalizerFactory>()).Value);
        }

        [Fact]
        public async Task GetCrowdsAsync_lists_the_clusters_crowds_with_the_filtered_total()
        {
            // Admins and Authors are the two crowds expected to match "A", giving a total of 2;
            // skip 1 and take 1 leave Authors.
            var (total, items) = await Manager().GetCrowdsAsync("Teams", "A", 1, 1);

            Assert.Equal(2, total);
            Assert.Equal("Authors", Assert.Single(items!).Name);
        }

        [Fact]
        public async Task GetUsersAsync_returns_the_page_and_the_full_count()
        {
            var (total, users) = await Manager().GetUsersAsync("Teams", "Authors", 1, 1);

            Assert.Equal(3, total);
            // Authors holds users 3, 4 and 5, and skip 1 take 1 gives 4. ToByteArray stores the
            // first Guid field little-endian, so byte 0 is 4.
            Assert.Equal(4, Assert.Single(users).UserId.ToByteArray()[0]);
        }

        [Fact]
        public async Task Unknown_cluster_gives_no_crowds_and_no_users()
        {
            var manager = Manager();

            // An unknown cluster gives null for both parts of the crowd result, but zero and an
            // empty list for its users.
            Assert.Equal((null, null), await manager.GetCrowdsAsync("Nope"));
            var (total, users) = await manager.GetUsersAsync("Nope", "Admins", 0, 10);
            Assert.Equal(0, total);
            Assert.Empty(users);
        }

        [Fact]
        public void Provider_localizer_and_logger()
        {
            var loggers = new CategoryLoggerProvider();
            var services = Start(x => x
                .AddSingleton<ILoggerProvider>(loggers)
                .Configure<AbpLocalizationOptions>(options => options.DefaultResourceType = typeof(TestResource)));
            var provider = services.GetRequiredService<TeamProvider>();

            // SearchedLocation names the resource type that was looked up. The provider's own
            // resource is DefaultResource until cleared; after that, L uses the configured
            // default, TestResource.
            Assert.Equal(typeof(DefaultResource).FullName, provider.PublicL["Hi"].SearchedLocation);
            provider.ClearLocalizationResource();
            Assert.Equal(typeof(TestResource).FullName, provider.PublicL["Hi"].SearchedLocation);
            Assert.NotNull(provider.PublicLogger);
            // The provider's logger is created under its concrete class's full name.
            Assert.Contains(typeof(TeamProvider).FullName, loggers.Categories);
        }

        [Fact]
        public void Provider_localizer_without_resource_or_default_throws()
        {
            var provider = Start().GetRequiredService<TeamProvider>();

            provider.ClearLocalizationResource();
            // With neither a provider resource nor a configured default, reading L throws.
            Assert.Throws<AbpException>(() => provider.PublicL);
        }
    }
}
