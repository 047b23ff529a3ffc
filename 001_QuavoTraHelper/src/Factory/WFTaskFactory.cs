using QuavoTra.Helper.DBHelper;
using QuavoTra.Helper.Interface;
using System.Reflection;
using QuavoTra.Helper.Product;

namespace QuavoTra.Helper.Factory
{
    /// <summary>
    /// 工作流 Task对象的工厂类
    /// </summary>
    internal class WFTaskFactory
    {
        /// <summary>
        /// 根据配置文件创建 Task对象
        /// </summary>
        public static ITask CreateTaskInstance()
        {
            // An empty value returns null without loading. The value must be a full type name in
            // QuavoTra.Helper. An unknown name gives null from CreateInstance, and a type not
            // derived from ITask throws InvalidCastException.
            string TaskInstance = AppSettingsConfig.GetAppSettingString("ProductTask");
            ITask T = null;
            if (TaskInstance != "")
            {
                T = (ITask)Assembly.Load("QuavoTra.Helper").CreateInstance(TaskInstance);
            }
            return T;
        }
    }
}
