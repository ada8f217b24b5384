// Stand-in of the DNN platform: DotNetNuke.Data (DataProvider, DataContext, IRepository) on PostgreSQL through Npgsql.
// A stored procedure is a PostgreSQL function, called as SELECT * FROM owner.Name(@p0, ...).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using DotNetNuke.ComponentModel.DataAnnotations;
using DotNetNuke.Framework.Providers;
using Npgsql;

namespace DotNetNuke.Data
{
    public class DataProvider
    {
        private static readonly DataProvider _instance = new DataProvider();

        public static DataProvider Instance() { return _instance; }

        private Provider Settings
        {
            get
            {
                ProviderConfiguration config = ProviderConfiguration.GetProviderConfiguration("data");
                return (Provider)config.Providers[config.DefaultProvider];
            }
        }

        public string ObjectQualifier
        {
            get
            {
                string qualifier = Settings.Attributes["objectQualifier"];
                return string.IsNullOrEmpty(qualifier) || qualifier.EndsWith("_") ? qualifier ?? "" : qualifier + "_";
            }
        }

        public string DatabaseOwner
        {
            get
            {
                string owner = Settings.Attributes["databaseOwner"];
                return string.IsNullOrEmpty(owner) || owner.EndsWith(".") ? owner ?? "" : owner + ".";
            }
        }

        /// <summary>The object's name with the database owner and object qualifier before it.</summary>
        internal string QualifiedName(string name) { return DatabaseOwner + ObjectQualifier + name; }

        public string UpgradeConnectionString
        {
            // Reads only the connectionStringName attribute here, unlike DNN, where an
            // upgradeConnectionString attribute, when set, is used instead.
            get { return ConfigurationManager.ConnectionStrings[Settings.Attributes["connectionStringName"]].ConnectionString; }
        }
    }

    /// <summary>
    /// This stub's IDataContext has no transaction members, unlike DNN's, which offers
    /// BeginTransaction, Commit and RollbackTransaction.
    /// </summary>
    public interface IDataContext : IDisposable
    {
        IRepository<T> GetRepository<T>() where T : class;
        void Execute(CommandType type, string sql, params object[] args);
        T ExecuteScalar<T>(CommandType type, string sql, params object[] args);
        IEnumerable<T> ExecuteQuery<T>(CommandType type, string sql, params object[] args);
        T ExecuteSingleOrDefault<T>(CommandType type, string sql, params object[] args);
    }

    public class DataContext : IDataContext
    {
        private readonly NpgsqlConnection _connection;

        private DataContext()
        {
            _connection = new NpgsqlConnection(DataProvider.Instance().UpgradeConnectionString);
            _connection.Open();
        }

        public static IDataContext Instance() { return new DataContext(); }

        public IRepository<T> GetRepository<T>() where T : class { return new Repository<T>(this); }

        internal NpgsqlCommand Command(CommandType type, string sql, object[] args)
        {
            if (type == CommandType.StoredProcedure)
            {
                sql = "SELECT * FROM " + DataProvider.Instance().QualifiedName(sql)
                    + "(" + string.Join(", ", args.Select((a, i) => "@" + i)) + ")";
            }
            var command = new NpgsqlCommand(Regex.Replace(sql, @"@(\d+)", "@p$1"), _connection);
            for (int i = 0; i < args.Length; i++)
            {
                command.Parameters.AddWithValue("p" + i, args[i] ?? DBNull.Value);
            }
            return command;
        }

        public void Execute(CommandType type, string sql, params object[] args)
        {
            using (var command = Command(type, sql, args)) command.ExecuteNonQuery();
        }

        public T ExecuteScalar<T>(CommandType type, string sql, params object[] args)
        {
            using (var command = Command(type, sql, args))
            {
                object value = command.ExecuteScalar();
                return value == null || value is DBNull ? default(T) : (T)Convert.ChangeType(value, typeof(T));
            }
        }

