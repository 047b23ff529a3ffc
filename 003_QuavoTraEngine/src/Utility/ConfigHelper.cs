using QuavoTra.Engine.Data;
using System.Configuration;
using System.Linq;

namespace QuavoTra.Engine.Utility
{
    /// <summary>
    /// The engine's settings (appSettings) and the database's own forms that depend on them.
    /// </summary>
    public static class ConfigHelper
    {
        public static string GetAppSettingString(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        /// <summary>
        /// The prefix of a named SQL parameter (setting ParameterPrefix, "@" where absent).
        /// </summary>
        public static string ParameterPrefix
        {
            get { return GetAppSettingString("ParameterPrefix") ?? "@"; }
        }

        /// <summary>
        /// The next value of a database sequence, asked in the form of the database that the
        /// DBType setting names (SqlServer where absent).
        /// </summary>
        public static int GetSQ(Repository repository, string sequenceName)
        {
            string sql;
            switch (GetAppSettingString("DBType") ?? "SqlServer")
            {
                case "PostgreSql":
                    sql = "select nextval('" + sequenceName + "')";
                    break;
                case "Oracle":
                case "ODOracle":
                case "SysOracle":
                    sql = "select " + sequenceName + ".nextval from dual";
                    break;
                default:
                    sql = "select next value for " + sequenceName;
                    break;
            }
            return repository.Query<int>(sql).First();
        }
    }
}
