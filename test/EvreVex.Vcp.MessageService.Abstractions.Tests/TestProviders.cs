/*
 * Supplies in-memory crowd providers for the manager tests. TestModule loads the abstractions
 * module and adds HandProvider to the contributors by hand. MemoryProvider serves fixed crowds,
 * and its subclasses give the cluster names Teams, Cities and Hand. The name Hand is shared
 * between ShadowedProvider and HandProvider, so a test can see which contributor is kept.
 * CategoryLoggerProvider records logger categories so a test can check which logger a provider
 * received.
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
using Volo.Abp.Localization;
using Volo.Abp.Modularity;

namespace EvreVex.Vcp.MessageService.Tests
{
    [DependsOn(typeof(VcpMessageServiceAbstractionsModule))]
    public class TestModule : AbpModule
    {
        public override void PreConfigureServices(ServiceConfigurationContext context)
        {
            // HandProvider is registered and listed here explicitly. The tests expect it to end up
            // last among the contributors and to be the one kept for the name Hand.
            context.Services.AddTransient(_ => new HandProvider());
            context.Services.PreConfigure<VcpMessageServiceOptions>(options =>
                options.Contributors.Add(typeof(HandProvider)));
        }
    }

    public class TestResource
    {
    }

    public class Crowd : IUserCrowd
    {
        public string Name { get; }

        public ILocalizableString DisplayName => LocalizableString.Create<TestResource>(Name);

        public int UserCount => Users.Count;

        public List<UserIdentifier> Users { get; }

        public Crowd(string name, params int[] users)
        {
            Name = name;
            Users = users.Select(x => new UserIdentifier(new Guid(x, 0, 0, new byte[8]))).ToList();
        }
    }

    public abstract class MemoryProvider : UserCrowdProviderBase
    {
        public override ILocalizableString DisplayName => LocalizableString.Create<TestResource>(Name);

        /// <summary>
        /// Admins holds users 1 and 2, and Authors holds users 3, 4 and 5. The getter builds new
        /// crowds on every read.
        /// </summary>
        protected virtual Crowd[] Crowds => new[] { new Crowd("Admins", 1, 2), new Crowd("Authors", 3, 4, 5) };

        public IStringLocalizer PublicL => L;

        public ILogger PublicLogger => Logger;

        /// <summary>
        /// Setting the resource to null makes L fall back to the configured default resource type,
        /// or throw when none is set, as the tests check.
        /// </summary>
        public void ClearLocalizationResource() => LocalizationResource = null!;

        public override Task<(long total, IReadOnlyList<UserIdentifier> users)> GetUsersAsync(string crowd,
            int skipCount, int maxResultCount)
        {
            // Single throws for a crowd name not in Crowds. Authors with skip 1 and take 1 gives a
            // total of 3 and only user 4.
            var users = Crowds.Single(x => x.Name == crowd).Users;
            return Task.FromResult(((long)users.Count,
                (IReadOnlyList<UserIdentifier>)users.Skip(skipCount).Take(maxResultCount).ToList()));
        }

        protected override Task<IQueryable<IUserCrowd>> GetQueryableAsync()
        {
            return Task.FromResult(Crowds.AsQueryable<IUserCrowd>());
        }
    }

    public class TeamProvider : MemoryProvider
    {
        public override string Name => "Teams";

        /// <summary>
        /// Teams adds Readers (user 6) to Admins and Authors, so its crowd count differs from
        /// Cities.
        /// </summary>
        protected override Crowd[] Crowds => base.Crowds.Append(new Crowd("Readers", 6)).ToArray();
    }

    public class CityProvider : MemoryProvider
    {
        public override string Name => "Cities";
    }

    public class ShadowedProvider : MemoryProvider
    {
        public override string Name => "Hand";
    }

    public class HandProvider : IUserCrowdProvider
    {
        public string Name => "Hand";

        public ILocalizableString DisplayName => LocalizableString.Create<TestResource>("By hand");

        /// <summary>
        /// Both queries throw, and the tests still pass, because they use HandProvider only for its
        /// name and display name.
        /// </summary>
        public Task<(long TotalCount, IList<IUserCrowd> Items)> GetListAsync(string? filter = null,
            int skipCount = 0, int maxResultCount = 10, string? sorting = "Name") =>
            throw new NotSupportedException();

        public Task<(long total, IReadOnlyList<UserIdentifier> users)> GetUsersAsync(string crowd,
            int skipCount, int maxResultCount) =>
            throw new NotSupportedException();
    }

    public class CategoryLoggerProvider : ILoggerProvider
    {
        public List<string> Categories { get; } = new();

        public ILogger CreateLogger(string categoryName)
        {
            // Records every category requested, in order; the returned logger discards all output.
            Categories.Add(categoryName);
            return NullLogger.Instance;
        }

        public void Dispose()
        {
        }
    }
}
