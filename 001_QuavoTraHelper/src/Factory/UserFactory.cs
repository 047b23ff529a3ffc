using QuavoTra.Helper.DBHelper;
using QuavoTra.Helper.Interface;
using System.Reflection;
using QuavoTra.Helper.Product;

namespace QuavoTra.Helper.Factory
{
    /// <summary>
    /// 工作流 User对象的工厂类
    /// </summary>
    internal class UserFactory
    {
        /// <summary>
        /// 根据配置文件创建 User对象
        /// </summary>
        public static IUser CreateUserInstance()
        {
            // An empty value returns null. The value must be a full type name in QuavoTra.Helper.
            // An unknown name gives null, and a type not implementing IUser throws
            // InvalidCastException.
            string UserInstance = AppSettingsConfig.GetAppSettingString("ProductUser");
            IUser U = null;
            if (UserInstance != "")
            {
                U = (IUser)Assembly.Load("QuavoTra.Helper").CreateInstance(UserInstance);
            }
            return U;
        }
    }
}
