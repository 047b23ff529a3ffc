using System.Data.Common;
using Dapper;
using System.Data.SqlClient;
namespace QuavoTra.Helper.DBHelper
{
    public class DBFactory
    {
        /// <summary>
        /// Each call builds a new DbUtility from the SqlServerODPConnectionString entry, with the
        /// provider that the DBType setting names (SqlServer where it is absent).
        /// </summary>
        public static DbUtility CreateDBHelperInstance()
        {
            DbProviderType dbProviderType = DbProviderType.SqlServer;
            string dbTypeSetting = AppSettingsConfig.GetAppSettingString("DBType");
            if (!string.IsNullOrEmpty(dbTypeSetting)) dbProviderType = (DbProviderType)System.Enum.Parse(typeof(DbProviderType), dbTypeSetting);
            string connstr = AppSettingsConfig.GetConnectionString("SqlServerODPConnectionString");
            return new DbUtility(connstr, dbProviderType);
        }

    }
}
