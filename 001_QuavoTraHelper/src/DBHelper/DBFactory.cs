using System.Data.Common;
using Dapper;
using System.Data.SqlClient;
namespace QuavoTra.Helper.DBHelper
{
    public class DBFactory
    {
        /// <summary>
        /// Each call builds a new DbUtility from the SqlServerODPConnectionString entry, and the
        /// provider is always SqlServer.
        /// </summary>
        public static DbUtility CreateDBHelperInstance()
        {
            DbProviderType dbProviderType = DbProviderType.SqlServer;
            string DBProviderType = AppSettingsConfig.GetAppSettingString("DBType");
            string connstr = AppSettingsConfig.GetConnectionString("SqlServerODPConnectionString");
            DbUtility conn = new DbUtility(connstr, dbProviderType);
            return conn;
        }

    }
}
