/*
 * Generic data access over the DNN DataContext for entity type T. Each CRUD method opens its own
 * context, gets the repository for T, does one operation and disposes the context. The constructor
 * reads the upgrade connection string and the data provider's objectQualifier and databaseOwner
 * once. BuildAdoProcedureName uses those two values to prefix raw procedure names. Subclasses such
 * as GlobalOptionsRepository inherit all of this for a concrete type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using DotNetNuke.Data;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Entities.Users;

namespace Fusion.EncryptedUserProfile.Components
{
    public class EntityRepository<T>
            : IEntityRepository<T> where T : class
    {

        private readonly string connectionString;
        private readonly string objectQualifier;
        private readonly string databaseOwner;
        public string ConnectionString { get { return connectionString; } }

        public EntityRepository()
        {
            this.connectionString =
            DotNetNuke.Data.DataProvider.Instance().UpgradeConnectionString;

            var providerConfiguration = ProviderConfiguration.GetProviderConfiguration("data");
            var dataProvider = (Provider)providerConfiguration.Providers[providerConfiguration.DefaultProvider];
            this.objectQualifier = dataProvider.Attributes["objectQualifier"];
            // The separator is added only when a qualifier is set: "dnn" becomes "dnn_", "dnn_"
            // stays as it is, and an empty value stays empty so no stray underscore appears.
            if (!String.IsNullOrWhiteSpace(objectQualifier) && !objectQualifier.EndsWith("_"))
            {
                objectQualifier += "_";
            }
            this.databaseOwner = dataProvider.Attributes["databaseOwner"];
            // The owner follows the same rule, so "dbo" becomes "dbo."; owner and qualifier can
            // then be concatenated directly in front of a procedure name.
            if (!String.IsNullOrWhiteSpace(databaseOwner) && !databaseOwner.EndsWith("."))
            {
                databaseOwner += ".";
            }

        }

        public void InsertItem(T entity)
        {
            using (IDataContext context = DataContext.Instance())
            {
                var rep = context.GetRepository<T>();
                rep.Insert(entity);
            }
        }

        public void DeleteItem(int itemId)
        {
            // The entity is loaded first because the other overload deletes by instance; if no row
            // has this id, the null result is passed straight on.
            var entity = GetItem(itemId);
            DeleteItem(entity);
        }

        public void DeleteItem(T entity)
        {
            using (IDataContext context = DataContext.Instance())
            {
                var rep = context.GetRepository<T>();
                rep.Delete(entity);
            }
        }

        public IEnumerable<T> GetItems()
        {
            IEnumerable<T> entities;
            using (IDataContext context = DataContext.Instance())
            {
                var rep = context.GetRepository<T>();
                // The sequence is captured inside the using block and returned after the context
                // has been disposed.
                entities = rep.Get();
            }
            return entities;
        }

        public T GetItem(int itemId)
        {
            T entity;
            using (IDataContext context = DataContext.Instance())
            {
                var rep = context.GetRepository<T>();
                entity = rep.GetById(itemId);
            }
            return entity;
        }

        public void UpdateItem(T entity)
        {
            using (IDataContext context = DataContext.Instance())
            {
                var rep = context.GetRepository<T>();
                rep.Update(entity);
            }
        }

        public T GetItemFromProcedure(string procedureName, params object[] args)
        {
            T entity;
            using (IDataContext context = DataContext.Instance())
            {
                // Arguments are passed positionally, so their order must match the stored
                // procedure's parameter order.
                entity = context.ExecuteSingleOrDefault<T>
                    (CommandType.StoredProcedure,
                     procedureName,
                     args);
            }
            return entity;
        }


        public IEnumerable<T> GetItemsFromProcedure(string procedureName, params object[] args)
        {
            IEnumerable<T> entities;
            using (IDataContext context = DataContext.Instance())
            {
                entities = context.ExecuteQuery<T>
                    (CommandType.StoredProcedure,
                     procedureName,
                     args);
            }
            return entities;
        }
        /// <summary>
        /// Joins owner, qualifier and name. For example, "dbo." plus "dnn_" plus "MyProc" gives
        /// "dbo.dnn_MyProc"; when both settings are empty, the name comes back unchanged.
        /// </summary>
        public string BuildAdoProcedureName(string procedure)
        {
            return new StringBuilder()
                            .Append(this.databaseOwner)
                            .Append(this.objectQualifier)
                            .Append(procedure)
                            .ToString();
        }
    }
}
