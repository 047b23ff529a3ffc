/*
 * Builds insert, update, delete and select SQL from an entity type's attributes. Map turns T into
 * a cached EntityMap of table, columns, keys and updatable columns. The SQL is assembled from that
 * map with ConfigHelper.ParameterPrefix, Values reads the matching property values from the
 * object, and Dapper's Execute or Query runs the statement on the caller's connection and
 * transaction.
 */
using Dapper;
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Utility;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace DapperExtensions
{
    /// <summary>
    /// Insert, update, delete and read of an entity by its [Table] and [IsKey] attributes. The table
    /// and the columns come from the type argument T; the values are read through the object's own
    /// runtime type, so an object of a derived class is written into T's table with its own values.
    /// </summary>
    public static class DapperExtensionsMethods
    {
        /// <summary>
        /// Columns excludes [IsRead] properties. Keys are the Columns that carry [IsKey]; Updates
        /// are those with neither [IsKey] nor [IsNoUpdate].
        /// </summary>
        internal class EntityMap
        {
            public string Table;
            public List<PropertyInfo> Columns, Keys, Updates;
        }

        /// <summary>
        /// Both caches live for the whole process and are filled once per type. On a concurrent
        /// first call GetOrAdd may run the builder twice, but only one result is kept.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, EntityMap> Maps = new ConcurrentDictionary<Type, EntityMap>();
        private static readonly ConcurrentDictionary<Type, List<PropertyInfo>> PropertyLists = new ConcurrentDictionary<Type, List<PropertyInfo>>();

        // The public properties of a type, the most derived one of each name (a property hidden with
        // `new` stands for the base one); worked out once per type.
        internal static List<PropertyInfo> Properties(Type type)
        {
            return PropertyLists.GetOrAdd(type, FindProperties);
        }

        private static List<PropertyInfo> FindProperties(Type type)
        {
            var result = new List<PropertyInfo>();
            // Walks from the type up through its base classes, the most derived level first. Since
            // the first property of each name wins, a derived class's properties come before its
            // base's, and this also sets the column order of INSERT. Indexers are skipped.
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if (p.GetIndexParameters().Length == 0 && !result.Any(x => x.Name == p.Name))
                    {
                        result.Add(p);
                    }
                }
            }
            return result;
        }

        internal static EntityMap Map(Type type)
        {
            return Maps.GetOrAdd(type, t =>
            {
                // Without [Table], the class name is used as the table name.
                var table = (TableAttribute)Attribute.GetCustomAttribute(t, typeof(TableAttribute));
                var columns = Properties(t).Where(p => !p.IsDefined(typeof(IsReadAttribute), true)).ToList();
                return new EntityMap
                {
                    Table = table != null ? table.Name : t.Name,
                    Columns = columns,
                    Keys = columns.Where(p => p.IsDefined(typeof(IsKeyAttribute), true)).ToList(),
                    Updates = columns.Where(p => !p.IsDefined(typeof(IsKeyAttribute), true) && !p.IsDefined(typeof(IsNoUpdateAttribute), true)).ToList()
                };
            });
        }

        internal static DynamicParameters Values(IEnumerable<PropertyInfo> columns, object entity)
        {
            var parameters = new DynamicParameters();
            // Values come from the runtime type's properties, matched by name; a column that type
            // lacks is bound as null. Example: with T as ProcessEntity and an object of a subclass
            // that hides ProcessName with new, the subclass's ProcessName value is written into
            // WfProcess.ProcessName.
            var own = Properties(entity.GetType());
            foreach (var column in columns)
            {
                var property = own.FirstOrDefault(p => p.Name == column.Name);
                parameters.Add(column.Name, property == null ? null : property.GetValue(entity, null));
            }
            return parameters;
        }

        internal static string Where(EntityMap map)
        {
            if (map.Keys.Count == 0)
            {
                throw new InvalidOperationException("No [IsKey] property on the entity of table " + map.Table);
            }
            // Example: the key ProcessGUID with prefix "@" gives " where
            // ProcessGUID=@ProcessGUID"; several keys are joined by and.
            return " where " + string.Join(" and ", map.Keys.Select(k => k.Name + "=" + ConfigHelper.ParameterPrefix + k.Name));
        }

        internal static string InsertSql(EntityMap map)
        {
            // Key columns are part of the insert, so their values must already be set, as
            // ProcessManager.Insert does for ProcessGUID. Example: columns ProcessGUID and
            // ProcessName give "insert into WfProcess (ProcessGUID,ProcessName) values
            // (@ProcessGUID,@ProcessName)".
            return "insert into " + map.Table + " (" + string.Join(",", map.Columns.Select(c => c.Name)) + ") values ("
                + string.Join(",", map.Columns.Select(c => ConfigHelper.ParameterPrefix + c.Name)) + ")";
        }

        public static int LYInsert<T>(this IDbConnection conn, T entity, IDbTransaction trans = null)
        {
            var map = Map(typeof(T));
            return conn.Execute(InsertSql(map), Values(map.Columns, entity), trans);
        }

        public static int LYUpdate<T>(this IDbConnection conn, T entity, IDbTransaction trans = null)
        {
            var map = Map(typeof(T));
            string sql = "update " + map.Table + " set " + string.Join(",", map.Updates.Select(c => c.Name + "=" + ConfigHelper.ParameterPrefix + c.Name)) + Where(map);
            // Binds the updated columns and the keys. The keys appear only in the where clause, so
            // an update never changes a key. Returns the number of rows affected.
            return conn.Execute(sql, Values(map.Updates.Concat(map.Keys), entity), trans);
        }

        public static int LYDelete<T>(this IDbConnection conn, T entity, IDbTransaction trans = null)
        {
            var map = Map(typeof(T));
            return conn.Execute("delete from " + map.Table + Where(map), Values(map.Keys, entity), trans);
        }

        /// <summary>
        /// The row whose key equals the key of the given entity, or null.
        /// </summary>
        public static T LYGetByID<T>(this IDbConnection conn, T entity, IDbTransaction trans = null)
        {
            var map = Map(typeof(T));
            // Only the key properties of the given entity are read. FirstOrDefault returns
            // default(T), which is null for a class, when no row matches.
            return conn.Query<T>("select * from " + map.Table + Where(map), Values(map.Keys, entity), trans).FirstOrDefault();
        }

        public static IEnumerable<T> GetList<T>(this IDbConnection conn, IDbTransaction trans = null)
        {
            // Reads the whole table with no filter.
            return conn.Query<T>("select * from " + Map(typeof(T)).Table, null, trans);
        }
    }
}
