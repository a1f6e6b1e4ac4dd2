/*
 * Async store for one class type: list all, filter, find by predicate, add, update and delete; its
 * owner disposes it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrireRel.Repository.Abstract
{
    public interface IRepository<T> : IDisposable where T : class, new()
    {
        Task<IEnumerable<T>> All();
        Task<IEnumerable<T>> FindAsync(Func<T, bool> predicatepredicate);
        Task<T> Get(Func<T, bool> identifier);
        Task<T> Update(T item);
        Task Delete(T item);
        Task<T> Add(T item);


    }
}
