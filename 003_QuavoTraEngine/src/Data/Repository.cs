using Dapper;
using DapperExtensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace QuavoTra.Engine.Data
{
    /// <summary>
    /// Entity and SQL access. A call without a connection runs on the given transaction's
    /// connection, or else on a connection of its own that it closes again.
    /// </summary>
    public class Repository
    {
        private static TResult Run<TResult>(IDbTransaction trans, Func<IDbConnection, TResult> action)
        {
            if (trans != null)
            {
                return action(trans.Connection);
            }
            using (var conn = SessionFactory.CreateConnection())
            {
                return action(conn);
            }
        }

        public int LYInsert<T>(T entity, IDbTransaction trans = null)
        {
            return Run(trans, c => c.LYInsert<T>(entity, trans));
        }

        public int LYInsert<T>(IDbConnection conn, T entity, IDbTransaction trans)
        {
            return conn.LYInsert<T>(entity, trans);
        }

        public int LYUpdate<T>(T entity, IDbTransaction trans = null)
        {
            return Run(trans, c => c.LYUpdate<T>(entity, trans));
        }

        public int LYUpdate<T>(IDbConnection conn, T entity, IDbTransaction trans)
        {
            return conn.LYUpdate<T>(entity, trans);
        }

        public int LYDelete<T>(T entity, IDbTransaction trans = null)
        {
            return Run(trans, c => c.LYDelete<T>(entity, trans));
        }

        public int LYDelete<T>(IDbConnection conn, T entity, IDbTransaction trans)
        {
            return conn.LYDelete<T>(entity, trans);
        }

        /// <summary>
        /// Inserts the entity into T's table; a single int key left at 0 first gets the next value
        /// of its column's sequence, written back onto the entity.
        /// </summary>
        public void Insert<T>(IDbConnection conn, T entity, IDbTransaction trans)
        {
            var map = DapperExtensionsMethods.Map(typeof(T));
            if (map.Keys.Count == 1 && map.Keys[0].PropertyType == typeof(int))
            {
                var key = DapperExtensionsMethods.Properties(entity.GetType()).First(p => p.Name == map.Keys[0].Name);
                if ((int)key.GetValue(entity, null) == 0)
                {
                    key.SetValue(entity, NextValue(conn, map.Table, key.Name, trans), null);
                }
            }
            conn.LYInsert<T>(entity, trans);
        }

        /// <summary>
        /// Deletes the row of T's table whose single key equals id.
        /// </summary>
        public void Delete<T>(IDbConnection conn, int id, IDbTransaction trans)
        {
            var map = DapperExtensionsMethods.Map(typeof(T));
            conn.Execute("delete from " + map.Table + DapperExtensionsMethods.Where(map), KeyParameter(map, id), trans);
        }

        public T GetById<T>(int id)
        {
            return Run(null, c => GetById<T>(c, id, null));
        }

        public T GetById<T>(IDbConnection conn, object id, IDbTransaction trans)
        {
            var map = DapperExtensionsMethods.Map(typeof(T));
            return conn.Query<T>("select * from " + map.Table + DapperExtensionsMethods.Where(map), KeyParameter(map, id), trans).FirstOrDefault();
        }

        public IEnumerable<T> GetAll<T>()
        {
            return Run(null, c => c.GetList<T>().ToList());
        }

        public IEnumerable<T> Query<T>(string sql, object param = null, bool buffered = true)
        {
            return Run(null, c => c.Query<T>(sql, param).ToList());
        }

        public IEnumerable<T> Query<T>(IDbConnection conn, string sql, IDbTransaction trans, object param, bool buffered)
        {
            return conn.Query<T>(sql, param, trans, buffered);
        }

        public int Execute(IDbConnection conn, string sql, object param, IDbTransaction trans)
        {
            return conn.Execute(sql, param, trans);
        }

        /// <summary>
        /// The next value of the sequence of an int identity column: a value once handed out, even to
        /// a transaction at the same moment, is never handed out again.
        /// </summary>
        public int GetSequenceBytablename(string tableName, string columnName)
        {
            return Run(null, c => NextValue(c, tableName, columnName, null));
        }

        private static int NextValue(IDbConnection conn, string tableName, string columnName, IDbTransaction trans)
        {
            return conn.ExecuteScalar<int>("select nextval(pg_get_serial_sequence(@tableName, @columnName))", new { tableName, columnName = columnName.ToLowerInvariant() }, trans);
        }

        private static DynamicParameters KeyParameter(DapperExtensionsMethods.EntityMap map, object id)
        {
            var parameters = new DynamicParameters();
            parameters.Add(map.Keys.Single().Name, id);
            return parameters;
        }
    }
}
