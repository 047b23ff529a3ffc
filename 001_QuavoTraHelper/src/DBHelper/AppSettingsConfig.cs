/*
 * Reads named values from the application's configuration file through ConfigurationManager: plain
 * settings from appSettings and connection strings from connectionStrings. Both methods are static
 * and keep no state, so each call reads the configuration again.
 */
using System;
using System.Configuration;

namespace QuavoTra.Helper.DBHelper
{
    public class AppSettingsConfig
    {

        /// <summary>
        /// 获取AppSettings中的相应节点的值
        /// </summary>
        /// <param name="key">节点名称</param>
        /// <returns>返回节点名称对应的值</returns>
        public static string GetAppSettingString(string key)
        {

            try
            {
                // A key absent from appSettings yields null from this indexer.
                return ConfigurationManager.AppSettings[key];
            }
            catch (NullReferenceException)
            {
                throw new Exception(string.Format("GetAppSettingString 配置文件中没有相应的节点存在！节点名称:{0}", key));

            }


        }
        /// <summary>
        /// 获取ConnectionStrings中相应节点的值
        /// </summary>
        /// <param name="key">节点名称</param>
        /// <returns>返回节点名称对应的值</returns>
        public static string GetConnectionString(string key)
        {
            try
            {
                // A missing name makes the indexer return null, so reading ConnectionString throws
                // and the catch rethrows with the key in the message.
                return ConfigurationManager.ConnectionStrings[key].ConnectionString;
            }
            catch (NullReferenceException)
            {
                throw new Exception(string.Format("GetConnectionString 配置文件中没有相应的节点存在！节点名称:{0}", key));

            }
        }
    }
}
