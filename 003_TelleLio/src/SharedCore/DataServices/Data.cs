using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLiteNetExtensions;
using SQLiteNetExtensions.Extensions;
using SharedCore.Helper;

namespace SharedCore.DataServices
{
    /// <summary>
    /// Generic repository over one sqlite-net table. Every public operation except GetAll checks
    /// Initialized first and returns null, zero, default or an empty list instead of throwing when
    /// Init or SyncInit has not run.
    /// </summary>
    public class Data<T> : IBaseService<T> where T : class, new()
    {
        #region Variables

        private DatabaseConnection db;

        private string error_tag_not_initialized = "Database Repo not Initialized";
        private string error_msg_not_initialized = "The database repository must be initialized before it can be used. Try calling Init(), SyncInit(), or even NewService() for extended db service classes.";

        /// <summary>
        /// Set only by Init or SyncInit, and it stays true. A later call on the same instance then
        /// skips table creation.
        /// </summary>
        public bool Initialized = false;

        #endregion

        #region Implementation

        #region Async Methods

        /// <summary>
        /// Creates every cache table, not just the one for T, so any service initializes the whole
        /// schema. The pTableName argument is not used when the table is created.
        /// </summary>
        public async Task<bool> Init()
        {
            if (!Initialized)
            {
                db = DatabaseConnection.Instance;
                CreateTable<Domain.APPCompany>("APPCompany");
                CreateTable<Domain.BIUploadDraft>("BIUploadDraft");
                CreateTable<Domain.BINotification>("BINotification");
                CreateTable<Helper.LogItem>("LogItem");
                CreateTable<Domain.APPAddress>("APPAddress");
                CreateTable<Domain.APPCompanyLocation>("APPCompanyLocation");
                CreateTable<Domain.APPServiceCategory>("APPServiceCategory");
                CreateTable<Domain.APPService>("APPService");
                CreateTable<Domain.ServiceLocations>("ServiceLocations");
                CreateTable<Domain.ServiceUserFavorites>("ServiceUserFavorites");
                CreateTable<Domain.APPUser>("APPUser");
                CreateTable<Domain.EmployeeLocations>("EmployeeLocations");
                CreateTable<Domain.APPLoyaltyTier>("APPLoyaltyTier");
                CreateTable<Domain.APPActivityHistory>("APPActivityHistory");
                CreateTable<Domain.APPPackage>("APPPackage");
                CreateTable<Domain.APPLoyaltyPoints>("APPLoyaltyPoints");
                CreateTable<Domain.APPClassSchedule>("APPClassSchedule");
                CreateTable<Domain.APPPaymentMethod>("APPPaymentMethod");
                CreateTable<Domain.APPUserPackages>("APPUserPackages");
                CreateTable<Domain.PackagedServiceQuantity>("PackagedServiceQuantity");
                CreateTable<Domain.APPReviewItem>("APPReviewItem");
                CreateTable<Domain.APPForm>("APPForm");
                CreateTable<Domain.APPFormContent>("APPFormContent");
                CreateTable<Domain.APPFormContentPhotos>("APPFormContentPhotos");
                CreateTable<Domain.APPUserAllergy>("APPUserAllergy");
                CreateTable<Domain.APPUserNote>("APPUserNotes");
                CreateTable<Domain.APPFormExt>("AppFormExt");

                Initialized = true;
            }
            return Initialized;
        }

        /// <summary>
        /// Errors are written to the console and swallowed, so one failing table does not stop the
        /// remaining tables from being created.
        /// </summary>
        public void CreateTable<T1>(string pTableName)
        {
            try
            {
                db.CreateTable<T1>(CreateFlags.AllImplicit);
            }
            catch(Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }
        }

        /// <summary>
        /// Skips the initialization check and returns null on any failure. Callers that chain LINQ
        /// onto the result get a NullReferenceException when the repository is uninitialized.
        /// </summary>
        public async Task<List<T>> GetAll()
        {
            try
            {
                return db.Table<T>().ToList();
            }
            catch (System.Exception)
            {

                return null;
            }
        }

        /// <summary>
        /// Return an object of Type T given its primary key(id)
        /// </summary>
        /// <param name="id">primary key</param>
        /// <returns></returns>
        public async Task<T> GetById(long id)
        {
            if (!RepoInitialized())
            {
                return default;
            }

            return db.Find<T>(id);
        }

