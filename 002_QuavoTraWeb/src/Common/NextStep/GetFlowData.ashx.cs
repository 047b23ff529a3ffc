/*
 * Answers a form post with a JSON object that says which workflow buttons a task allows, along
 * with the task's process and activity state. The request must carry TasksType, or nothing is
 * written. A non-zero TaskID loads the task view through FlowHelper, and the button flags are
 * derived from that view. Every field falls back to 0 when no task was loaded, so the client
 * always receives the same twelve keys.
 */
using System.Web;
using QuavoTra.Helper;
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Common;

namespace QuavoTra.Web.Common.NextStep
{
    /// <summary>
    /// GetFlowData 的摘要说明
    /// </summary>
    public class GetFlowData : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";

            // TasksType only gates this branch and its value is not read. TaskID must then be
            // present and numeric, because int.Parse throws on null or non-numeric text.
            if (HttpContext.Current.Request.Form["TasksType"] != null)
            {
                int TaskID = int.Parse(HttpContext.Current.Request.Form["TaskID"]);

                FlowHelper flowhelper = new FlowHelper();
                TaskViewEntity TaskViewEntity = null;
                ButtonControl BtnControl = null;
                // TaskID 0 skips both lookups, so both objects stay null and every value below
                // becomes 0.
                if (TaskID != 0)
                {
                    TaskViewEntity = flowhelper.GetTaskViewEntity(TaskID);
                    BtnControl = flowhelper.GetButtonControl(TaskViewEntity);
                }
                int Run = BtnControl == null ? 0 : BtnControl.Run;
                int RunStratight = BtnControl == null ? 0 : BtnControl.RunStratight;
                int Withdraw = BtnControl == null ? 0 : BtnControl.Withdraw;
                int SentBack = BtnControl == null ? 0 : BtnControl.SentBack;
                int Reverse = BtnControl == null ? 0 : BtnControl.Reverse;
                int Entrust = BtnControl == null ? 0 : BtnControl.Entrust;
                int ProcessState = TaskViewEntity == null ? 0 : TaskViewEntity.ProcessState;
                int ActivityState = TaskViewEntity == null ? 0 : TaskViewEntity.ActivityState;
                int ActivityType = TaskViewEntity == null ? 0 : TaskViewEntity.ActivityType;
                int IsActivityCompleted = TaskViewEntity == null ? 0 : TaskViewEntity.IsActivityCompleted;

                int TaskType = TaskViewEntity == null ? 0 : TaskViewEntity.TaskType;
                // The returned ID comes from the loaded entity rather than from the request, so it
                // is 0 whenever no task was loaded.
                int TaskID_r = TaskViewEntity == null ? 0 : TaskViewEntity.TaskID;


                var obj = new
                {
                    Run = Run,
                    RunStratight = RunStratight,
                    Withdraw = Withdraw,
                    SentBack = SentBack,
                    Reverse = Reverse,
                    Entrust = Entrust,
                    ProcessState = ProcessState,
                    ActivityState = ActivityState,
                    ActivityType = ActivityType,
                    IsActivityCompleted = IsActivityCompleted,
                    TaskType = TaskType,
                    TaskID = TaskID_r
                };

                context.Response.Write(QuavoTra.Helper.CommonHelper.ObjectToJson(obj));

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
