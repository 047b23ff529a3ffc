/*
 * Opens connections from the named connection string and wraps each one in a session that starts a
 * transaction at once. Use a session in a using block: work goes through Connection and
 * Transaction, RollbackTransaction undoes it, and Dispose commits whatever was not rolled back.
 */
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace QuavoTra.Engine.Data
{
    /// <summary>
    /// Opens sessions on the connection string SqlServerODPConnectionString, through the provider
    /// that its providerName names.
    /// </summary>
    public static class SessionFactory
    {
        public const string ConnectionStringName = "SqlServerODPConnectionString";

        public static IDbConnection CreateConnection()
        {
            // Reads the configuration on each call. A missing connection string entry leaves
            // setting null, and the next line then fails.
            var setting = ConfigurationManager.ConnectionStrings[ConnectionStringName];
            var connection = DbProviderFactories.GetFactory(setting.ProviderName).CreateConnection();
            connection.ConnectionString = setting.ConnectionString;
            connection.Open();
            return connection;
        }

        /// <summary>
        /// A session whose transaction is committed when it is disposed, unless it was rolled back.
        /// </summary>
        public static IDbSession CreateSession()
        {
            return new DbSession(CreateConnection());
        }

        private class DbSession : IDbSession
        {
            private bool _rolledBack;

            public DbSession(IDbConnection connection)
            {
                Connection = connection;
                Transaction = connection.BeginTransaction();
            }

            public IDbConnection Connection { get; private set; }
            public IDbTransaction Transaction { get; private set; }

            public void RollbackTransaction()
            {
                // The flag makes a second rollback do nothing and tells Dispose to skip the
                // commit.
                if (!_rolledBack)
                {
                    Transaction.Rollback();
                    _rolledBack = true;
                }
            }

            public void Dispose()
            {
                // Commits whenever RollbackTransaction was not called, even when a using block is
                // left by an exception. Callers must roll back on failure themselves.
                if (!_rolledBack)
                {
                    Transaction.Commit();
                }
                Transaction.Dispose();
                Connection.Dispose();
            }
        }
    }
}
