/*
 * Returns HTML table rows describing what happened at one activity of a process instance. It
 * expects ActivityGUID and ProcessInstanceID in the POST form and writes nothing when either one
 * is missing. Start and end activities are summarised from the process instance itself, showing
 * who started or ended it and when. Every other activity lists its tasks, with their states
 * rendered by FlowHelper.
 */
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Business.Manager;
using QuavoTra.Engine.Common;
using QuavoTra.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.SessionState;

namespace QuavoTra.Web.WFDesign.GooFlow0._7
{
    /// <summary>
    /// GetTaskListByActivityGUID 的摘要说明
    /// </summary>
    public class GetTaskListByActivityGUID : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            if (context.Request.Form["ActivityGUID"] != null && context.Request.Form["ProcessInstanceID"] != null)
            {
                FlowHelper flow = new FlowHelper();
                // All activity instances of the process instance are loaded and then filtered in
                // memory. With FirstOrDefault, an activity that ran more than once is represented
                // by the first matching instance in that list, and that instance picks the branch
                // below.
                IList<ActivityInstanceEntity> activitys = flow.GetActivityInstances(int.Parse(context.Request.Form["ProcessInstanceID"]));
                ActivityInstanceEntity activity = activitys.Where(x => x.ActivityGUID == Guid.Parse(context.Request.Form["ActivityGUID"])).FirstOrDefault();
                
                // A null match means the instance never reached this activity, and the reply is a
                // single message row.
                if (activity == null)
                    context.Response.Write("<tr><td class='th'>未运行至该审批步骤</td></tr>");
                else
                {
                    StringBuilder str = new StringBuilder();
                    // Start and end nodes are answered from the process instance record rather
                    // than from tasks, and no header row is written for them.
                    if (activity.ActivityType == (int)ActivityTypeEnum.StartNode || activity.ActivityType == (int)ActivityTypeEnum.EndNode)
                    {
                        ProcessInstanceEntity model = flow.GetProcessInstance(int.Parse(context.Request.Form["ProcessInstanceID"]));
                        if (activity.ActivityType == (int)ActivityTypeEnum.StartNode)
                        {


                            str.Append("<tr><td class='th'>审批步骤ID：</td><td>" + activity.ActivityInstanceID.ToString() + "</td></tr>");
                            str.Append("<tr><td class='th'>提交人：</td><td>" + HttpUtility.HtmlEncode(model.CreatedByUserName) + "</td></tr>");
                            str.Append("<tr><td class='th'>提交时间：</td><td>" + model.CreatedDateTime + "</td></tr>");
                        }
                        else
                        {

                            str.Append("<tr><td class='th'>审批步骤ID：</td><td>" + activity.ActivityInstanceID.ToString() + "</td></tr>");
                            str.Append("<tr><td class='th'>审批办结人：</td><td>" + HttpUtility.HtmlEncode(model.EndedByUserName) + "</td></tr>");
                            str.Append("<tr><td class='th'>审批办结时间：</td><td>" + model.EndedDateTime + "</td></tr>");
                        }
                    }
                    else
                    {

                        // Tasks are sorted ascending by TaskID, and the column header row is
                        // written only on this branch.
                        IList<TaskViewEntity> taskList = flow.GetTasksByActivityGUIDandProcessInstanceID(context.Request.Form["ActivityGUID"].ToString(), int.Parse(context.Request.Form["ProcessInstanceID"])).OrderBy(x => x.TaskID).ToList();
                        str.Append("<tr><th>审批步骤ID</th><th>任务ID</th><th>审批步骤</th><th>提交人</th><th>提交时间</th><th>处理人</th><th>处理时间</th><th>完成时间</th><th>任务状态</th><th>审批步骤状态</th></tr>");
                        foreach (TaskViewEntity te in taskList)
                        {
                            // Names are HTML-encoded, while ids and dates are appended as they
                            // are. The last two cells hold markup returned by FlowHelper's render
                            // methods from the raw state codes.
                            str.Append("<tr><td>" + te.ActivityInstanceID.ToString() + "</td><td>" + te.TaskID.ToString() + "</td><td>" + HttpUtility.HtmlEncode(te.ActivityName) + "</td><td>" + HttpUtility.HtmlEncode(te.TACreatedByUserName) + "</td><td>" + te.TACreatedDateTime + "</td><td>" + HttpUtility.HtmlEncode(te.AssignedToUserName) + "</td><td>" + te.TALastUpdatedDateTime + "</td><td>" + te.TAEndedDateTime + "</td><td>" + flow.TaskStateRender(te.TaskState.ToString(), te.TaskType, te.ActivityState) + "</td><td>" + flow.ActivityStateRender(te.ActivityState.ToString(), te.BackwardType) + "</td></tr>");




                        }

                    }
                    context.Response.Write(str.ToString());
                }


            }

        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
