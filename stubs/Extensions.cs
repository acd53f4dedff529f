// Stand-in for the Verto.Vcp framework's type lists, collection and query extensions, query
// executer and unit of work. The unit of work opens no transaction, as there is no database.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Verto.Vcp.DependencyInjection;

namespace Verto.Vcp.Collections
{
    public interface ITypeList<TBaseType> : IList<Type>
    {
    }

    public class TypeList<TBaseType> : Collection<Type>, ITypeList<TBaseType>
    {
        protected override void InsertItem(int index, Type item)
        {
            CheckType(item);
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, Type item)
        {
            CheckType(item);
            base.SetItem(index, item);
        }

        private static void CheckType(Type item)
        {
            if (!typeof(TBaseType).IsAssignableFrom(item))
            {
                throw new ArgumentException($"{item} is not a {typeof(TBaseType)}.", nameof(item));
            }
        }
    }
}

namespace System.Collections.Generic
{
    public static class VcpCollectionExtensions
    {
        public static bool AddIfNotContains<T>(this ICollection<T> source, T item)
        {
            if (source.Contains(item))
            {
                return false;
            }

            source.Add(item);
            return true;
        }

        public static void AddIfNotContains<T>(this ICollection<T> source, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                source.AddIfNotContains(item);
            }
        }
    }
}

namespace System.Linq
{
    public static class VcpQueryableExtensions
    {
        public static IQueryable<T> WhereIf<T>(this IQueryable<T> query, bool condition,
            Expression<Func<T, bool>> predicate)
        {
            return condition ? query.Where(predicate) : query;
        }

        public static IQueryable<T> PageBy<T>(this IQueryable<T> query, int skipCount, int maxResultCount)
        {
            return query.Skip(skipCount).Take(maxResultCount);
        }
    }
}

namespace Verto.Vcp.Linq
{
    public interface IAsyncQueryableExecuter
    {
        Task<long> LongCountAsync<T>(IQueryable<T> queryable);

        Task<List<T>> ToListAsync<T>(IQueryable<T> queryable);
    }

    public class AsyncQueryableExecuter : IAsyncQueryableExecuter, ITransientDependency
    {
        public virtual Task<long> LongCountAsync<T>(IQueryable<T> queryable)
        {
            return Task.FromResult(queryable.LongCount());
        }

        public virtual Task<List<T>> ToListAsync<T>(IQueryable<T> queryable)
        {
            return Task.FromResult(queryable.ToList());
        }
    }
}

namespace Verto.Vcp.Uow
{
    public interface IUnitOfWork : IDisposable
    {
    }

    public interface IUnitOfWorkManager
    {
        IUnitOfWork Begin();
    }

    public class UnitOfWork : IUnitOfWork
    {
        public virtual void Dispose()
        {
        }
    }

    public class UnitOfWorkManager : IUnitOfWorkManager, ITransientDependency
    {
        public virtual IUnitOfWork Begin()
        {
            return new UnitOfWork();
        }
    }
}