        /// <summary>
        /// Return an object of Type T given its primary key (id), 
        /// loading its relationship properties i.e foreign keys (optional).
        /// </summary>
        /// <param name="id">primary key</param>
        /// <param name="recursive">whether to perform recursive loading</param>
        /// <returns></returns>
        public async Task<T> GetWithChildren(long id, bool recursive = true)
        {
            if (!RepoInitialized())
            {
                return default;
            }

            return db.GetWithChildren<T>(id, recursive);
        }

        /// <summary>
        /// Retrieve all the items of type T together with its relationship properties, 
        /// </summary>
        /// <param name="filter">lambda expression corresponding to sql where</param>
        /// <param name="recursive">whether to perform recursive loading</param>
        /// <returns></returns>
        public async Task<List<T>> GetAllWithChildren(Expression<Func<T, bool>> filter = null, bool recursive = true)
        {
            try
            {
                // Returns null when uninitialized but an empty list when the query throws, so
                // callers must handle both.
                return RepoInitialized() ? db.GetAllWithChildren<T>(filter, recursive) : null;
            }
            catch (Exception e)
            {
                return new List<T>();
            }
        }


        /// <summary>
        /// Tries an update first. An update that matches no primary key affects zero rows, and only
        /// then is the row inserted. The return value is the count from whichever call ran last.
        /// </summary>
        public async Task<int> InsertOrReplace(T entity)
        {
            if (RepoInitialized())
            {
                int val = db.Update(entity);
                if (val == 0)
                {
                    val = db.Insert(entity);
                }
                return val;
            }
            return 0;
        }

        /// <summary>
        /// Insert or update an entity along with its relationship properties
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public async Task<int> InsertOrReplaceWithChildren(T entity)
        {
            
            if (RepoInitialized())
            {
                    // When the row is new, this val is zero, so the method returns 0 even though
                    // InsertWithChildren stored it. UpdateWithChildren runs in both cases so that
                    // the relationship columns and link rows are written.
                    int val = db.Update(entity);
                    if (val == 0)
                    {
                        // insert with repsective child entities
                        db.InsertWithChildren(entity);
                    }
                    // update with respective child entities
                    db.UpdateWithChildren(entity);

                    return val;                
            }
            return 0;
        }

        /// <summary>
        /// Update an entity along with its corresponding child collections
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public async Task UpdateWithChildren(T entity)
        {
            if (RepoInitialized())
            {
                db.UpdateWithChildren(entity);
            }
        }

        /// <summary>
        /// Insert an entity into the database
        /// </summary>
        /// <param name="entity"></param>
        /// <returns>Number of rows inserted</returns>
        public async Task<int> Insert(T entity)
        {
            return RepoInitialized() ? db.Insert(entity) : 0;
        }

        /// <summary>
        /// Insert a list of entities into the database
        /// </summary>
        /// <param name="entities"></param>
        /// <returns>Number of rows inserted</returns>
        public async Task<int> InsertAll(List<T> entities)
        {
            return RepoInitialized() ? db.InsertAll(entities) : 0;
        }

        /// <summary>
        /// Update an entity in the database
        /// </summary>
        /// <param name="entity"></param>
        /// <returns>Number of rows updated</returns>
        public async Task<int> Update(T entity)
        {
            return RepoInitialized() ? db.Update(entity) : 0;
        }

        /// <summary>
        /// Update a list of entities in the database
        /// </summary>
        /// <param name="entities"></param>
        /// <returns>Number of rows updated</returns>
        public async Task<int> UpdateAll(List<T> entities)
        {
            return RepoInitialized() ? db.UpdateAll(entities) : 0;
        }

        /// <summary>
        /// Delete an entity from the database
        /// </summary>
        /// <param name="entity"></param>
        /// <returns>Number of rows deleted</returns>
        public async Task<int> Delete(T entity)
        {
            return RepoInitialized() ? db.Delete(entity) : 0;
        }

        /// <summary>
        /// Delete a list of entities from the database
        /// </summary>
        /// <param name="entities"></param>
        /// <returns>Number of rows deleted</returns>
        public async Task DeleteAll(List<T> entities)
        {
            if (RepoInitialized())
            {
                db.DeleteAll(entities);
            }
        }

