/*
 * Exposes user and task lookups as static methods by forwarding each call to an implementation
 * obtained from a factory. GetUserMethod holds one IUser from UserFactory and GetTaskMethod holds
 * one ITask from WFTaskFactory. Each lives in a static field set when its class is initialized, so
 * every caller in the application domain shares the same instance. No method adds logic of its
 * own; results come straight from those implementations.
 */
using System.Collections.Generic;
using System.Web;
using System.Collections;
using QuavoTra.Engine.Core;
using QuavoTra.Engine.Common;
using QuavoTra.Engine.Service;
using QuavoTra.Engine.Utility;
using QuavoTra.Engine.Xpdl;
using QuavoTra.Engine.Data;
using QuavoTra.Engine.Business.Entity;
using DapperExtensions;
using QuavoTra.Helper.Entity;
using QuavoTra.Helper.Interface;
using QuavoTra.Helper.Factory;
// 描    述:  获取用户信息，获取任务信息
namespace QuavoTra.Helper
{
    public class GetUserAndTaskMethod
    {
        #region 待办任务获取
        public class GetUserMethod
        {
            /// <summary>
            /// 当前登录用户
            /// </summary>
            private static IUser mesuserhelper = UserFactory.CreateUserInstance();

            /// <summary>
            /// 得到当前登录用户
            /// </summary>
            /// <returns></returns>
            public static Performer GetCurrentLoginUser()
            {

                return mesuserhelper.GetCurrentLoginUser();
            }
            /// <summary>
            /// 得到所有角色
            /// </summary>
            /// <returns></returns>
            public static List<RoleModel> GetAllRoles()
            {
                return mesuserhelper.GetAllRoles();
            }
            /// <summary>
            /// 得到所有用户
            /// </summary>
            /// <returns></returns>
            public static PerformerList GetAllUsers()
            {
                return mesuserhelper.GetAllUsers();
            }
            /// <summary>
            /// 根据角色ID列表 获取用户列表
            /// </summary>
            /// <param name="roleList"></param>
            /// <returns></returns>
            public static PerformerList GetUserListByRoleIDList(IList<string> roleList)
            { 
                return mesuserhelper.GetUserListByRoleIDList(roleList);
            }
        }
        public class GetTaskMethod
        {
            /// <summary>
            /// 获取用户任务接口
            /// </summary>
            private static ITask mestaskhelper = WFTaskFactory.CreateTaskInstance();


            /// <summary>
            /// start and limit are passed through unchanged for paging. Count is passed by ref so
            /// the task implementation can write a value back into the caller's variable.
            /// </summary>
            public static List<TaskViewEntity> GetvwWfActivityInstanceTasksByPage(TasksType TT, int start, int limit, ref int Count,string ProcessGUID)
            {

                return mestaskhelper.GetvwWfActivityInstanceTasksByPage(TT, start, limit, ref Count,ProcessGUID);
            }
        }
        #endregion
    }
}
