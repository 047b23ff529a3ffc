/*
 * Drives WorkflowService end to end against the database. Each test starts a fresh record of one
 * of three definitions, then runs, withdraws, sends back, reverses or entrusts its tasks, and
 * checks the stored tasks, activity instances and transition instances through
 * ProcessInstanceRelated. The static constructor registers the definitions before Service is first
 * used. A turns a definition GUID and a number into an activity GUID, and Task finds the open task
 * that a performer must hold before Run can move it. Record IDs come from an interlocked counter,
 * so no two starts share a record, including the concurrent ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Business.Manager;
using QuavoTra.Engine.Common;
using QuavoTra.Engine.Core.Result;
using QuavoTra.Engine.Data;
using QuavoTra.Engine.Service;
using QuavoTra.Helper;
using QuavoTra.Helper.Entity;
using Xunit;

namespace QuavoTra.Tests
{
    /// <summary>
    /// Running processes over the definitions in Data/Run: Flow (Apply, Check, Approve), Route
    /// (conditions, XOR and OR gateways) and Parallel (AND split and join, plug-in, countersigns).
    /// </summary>
    public class WorkflowServiceTests
    {
        public class Plugin
        {
            /// <summary>
            /// Counts Invoke calls across all tests. The join test reads it before and after and
            /// expects exactly one more once both branches have arrived.
            /// </summary>
            public static int Calls;
            public void Invoke(WfAppRunner runner) { Calls++; }
        }

        /// <summary>
        /// The first 24 characters of each GUID are the prefix that A gives to that definition's
        /// activities, so A(Flow, 3) is f1000000-0000-0000-0000-000000000003.
        /// </summary>
        static readonly Guid Flow = new Guid("f1000000-0000-0000-0000-000000000000"), Route = new Guid("f2000000-0000-0000-0000-000000000000"), Parallel = new Guid("f3000000-0000-0000-0000-000000000000");
        static readonly Performer Ann = new Performer(1, "Ann"), Bob = new Performer(2, "Bob"), Cid = new Performer(3, "Cid");
        static readonly WorkflowService Service = new WorkflowService();
        /// <summary>
        /// It starts at a random point so that records left from earlier runs against the same
        /// database are unlikely to be reused, because starting a record whose process already runs
        /// fails.
        /// </summary>
        static int lastApp = new Random().Next(1000, 1000000);

        /// <summary>
        /// Registers each definition only when its GUID is missing. Each points at the file named
        /// after it in Run and has PageUrl "3", which its tasks then report.
        /// </summary>
        static WorkflowServiceTests()
        {
            var manager = new ProcessManager();
            foreach (var p in new[] { Tuple.Create(Flow, "Flow"), Tuple.Create(Route, "Route"), Tuple.Create(Parallel, "Parallel") })
                if (manager.GetById(p.Item1) == null)
                    manager.Insert(new ProcessEntity { ProcessGUID = p.Item1, ProcessName = p.Item2, PageUrl = "3", XmlFilePath = "Run", XmlFileName = p.Item2 + ".xml", CreatedDateTime = DateTime.Now, LastUpdatedDateTime = DateTime.Now });
        }

        // Activity n of a test definition.
        static Guid A(Guid process, int n) { return new Guid(process.ToString().Substring(0, 24) + n.ToString("D12")); }

        static WfAppRunner Runner(Guid process, int app, Performer user, int taskID = 0)
        {
            // TaskID 0 is the default for starting, when no task exists yet.
            return new WfAppRunner { AppName = "Test", AppInstanceID = app, ProcessGUID = process, UserID = user.UserID, UserName = user.UserName, TaskID = taskID };
        }

        static int Start(Guid process, Performer user)
        {
            // Interlocked keeps the counter unique when the concurrency test starts records from
            // several threads.
            int app = Interlocked.Increment(ref lastApp);
            // A null Message is how success is checked throughout, since failures carry text.
            Assert.Null(Service.StartProcess(Runner(process, app, user)).Message);
            return app;
        }

        static T Read<T>(Func<ProcessInstanceRelated, IDbSession, T> read)
        {
            // The session is disposed when read returns, so read must return loaded results such
            // as lists.
            using (var session = SessionFactory.CreateSession()) return read(new ProcessInstanceRelated(), session);
        }

        static List<TaskViewEntity> Tasks(Guid process, int app) { return Read((r, s) => r.GetTaskViewEntityList(app, process, s)); }

        /// <summary>
        /// First throws when the record has no process instance.
        /// </summary>
        static ProcessInstanceEntity Process(Guid process, int app) { return Read((r, s) => r.GetProcessInstanceByAppInstanceIDAndProcessGUID(app, process, s).First()); }

        // The user's open task in the record's process, or null.
        static TaskViewEntity Task(Guid process, int app, Performer user)
        {
            // An open task has task state at most 2 on an activity not yet completed. TaskType 256
            // is excluded because EntrustTask leaves that type on the original assignee's task.
            return Tasks(process, app).FirstOrDefault(t => t.AssignedToUserID == user.UserID && t.TaskState <= 2 && t.IsActivityCompleted == 0 && t.TaskType != 256);
        }

        static Dictionary<Guid, PerformerList> Next(Guid activity, params Performer[] performers)
        {
            var list = new PerformerList();
            list.AddRange(performers);
            // Holds one activity with its performers; for an AND split, several of these are
            // merged into one dictionary.
            return new Dictionary<Guid, PerformerList> { { activity, list } };
        }

        // The user runs their open task on to activity n with the given performers.
        static WfRunAppResult Run(Guid process, int app, Performer user, int n, params Performer[] performers)
        {
            // Throws NullReferenceException if the user holds no open task, so callers must run
            // the steps in an order the definition allows.
            var runner = Runner(process, app, user, Task(process, app, user).TaskID);
            runner.NextActivityPerformers = Next(A(process, n), performers);
            return Service.RunProcessApp(runner);
        }

        static string Tree(Guid process, int from, string values)
        {
            // "Price=500,Level=3" becomes Price mapped to 500 and Level to 3. A null string passes
            // no conditions, and a repeated key makes ToDictionary throw.
            var conditions = values == null ? null : values.Split(',').Select(v => v.Split('=')).ToDictionary(v => v[0], v => v[1]);
            // Returns the Text of each next node joined with commas, or an empty string when none
            // qualifies.
            return string.Join(",", Service.GetNextActivityTree(process, A(process, from), conditions).Select(n => n.Text));
        }

        [Fact]
        public void StartPassesTheStartNodeAndWaitsAtTheFirstActivityWithATaskForTheRunner()
        {
            int app = Start(Flow, Ann);
            var task = Assert.Single(Tasks(Flow, app));
            // The first activity is the one after the start node, which is activity 2 of Flow.
            Assert.Equal(Service.GetFirstActivity(Flow).ActivityGUID, task.ActivityGUID);
            Assert.Equal(new object[] { A(Flow, 2), Ann.UserID, 1, 1, 4, 2, "Flow", "3" },
                new object[] { task.ActivityGUID, task.AssignedToUserID, (int)task.TaskState, (int)task.ActivityState, (int)task.ActivityType, (int)task.ProcessState, task.ProcessName, task.PageUrl });
            var activities = Read((r, s) => r.GetActivityInstances(task.ProcessInstanceID, s));
            Assert.Equal("Start 4,Apply 1", string.Join(",", activities.Select(a => a.ActivityName + " " + a.ActivityState)));
            var move = Assert.Single(Read((r, s) => r.GetTransitionInstanceList(task.ProcessInstanceID, s)));
            Assert.Equal(A(Flow, 2), move.ToActivityGUID);
            // A record whose process runs, or an unknown process, fails in Message.
            Assert.Equal(WfExecutedStatus.Error, Service.StartProcess(Runner(Flow, app, Ann)).Status);
            Assert.NotEmpty(Service.StartProcess(Runner(Guid.NewGuid(), app, Ann)).Message);
        }

        [Fact]
        public void RunMovesToTheNamedActivitiesAndTheEndNodeCompletesTheProcess()
        {
            int app = Start(Flow, Ann);
            // Ann's task at 2 moves to activity 3 for Bob, and the result echoes the performers
            // for each activity.
            var result = Run(Flow, app, Ann, 3, Bob);
            Assert.Equal(WfExecutedStatus.Success, result.Status);
            Assert.Equal(Bob.UserID, result.NextActivityPerformers[A(Flow, 3)].Single().UserID);
            Assert.Equal(A(Flow, 3), Task(Flow, app, Bob).ActivityGUID);
            Assert.Null(Run(Flow, app, Bob, 5, Cid).Message);
            // Activity 4 is the end node, and reaching it sets process state 4 and sets
            // EndedByUserID to the runner.
            Assert.Null(Run(Flow, app, Cid, 4, Cid).Message);
            var process = Process(Flow, app);
            Assert.Equal(new object[] { 4, Cid.UserID }, new object[] { (int)process.ProcessState, process.EndedByUserID });
            var moves = Read((r, s) => r.GetTransitionInstanceList(process.ProcessInstanceID, s));
            // The four forward moves are start to 2, 2 to 3, 3 to 5 and 5 to the end node 4.
            Assert.Equal(4, moves.Count(m => m.TransitionType == (byte)TransitionTypeEnum.Forward && m.FlyingType == 0));
        }

        [Fact]
        public void OnlyTheRunnersOwnOpenTaskRuns()
        {
            int app = Start(Flow, Ann);
            int taskID = Task(Flow, app, Ann).TaskID;
            var runner = Runner(Flow, app, Cid, taskID);
            runner.NextActivityPerformers = Next(A(Flow, 3), Bob);
            // The task belongs to Ann, so Cid's run errors and no task is added.
            Assert.Equal(WfExecutedStatus.Error, Service.RunProcessApp(runner).Status);
            Assert.Single(Tasks(Flow, app));
            Assert.Null(Run(Flow, app, Ann, 3, Bob).Message);
            runner.UserID = Ann.UserID;
            // Ann's task fails a second time because it has already been run.
            Assert.NotNull(Service.RunProcessApp(runner).Message);
            // Naming no activity the step reaches moves nothing.
            runner = Runner(Flow, app, Bob, Task(Flow, app, Bob).TaskID);
            runner.NextActivityPerformers = Next(A(Flow, 2), Ann);
            Assert.NotNull(Service.RunProcessApp(runner).Message);
            Assert.Equal(A(Flow, 3), Task(Flow, app, Bob).ActivityGUID);
        }

        [Fact]
        public void NextActivitiesFollowTheTransitionsWhoseConditionHolds()
        {
            Assert.Equal("Big", Tree(Route, 2, "Price=10001"));
            // Without conditions, the same branch is chosen as for Price=10001.
            Assert.Equal("Big", Tree(Route, 2, null));
            // XOR: the first that holds by priority; OR: each that holds (text compares as text).
            Assert.Equal("Right", Tree(Route, 2, "Price=500,Level=3"));
            Assert.Equal("Left", Tree(Route, 3, "Kind=a,Level=3"));
            Assert.Equal("Left,Right", Tree(Route, 3, "Kind=a,Level=9"));
            // Neither way out holds here, because Kind is missing and Level 3 fails Right, which
            // Level 9 passes.
            Assert.Equal("", Tree(Route, 3, "Level=3"));
            // Asking by task uses the task's process and activity, and each node also lists its
            // role IDs and users.
            var left = Assert.Single(Service.GetNextActivityTreeByTask(new TaskViewEntity { ProcessGUID = Route, ActivityGUID = A(Route, 3) }, new Dictionary<string, string> { { "Kind", "a" }, { "Level", "1" } }));
            Assert.Equal(new object[] { ActivityTypeEnum.TaskNode, "3", Cid.UserID }, new object[] { left.ActivityType, left.Roles.Single(), left.Users.Single().UserID });
            // AND: every way out, with or without conditions.
            Assert.Equal("Left,Right", Tree(Parallel, 2, null));
        }

        [Fact]
        public void AnAndJoinWaitsForItsSecondBranchThenThePluginRunsAndCountersignsComplete()
        {
            int app = Start(Parallel, Ann);
            var runner = Runner(Parallel, app, Ann, Task(Parallel, app, Ann).TaskID);
            // Both branches of the AND split get their performers at once: activity 4 for Bob and
            // activity 5 for Cid.
            runner.NextActivityPerformers = Next(A(Parallel, 4), Bob).Concat(Next(A(Parallel, 5), Cid)).ToDictionary(p => p.Key, p => p.Value);
            Assert.Equal(2, Service.RunProcessApp(runner).NextActivityPerformers.Count);
            int calls = Plugin.Calls;
            Assert.Null(Run(Parallel, app, Bob, 8, Ann, Bob).Message);
            // After Bob's branch reaches the join at 8, Ann has no task yet, because the join
            // waits for Cid's branch.
            Assert.Null(Task(Parallel, app, Ann));
            Assert.Null(Run(Parallel, app, Cid, 8, Ann, Bob).Message);
            // Only the second arrival passes the join, so the plug-in runs once.
            Assert.Equal(calls + 1, Plugin.Calls);
            Assert.Equal(2, Tasks(Parallel, app).Count(t => t.ActivityGUID == A(Parallel, 8)));
            // Half of "Together" done completes it, and Bob's task there is one handled by another;
            // "In turn" gives its performers tasks one by one.
            Assert.Null(Run(Parallel, app, Ann, 9, Bob, Cid).Message);
            Assert.Equal(A(Parallel, 8), new DisplayHelper().GetTasksByTasksType(Tasks(Parallel, app), TasksType.MyTaskOther, Bob.UserID).Single().ActivityGUID);
            // Bob, first in turn, gets the task at 9, and Cid's task comes only after Bob runs
            // his.
            Assert.Equal(A(Parallel, 9), Task(Parallel, app, Bob).ActivityGUID);
            Assert.Null(Task(Parallel, app, Cid));
            Assert.Null(Run(Parallel, app, Bob, 10, Bob).Message);
            // Process state stays 2 after Bob's turn, and only Cid's run to 10 moves it to 4.
            Assert.Equal(2, Process(Parallel, app).ProcessState);
            Assert.Null(Run(Parallel, app, Cid, 10, Cid).Message);
            Assert.Equal(4, Process(Parallel, app).ProcessState);
        }

        [Fact]
        public void ProcessesStartedAtTheSameMomentEachStart()
        {
            // The barrier releases all four threads together so that the StartProcess calls
            // overlap, each using its own record ID.
            var barrier = new Barrier(4);
            var starts = Enumerable.Range(0, 4).Select(i => Interlocked.Increment(ref lastApp)).Select(app => System.Threading.Tasks.Task.Run(() =>
            {
                barrier.SignalAndWait();
                return Service.StartProcess(Runner(Flow, app, Ann)).Message;
            })).ToArray();
            // Result waits for each task, and every start must succeed.
            Assert.All(starts, start => Assert.Null(start.Result));
        }

        [Fact]
        public void WithdrawReopensTheRunnersActivityUntilTheNextStepIsHandled()
        {
            int app = Start(Flow, Ann);
            int done = Task(Flow, app, Ann).TaskID;
            Run(Flow, app, Ann, 3, Bob);
            // Withdraw is keyed by the task Ann ran, so Bob passing that task fails.
            Assert.NotNull(Service.WithdrawProcess(Runner(Flow, app, Bob, done), false).Message);
            var result = Service.WithdrawProcess(Runner(Flow, app, Ann, done), false);
            Assert.Null(result.Message);
            Assert.Equal(Ann.UserID, result.NextActivityPerformers[A(Flow, 2)].Single().UserID);
            var bob = Tasks(Flow, app).Single(t => t.AssignedToUserID == Bob.UserID);
            // Bob's task at 3 is left with task state 8 and activity state 6.
            Assert.Equal(new[] { 8, 6 }, new[] { (int)bob.TaskState, (int)bob.ActivityState });
            var ann = Task(Flow, app, Ann);
            Assert.Equal(new object[] { A(Flow, 2), 1 }, new object[] { ann.ActivityGUID, ann.BackwardType });
            var back = Read((r, s) => r.GetTransitionInstanceList(ann.ProcessInstanceID, s)).Last();
            // The withdrawal is stored as a backward transition from 3 to Ann's new activity
            // instance.
            Assert.Equal(new object[] { (byte)TransitionTypeEnum.Backward, A(Flow, 3), ann.ActivityInstanceID }, new object[] { back.TransitionType, back.FromActivityGUID, back.ToActivityInstanceID });
            // Once Bob has handled the step, Ann can no longer withdraw it.
            done = ann.TaskID;
            Run(Flow, app, Ann, 3, Bob);
            Run(Flow, app, Bob, 5, Cid);
            Assert.NotNull(Service.WithdrawProcess(Runner(Flow, app, Ann, done), false).Message);
            Assert.Equal(A(Flow, 5), Task(Flow, app, Cid).ActivityGUID);
        }

        [Fact]
        public void SendBackReopensThePreviousActivityForThoseWhoHandledIt()
        {
            int app = Start(Flow, Ann);
            Run(Flow, app, Ann, 3, Bob);
            Run(Flow, app, Bob, 5, Cid);
            var result = Service.SendBackProcess(Runner(Flow, app, Cid, Task(Flow, app, Cid).TaskID));
            Assert.Null(result.Message);
            // The result names the performer who handled activity 3 before.
            Assert.Equal(Bob.UserID, result.NextActivityPerformers[A(Flow, 3)].Single().UserID);
            var cid = Tasks(Flow, app).Single(t => t.AssignedToUserID == Cid.UserID);
            Assert.Equal(new[] { 16, 7 }, new[] { (int)cid.TaskState, (int)cid.ActivityState });
            var bob = Task(Flow, app, Bob);
            // Bob's new task at activity 3 carries BackwardType 2.
            Assert.Equal(new object[] { A(Flow, 3), 2 }, new object[] { bob.ActivityGUID, bob.BackwardType });
            // The reopened activity goes back along its first visit; before the first activity is only the start node.
            Assert.Null(Service.SendBackProcess(Runner(Flow, app, Bob, bob.TaskID)).Message);
            Assert.Equal(A(Flow, 2), Task(Flow, app, Ann).ActivityGUID);
            Assert.NotNull(Service.SendBackProcess(Runner(Flow, app, Ann, Task(Flow, app, Ann).TaskID)).Message);
        }

        [Fact]
        public void ReverseRunsACompletedProcessAgainAtItsLastTaskActivity()
        {
            int app = Start(Flow, Ann);
            Run(Flow, app, Ann, 3, Bob);
            Run(Flow, app, Bob, 5, Cid);
            // Reverse fails while the process is still running.
            Assert.NotNull(Service.ReverseProcess(Runner(Flow, app, Cid)).Message);
            Run(Flow, app, Cid, 4, Cid);
            // Bob, who did not end the process, fails to reverse it, and Cid, who did, succeeds.
            Assert.NotNull(Service.ReverseProcess(Runner(Flow, app, Bob)).Message);
            Assert.Null(Service.ReverseProcess(Runner(Flow, app, Cid)).Message);
            var process = Process(Flow, app);
            // Reversing clears EndedByUserID and puts the process state back to 2.
            Assert.Equal(new object[] { 2, null }, new object[] { (int)process.ProcessState, process.EndedByUserID });
            var cid = Task(Flow, app, Cid);
            // The task reopens at 5, the last task activity before the end node 4, with
            // BackwardType 3.
            Assert.Equal(new object[] { A(Flow, 5), 3 }, new object[] { cid.ActivityGUID, cid.BackwardType });
        }

        [Fact]
        public void EntrustHandsTheTaskToAnotherUser()
        {
            int app = Start(Flow, Ann);
            var entrusted = new TaskEntrustedEntity { TaskID = Task(Flow, app, Ann).TaskID, RunnerID = Ann.UserID, RunnerName = Ann.UserName, EntrustToUserID = Cid.UserID, EntrustToUserName = Cid.UserName };
            Assert.True(Service.EntrustTask(entrusted));
            Assert.Equal(256, Service.GetTaskView(entrusted.TaskID).TaskType);
            Assert.Null(Task(Flow, app, Ann));
            // Cid gets a new task with TaskType 128 and task state 1.
            Assert.Equal(new[] { 128, 1 }, new[] { (int)Task(Flow, app, Cid).TaskType, (int)Task(Flow, app, Cid).TaskState });
            // Entrusting the same task again returns false.
            Assert.False(Service.EntrustTask(entrusted));
            Assert.Null(Run(Flow, app, Cid, 3, Bob).Message);
        }

        [Fact]
        public void ReadStateInitiatorAndButtonsOfATask()
        {
            int app = Start(Flow, Ann);
            var task = Task(Flow, app, Ann);
            // GetTaskOfMine finds the task by activity instance and user, and another user gets
            // null.
            Assert.Equal(task.TaskID, Read((r, s) => Service.GetTaskOfMine(task.ActivityInstanceID, Ann.UserID, 0, s)).TaskID);
            Assert.Null(Read((r, s) => Service.GetTaskOfMine(task.ActivityInstanceID, Bob.UserID, 0, s)));
            Service.SetTaskRead(Runner(Flow, app, Ann, task.TaskID));
            // SetTaskRead moves the task state from 1 to 2.
            Assert.Equal(2, Service.GetTaskView(task.TaskID).TaskState);
            Assert.Null(Service.GetTaskView(-1));
            Assert.Equal(Ann.UserID, Service.GetProcessInitiator(task.ProcessInstanceID).UserID);
            var buttons = Service.GetButtonControl(task);
            // Prints the flags in the order Run, RunStratight, Withdraw, SentBack, Reverse,
            // Entrust for a task at activity 2.
            Assert.Equal("1 0 1 0 1 1", string.Join(" ", buttons.Run, buttons.RunStratight, buttons.Withdraw, buttons.SentBack, buttons.Reverse, buttons.Entrust));
            Assert.Equal(0, Service.GetButtonControl(new TaskViewEntity { ProcessGUID = Flow, ActivityGUID = A(Flow, 3) }).Run);
            // A suspended process keeps its tasks but runs no further.
            Assert.True(Service.UpdateProcessState(task.ProcessInstanceID, Runner(Flow, app, Ann), ProcessStateEnum.Suspended, 1));
            // Suspending gives the task view process state 5 and RecordStatusInvalid 1.
            Assert.Equal(new[] { 5, 1 }, new[] { (int)Service.GetTaskView(task.TaskID).ProcessState, (int)Service.GetTaskView(task.TaskID).RecordStatusInvalid });
            Assert.NotNull(Run(Flow, app, Ann, 3, Bob).Message);
            // An unknown process instance ID returns false.
            Assert.False(Service.UpdateProcessState(-1, Runner(Flow, app, Ann), ProcessStateEnum.Running, 0));
        }
    }
}