        /// <summary>
        /// Retrieve a list of entities corresponding to the filters in the predicate. Optionally, order the list by a specific property
        /// </summary>
        /// <param name="predicate">lambda expression corresponding to sql where</param>
        /// <param name="orderBy"></param>
        /// <param name="orderByAsc"></param>
        /// <typeparam name="TValue"></typeparam>
        /// <returns></returns>
        public async Task<List<T>> Get<TValue>(Expression<Func<T, bool>> predicate = null, 
                Expression<Func<T, TValue>> orderBy = null, bool orderByAsc = true)
        {
            
            try
            {
                if (RepoInitialized())
                {
                    TableQuery<T> query = db.Table<T>();
                    if (predicate != null)
                    {
                        query = query.Where(predicate);
                    }

                    if (orderBy != null)
                    {
                        // orderByAsc is ignored when orderBy is null. The query then has no ORDER
                        // BY and row order is not defined.
                        query = orderByAsc ? query.OrderBy(orderBy) : query.OrderByDescending(orderBy);
                    }

                    return query.ToList();

                }
                return new List<T>();

            }
            catch (Exception e)
            {
                return new List<T>();
            }

           
            
        }

        /// <summary>
        /// Retrieves a entity or corresponding filter for an entity
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public async Task<T> Get(Expression<Func<T, bool>> predicate)
        {
            if (!RepoInitialized())
            {
                return default;
            }

            // Returns null when no row matches, unlike Get(predicate, orderBy), which returns a
            // list.
            return db.Find<T>(predicate);
        }

        /// <summary>
        /// Retrieve a query for the underlying database table corresponding to this collection entity.
        /// This can be used for complex query composition
        /// </summary>
        /// <returns></returns>
        public async Task<TableQuery<T>> AsQueryable()
        {
            return RepoInitialized() ? db.Table<T>() : null;
        }

        #endregion

        #region Synchronous Methods

        /// <summary>
        /// Same schema as Init but without the per-table catch, so the first failing CreateTable
        /// throws and Initialized stays false.
        /// </summary>
        public bool SyncInit()
        {
            if (!Initialized)
            {
                db = DatabaseConnection.Instance;
                db.CreateTable<Domain.APPCompany>();
                db.CreateTable<Domain.BIUploadDraft>();
                db.CreateTable<Domain.BINotification>();
                db.CreateTable<Helper.LogItem>();
                db.CreateTable<Domain.APPAddress>();
                db.CreateTable<Domain.APPCompanyLocation>();
                db.CreateTable<Domain.APPServiceCategory>();
                db.CreateTable<Domain.APPService>();
                db.CreateTable<Domain.ServiceLocations>();
                db.CreateTable<Domain.ServiceUserFavorites>();
                db.CreateTable<Domain.APPUser>();
                db.CreateTable<Domain.EmployeeLocations>();
                db.CreateTable<Domain.APPLoyaltyTier>();
                db.CreateTable<Domain.APPActivityHistory>();
                db.CreateTable<Domain.APPPackage>();
                db.CreateTable<Domain.APPLoyaltyPoints>();
                db.CreateTable<Domain.APPClassSchedule>();
                db.CreateTable<Domain.APPPaymentMethod>();
                db.CreateTable<Domain.APPUserPackages>();
                db.CreateTable<Domain.PackagedServiceQuantity>();
                db.CreateTable<Domain.APPReviewItem>();
                db.CreateTable<Domain.APPForm>();
                db.CreateTable<Domain.APPFormContent>();
                db.CreateTable<Domain.APPFormContentPhotos>();
                db.CreateTable<Domain.APPUserAllergy>();
                db.CreateTable<Domain.APPUserNote>();
                db.CreateTable<Domain.APPFormExt>();

                Initialized = true;
            }
            return Initialized;
        }

        public int SyncInsert(T entity)
        {
            return !RepoInitialized() ? 0 : db.Insert(entity);
        }
        #endregion
        #endregion

        #region Private Methods
        /// <summary>
        /// Logs through MasterLogger on every call made while uninitialized, not only the first.
        /// </summary>
        private bool RepoInitialized()
        {
            bool initialized = Initialized;
            if (!initialized)
            {
                MasterLogger.SyncLogMsg(error_tag_not_initialized, error_msg_not_initialized);
            }
            return initialized;
        }
        #endregion
    }
}
