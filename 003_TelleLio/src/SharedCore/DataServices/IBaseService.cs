using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;

namespace SharedCore.DataServices;

/// <summary>
/// The class and new() constraints let SQLite-net create instances of T when it reads rows.
/// </summary>
public interface IBaseService<T> where T : class, new()
{
    //Either get from memory and not retrieve children or go to db and get all fetched children
    Task<List<T>> GetAll();
    Task<T> GetById(long id);
    Task<T> GetWithChildren(long id, bool recursive = true);
    /// <summary>
    /// If filter is null, it applies no condition. recursive controls whether the children's own
    /// children are loaded as well.
    /// </summary>
    Task<List<T>> GetAllWithChildren(Expression<System.Func<T, bool>>? filter = null, bool recursive = true);

    //Update
    Task<int> InsertOrReplace(T entity);
    Task<int> InsertOrReplaceWithChildren(T entity);
    Task UpdateWithChildren(T entity);

    //Insert
    Task<int> Insert(T entity);
    Task<int> InsertAll(List<T> entites);

    //Update
    Task<int> Update(T entity);
    Task<int> UpdateAll(List<T> entites);

    //Delete
    Task<int> Delete(T entity);
    Task DeleteAll(List<T> entities);

    //Query db directly
    Task<List<T>> Get<TValue>(Expression<System.Func<T, bool>>? predicate = null, Expression<System.Func<T, TValue>>? orderBy = null, bool orderByAsc = true);
    Task<T> Get(Expression<System.Func<T, bool>> predicate);

    //Useful for making a custom query with first table object
    // not including children
    Task<TableQuery<T>> AsQueryable();
}
