/*
 * Runs the message service's crowd lookup end to end on an in-memory company. ExampleModule pulls
 * in the abstractions module, and DepartmentProvider exposes three fixed departments as the
 * cluster Departments. Main starts the application, resolves UserCrowdManager and prints the
 * clusters, then that cluster's crowds, then the users of Sales. Main reaches the provider only
 * through the name Departments, so that string must stay equal to DepartmentProvider.Name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using EvreVex.Vcp.Notifications;
using Volo.Abp;
using Volo.Abp.Localization;
using Volo.Abp.Modularity;

namespace EvreVex.Vcp.MessageService.Example
{
    [DependsOn(typeof(VcpMessageServiceAbstractionsModule))]
    public class ExampleModule : AbpModule
    {
    }

    public class ExampleResource
    {
    }

    public class Department : IUserCrowd
    {
        public string Name { get; }

        /// <summary>
        /// The department name plus a suffix is the localization key, so Sales looks up "Sales
        /// department" in ExampleResource.
        /// </summary>
        public ILocalizableString DisplayName => LocalizableString.Create<ExampleResource>(Name + " department");

        public int UserCount => Users.Count;

        public List<UserIdentifier> Users { get; }

        public Department(string name, int firstUser, int userCount)
        {
            Name = name;
            // Users get consecutive ids starting at firstUser, held in the first Guid field. Sales
            // (1, 3) gives 1, 2 and 3, printed as 00000001-0000-0000-0000-000000000000 and so on.
            // Support starts at 4 and Engineering at 6, so no two departments share an id.
            Users = Enumerable.Range(firstUser, userCount)
                .Select(x => new UserIdentifier(new Guid(x, 0, 0, new byte[8]))).ToList();
        }
    }

    public class DepartmentProvider : UserCrowdProviderBase
    {
        private static readonly Department[] Departments =
        {
            new Department("Sales", 1, 3), new Department("Support", 4, 2), new Department("Engineering", 6, 4)
        };

        public override string Name => "Departments";

        public override ILocalizableString DisplayName => LocalizableString.Create<ExampleResource>("Company departments");

        public override Task<(long total, IReadOnlyList<UserIdentifier> users)> GetUsersAsync(string crowd,
            int skipCount, int maxResultCount)
        {
            // Single throws if no department has that name, so callers must pass a crowd of this
            // cluster. The total is the full count before paging: Sales with skip 0 and take 10
            // gives 3 and all three users.
            var users = Departments.Single(x => x.Name == crowd).Users;
            return Task.FromResult(((long)users.Count,
                (IReadOnlyList<UserIdentifier>)users.Skip(skipCount).Take(maxResultCount).ToList()));
        }

        protected override Task<IQueryable<IUserCrowd>> GetQueryableAsync()
        {
            // The whole array is handed over; any filtering, ordering or paging of crowds happens
            // on this queryable, not here.
            return Task.FromResult(Departments.AsQueryable<IUserCrowd>());
        }
    }

    public static class Program
    {
        public static async Task Main()
        {
            // The application is disposed when Main returns, and it must be initialized before any
            // service is resolved from it.
            using var application = await AbpApplicationFactory.CreateAsync<ExampleModule>(options => options.UseAutofac());
            await application.InitializeAsync();
            var serviceProvider = application.ServiceProvider;
            var manager = serviceProvider.GetRequiredService<UserCrowdManager>();
            var localizerFactory = serviceProvider.GetRequiredService<IStringLocalizerFactory>();

            var (clusterCount, clusters) = await manager.GetClustersAsync();
            Console.WriteLine($"Clusters ({clusterCount}):");
            foreach (var cluster in clusters)
            {
                Console.WriteLine($"  {cluster.Name}: {cluster.DisplayName.Localize(localizerFactory)}");
            }

            var (crowdCount, crowds) = await manager.GetCrowdsAsync("Departments");
            Console.WriteLine($"Crowds of Departments ({crowdCount}):");
            // GetCrowdsAsync gives null crowds for an unknown cluster name, hence the
            // null-forgiving operator; Departments is the name defined above.
            foreach (var crowd in crowds!)
            {
                Console.WriteLine($"  {crowd.Name}: {crowd.DisplayName.Localize(localizerFactory)}, {crowd.UserCount} users");
            }

            var (userCount, users) = await manager.GetUsersAsync("Departments", "Sales", 0, 10);
            Console.WriteLine($"Users of Sales ({userCount}):");
            foreach (var user in users)
            {
                Console.WriteLine($"  {user.UserId}");
            }
        }
    }
}
