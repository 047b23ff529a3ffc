/*
 * Runs one SQL statement per call, each on a new connection of the provider chosen at
 * construction. The constructor resolves a DbProviderFactory from the provider-type table. Each
 * Execute method hands Run a delegate; Run opens the connection, builds the command and its
 * parameters, calls the delegate and disposes both. Calls share only the factory and the
 * connection string, so no transaction spans two calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace QuavoTra.Helper.DBHelper
{
    /// <summary>
    /// Runs SQL through the ADO.NET provider of a DbProviderType. The given parameters (of any
    /// provider) are copied into parameters of that provider: name without its @ or : prefix, and
    /// value, null as DBNull.
    /// </summary>
    public class DbUtility
    {
        /// <summary>
        /// Maps each DbProviderType to an ADO.NET invariant name. SysOracle and OleDb both map to
        /// System.Data.OleDb, so they get the same factory. A provider type missing from this table
        /// makes the constructor throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<DbProviderType, string> InvariantNames = new Dictionary<DbProviderType, string>
        {
            { DbProviderType.SqlServer, "System.Data.SqlClient" },
            { DbProviderType.MySql, "MySql.Data.MySqlClient" },
            { DbProviderType.SQLite, "System.Data.SQLite" },
            { DbProviderType.Oracle, "Oracle.ManagedDataAccess.Client" },
            { DbProviderType.ODOracle, "System.Data.OracleClient" },
            { DbProviderType.SysOracle, "System.Data.OleDb" },
            { DbProviderType.ODBC, "System.Data.Odbc" },
            { DbProviderType.OleDb, "System.Data.OleDb" },
            { DbProviderType.Firebird, "FirebirdSql.Data.FirebirdClient" },
            { DbProviderType.PostgreSql, "Npgsql" },
            { DbProviderType.DB2, "IBM.Data.DB2" },
            { DbProviderType.Informix, "IBM.Data.Informix" },
            { DbProviderType.SqlServerCe, "System.Data.SqlServerCe.4.0" }
        };

        private readonly string _connectionString;
        private readonly DbProviderFactory _factory;

        public DbUtility(string connectionString, DbProviderType providerType)
        {
            _connectionString = connectionString;
            // GetFactory throws when the invariant name is not registered with
            // DbProviderFactories, so a missing provider fails here rather than on the first
            // query.
            _factory = DbProviderFactories.GetFactory(InvariantNames[providerType]);
        }

        private T Run<T>(string sql, IList<DbParameter> parameters, Func<DbCommand, T> action)
        {
            using (var connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    // A null list means no parameters. TrimStart removes every leading @ and
                    // colon, so "@id" and ":id" both become "id". Null values are sent as
                    // DBNull.Value, which is how ADO.NET passes SQL NULL.
                    foreach (var given in parameters ?? new DbParameter[0])
                    {
                        var parameter = command.CreateParameter();
                        parameter.ParameterName = given.ParameterName.TrimStart('@', ':');
                        parameter.Value = given.Value ?? DBNull.Value;
                        command.Parameters.Add(parameter);
                    }
                    // The delegate must finish all its reading here, because the command and
                    // connection are disposed as soon as it returns. Only a disconnected result,
                    // such as a DataSet, a count or a scalar, can be returned.
                    return action(command);
                }
            }
        }

        /// <summary>
        /// Every result set of the SQL, one table each.
        /// </summary>
        public DataSet ExecuteDataSet(string sql, IList<DbParameter> parameters = null)
        {
            return Run(sql, parameters, command =>
            {
                var adapter = _factory.CreateDataAdapter();
                adapter.SelectCommand = command;
                var ds = new DataSet();
                adapter.Fill(ds);
                return ds;
            });
        }

        public int ExecuteNonQuery(string sql, IList<DbParameter> parameters)
        {
            return Run(sql, parameters, command => command.ExecuteNonQuery());
        }

        public object ExecuteScalar(string sql, IList<DbParameter> parameters)
        {
            return Run(sql, parameters, command => command.ExecuteScalar());
        }
    }
}
