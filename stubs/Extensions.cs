// Stand-in for the framework's query executer and unit of work, which no registry here serves. The
// unit of work opens no transaction, as there is no database.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Linq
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

namespace Volo.Abp.Uow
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