        public IEnumerable<T> ExecuteQuery<T>(CommandType type, string sql, params object[] args)
        {
            var rows = new List<T>();
            using (var command = Command(type, sql, args))
            using (var reader = command.ExecuteReader())
            {
                var properties = typeof(T).GetProperties().Where(p => p.CanWrite).ToList();
                while (reader.Read())
                {
                    T row = Activator.CreateInstance<T>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        PropertyInfo property = properties.Find(p => string.Equals(p.Name, reader.GetName(i), StringComparison.OrdinalIgnoreCase));
                        if (property != null && !reader.IsDBNull(i))
                        {
                            property.SetValue(row, Convert.ChangeType(reader.GetValue(i), Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType));
                        }
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        public T ExecuteSingleOrDefault<T>(CommandType type, string sql, params object[] args)
        {
            return ExecuteQuery<T>(type, sql, args).SingleOrDefault();
        }

        public void Dispose() { _connection.Dispose(); }
    }

    public interface IRepository<T> where T : class
    {
        IEnumerable<T> Get();
        T GetById<TKey>(TKey id);
        /// <summary>
        /// Returns a plain sequence of rows in this stub, unlike DNN's repository, whose Find
        /// returns an IPagedList&lt;T&gt; that also carries the total count and paging data.
        /// </summary>
        IEnumerable<T> Find(int pageIndex, int pageSize, string sqlCondition, params object[] args);
        void Insert(T item);
        void Update(T item);
        void Delete(T item);
        void Delete(string sqlCondition, params object[] args);
    }

    internal class Repository<T> : IRepository<T> where T : class
    {
        private readonly DataContext _context;
        private readonly string _table;
        private readonly PrimaryKeyAttribute _key;
        private readonly PropertyInfo _keyProperty;
        private readonly List<PropertyInfo> _columns;

        public Repository(DataContext context)
        {
            _context = context;
            _table = DataProvider.Instance().QualifiedName(typeof(T).GetCustomAttribute<TableNameAttribute>().TableName);
            _key = typeof(T).GetCustomAttribute<PrimaryKeyAttribute>();
            _keyProperty = typeof(T).GetProperty(_key.ColumnName);
            _columns = typeof(T).GetProperties().Where(p => p.CanWrite && p.CanRead).ToList();
        }

        public IEnumerable<T> Get() { return _context.ExecuteQuery<T>(CommandType.Text, "SELECT * FROM " + _table); }

        public T GetById<TKey>(TKey id)
        {
            return _context.ExecuteSingleOrDefault<T>(CommandType.Text, "SELECT * FROM " + _table + " WHERE " + _key.ColumnName + " = @0", id);
        }

        public IEnumerable<T> Find(int pageIndex, int pageSize, string sqlCondition, params object[] args)
        {
            return _context.ExecuteQuery<T>(CommandType.Text, "SELECT * FROM " + _table + " " + sqlCondition + " ORDER BY " + _key.ColumnName
                + " LIMIT @" + args.Length + " OFFSET @" + (args.Length + 1), args.Concat(new object[] { pageSize, pageIndex * pageSize }).ToArray());
        }

        public void Insert(T item)
        {
            List<PropertyInfo> columns = _columns.Where(p => !(_key.AutoIncrement && p == _keyProperty)).ToList();
            string sql = "INSERT INTO " + _table + " (" + string.Join(", ", columns.Select(p => p.Name)) + ") VALUES ("
                + string.Join(", ", columns.Select((p, i) => "@" + i)) + ") RETURNING " + _key.ColumnName;
            object id = _context.ExecuteScalar<object>(CommandType.Text, sql, columns.Select(p => p.GetValue(item)).ToArray());
            if (_key.AutoIncrement) _keyProperty.SetValue(item, Convert.ChangeType(id, _keyProperty.PropertyType));
        }

        public void Update(T item)
        {
            List<PropertyInfo> columns = _columns.Where(p => p != _keyProperty).ToList();
            string sql = "UPDATE " + _table + " SET " + string.Join(", ", columns.Select((p, i) => p.Name + " = @" + i))
                + " WHERE " + _key.ColumnName + " = @" + columns.Count;
            _context.Execute(CommandType.Text, sql, columns.Select(p => p.GetValue(item)).Concat(new[] { _keyProperty.GetValue(item) }).ToArray());
        }

        public void Delete(T item)
        {
            _context.Execute(CommandType.Text, "DELETE FROM " + _table + " WHERE " + _key.ColumnName + " = @0", _keyProperty.GetValue(item));
        }

        public void Delete(string sqlCondition, params object[] args)
        {
            _context.Execute(CommandType.Text, "DELETE FROM " + _table + " " + sqlCondition, args);
        }
    }
}

namespace DotNetNuke.ComponentModel.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TableNameAttribute : Attribute
    {
        public TableNameAttribute(string tableName) { TableName = tableName; }
        public string TableName { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PrimaryKeyAttribute : Attribute
    {
        public PrimaryKeyAttribute(string columnName) { ColumnName = columnName; AutoIncrement = true; }
        public string ColumnName { get; private set; }
        public bool AutoIncrement { get; set; }
    }
}
