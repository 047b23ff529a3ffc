/*
 * Supplies branch-decision parameters as JSON text. A method tagged with the nested
 * ConditionAttribute names an activity node by its GUID string and returns a serialized dictionary
 * of condition values.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Web.SessionState;
using QuavoTra.Helper;
using QuavoTra.Helper.Entity;
using DapperExtensions;
using System.Web.Script.Serialization;
using QuavoTra.Helper.Service;
using QuavoTra.Engine.Data;
using QuavoTra.Engine.Core;
using QuavoTra.Engine.Business.Entity;

namespace QuavoTra.Helper
{
    public class FunctionCondition : IFunctionCondition
    {
        /// <summary>
        /// 条件示例：返回流程分支判断所用的参数
        /// </summary>
        /// <param name="taskviewentity">一个泛型所表示的实体</param>
        /// <returns>json格式的条件参数</returns>
        [Condition(ActivityGUID = "c9b60fbf-de54-4c6d-b45d-2a29443232e0")]
        public string GetConditionExample(TaskViewEntity taskviewentity)
        {
            int AppInstanceID = taskviewentity.AppInstanceID;
            // 返回一个json格式，键值为price,价格为10001w，价格大于10000执行B分支，否则执行C分支
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            // The example returns a fixed value whatever the task is. JavaScriptSerializer turns
            // the dictionary into a JSON object with key Price and string value 10001, so the
            // number arrives as a JSON string, not a number.
            Dictionary<string, string> conditions = new Dictionary<string, string>();
            conditions.Add("Price", "10001");

            return serializer.Serialize(conditions);
        }


        public void IDN()
        { 
        }

        /// <summary>
        /// 条件方法所对应的流程节点
        /// </summary>
        public class ConditionAttribute : Attribute
        {
            /// <summary>
            /// 节点模型ID
            /// </summary>
            public string ActivityGUID { get; set; }
        }
    }
}
