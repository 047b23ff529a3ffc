/*
 * Tests FlowHelper's operations for the signed-in user on a process of the Package definition:
 * starting (also from an insert statement), entrusting a task, marking it read, changing the
 * process state, and rendering state codes as text. Each test starts a new instance as user 1 and
 * then switches the login, to show which calls depend on who is signed in.
 */
using System;
using System.Linq;
using Dapper;
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Common;
using QuavoTra.Engine.Data;
using QuavoTra.Helper;
using Xunit;

namespace QuavoTra.Tests
{
    /// <summary>
    /// FlowHelper's calls for the signed-in user, over Data/Helper/Package.xml.
    /// </summary>
    public class FlowHelperTests
    {
        readonly FlowHelper flow = new FlowHelper();

        // A process that user 1 starts; its tasks on Apply, newest first.
        int Start()
        {
            Login.As(1);
            // The app instance id comes from DeveloperHelper, so no business row is needed.
            var result = flow.FlowStartProcess(PackageFlow.P, "Test", new DeveloperHelper().DeveloperGetAppInstanceID());
            Assert.Null(result.Message);
            return result.ProcessInstanceID;
        }

        string Tasks(int id)
        {
            // Each task on Apply is given as its user id, task type and task state, in the order
            // the helper returns them.
            return string.Join(",", flow.GetTasksByActivityGUIDandProcessInstanceID(PackageFlow.A(2), id).Select(t => t.AssignedToUserID + " " + t.TaskType + " " + t.TaskState));
        }

        [Fact]
        public void StartWithInsertSqlStartsForTheInsertedRecord()
        {
            // Over Data/Run/Flow.xml: its records are no numbers of the sequence WFAPP_SQ.
            var process = new Guid("f1000000-0000-0000-0000-000000000000");
            PackageFlow.Register(process, "Run", "Flow");
            Login.As(1);
            // The third argument is an insert statement, and the started instance takes the new
            // row's ID as its app instance id.
            var result = flow.FlowStartProcess(process.ToString(), "Demo", "insert into WF_DEMO_TEST (Title) values ('t')");
            Assert.Null(result.Message);
            using (var s = SessionFactory.CreateSession())
                Assert.Equal(s.Connection.ExecuteScalar<int>("select max(ID) from WF_DEMO_TEST"), flow.GetProcessInstance(result.ProcessInstanceID).AppInstanceID);
        }

        [Fact]
        public void EntrustHandsTheLoginUsersTaskToTheChosenUser()
        {
            int id = Start();
            var task = flow.GetTasksByActivityGUIDandProcessInstanceID(PackageFlow.A(2), id).Single();
            Login.As(2);
            // User 2 does not hold the task, so the entrust changes nothing: the task stays user
            // 1's, with type 1 and state 1.
            flow.FlowEntrust(task, CommonHelper.ZtreeTempGuid + "*3*李四");
            Assert.Equal("1 1 1", Tasks(id));
            Login.As(1);
            // As the holder, user 1 entrusts the task to user 3; the result maps the tree's
            // temporary node to the chosen user.
            Assert.Equal(3, flow.FlowEntrust(task, CommonHelper.ZtreeTempGuid + "*3*李四")[CommonHelper.ZtreeTempGuid].Single().UserID);
            // User 3 gets a new task of type 128 and user 1's task becomes type 256, both still in
            // state 1.
            Assert.Equal("3 128 1,1 256 1", Tasks(id));
        }

        [Fact]
        public void SetTaskReadMarksOnlyTheLoginUsersOwnTask()
        {
            var task = flow.GetTasksByActivityGUIDandProcessInstanceID(PackageFlow.A(2), Start()).Single();
            Login.As(2);
            // Another user's mark returns false and leaves the state at 1.
            Assert.False(flow.FlowSetTaskRead(task, false));
            Assert.Equal(1, flow.GetTaskViewEntity(task.TaskID).TaskState);
            Login.As(1);
            Assert.True(flow.FlowSetTaskRead(task, false));
            // The holder's mark moves the task from state 1 to state 2.
            Assert.Equal(2, flow.GetTaskViewEntity(task.TaskID).TaskState);
        }

        [Fact]
        public void OnlyTheInitiatorChangesTheProcessState()
        {
            int id = Start();
            var process = flow.GetProcessInstance(id);
            Login.As(2);
            Assert.False(flow.UpdateProcessState(id, process, ProcessStateEnum.Suspended, 1));
            // A change by someone other than the initiator is refused, and the state stays 2.
            Assert.Equal(2, flow.GetProcessInstance(id).ProcessState);
            Login.As(1);
            Assert.True(flow.UpdateProcessState(id, process, ProcessStateEnum.Suspended, 1));
            Assert.Equal(5, flow.GetProcessInstance(id).ProcessState);
            // Suspending also sets RecordStatusInvalid to 1 on the task of the last activity
            // instance.
            Assert.Equal(1, flow.GetTasksByActivityInstanceID(flow.GetActivityInstances(id).Last().ActivityInstanceID).Single().RecordStatusInvalid);
        }

        [Fact]
        public void StateRenderersNameTheStates()
        {
            // A code with no name renders as empty text, as 3 does here for both processes and
            // task types.
            Assert.Equal("挂起,", flow.ProcessStateRender("5") + "," + flow.ProcessStateRender("3"));
            Assert.Equal("退回(被退回),完成(被返签)", flow.ActivityStateRender("7", 2) + "," + flow.ActivityStateRender("4", 3));
            // The task renderer appends suffixes chosen by the task type, here 128 and 256.
            Assert.Equal("正常完成(完成)(由他人转交),等待办理(已转交他人)", flow.TaskStateRender("4", 128, 4) + "," + flow.TaskStateRender("1", 256, 1));
            Assert.Equal("已转交至他人,", flow.TaskTypeRender("256") + "," + flow.TaskTypeRender("3"));
        }
    }
}
