using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Business.Manager;
using QuavoTra.Engine.Common;
using QuavoTra.Engine.Core.Result;
using QuavoTra.Engine.Data;
using QuavoTra.Engine.Utility;
using QuavoTra.Engine.Xpdl;
using QuavoTra.Engine.Xpdl.Node;

namespace QuavoTra.Engine.Service
{
    /// <summary>
    /// Starts and moves process instances along their definitions. Each action runs in one session:
    /// a failure rolls it back and comes back in the result's Message.
    /// </summary>
    public class WorkflowService
    {
        private readonly Repository repository = RepositoryFactory.CreateRepository();
        private readonly ProcessInstanceRelated related = new ProcessInstanceRelated();

        // What one action works on, and what it opened.
        private class Step
        {
            public IDbSession Session;
            public WfAppRunner Runner;
            public ProcessInstanceEntity Process;
            public ProcessModel Model;
            public DateTime Now = DateTime.Now;
            public IDictionary<Guid, PerformerList> Performers;
            public IDictionary<Guid, PerformerList> Opened = new Dictionary<Guid, PerformerList>();
            public bool Moved;
        }

        #region Actions

        /// <summary>
        /// Creates a running instance and passes its start node: the process waits at its first
        /// activity with one task for the runner.
        /// </summary>
        public WfStartedResult StartProcess(WfAppRunner runner)
        {
            var result = new WfStartedResult();
            return Execute(result, runner, s =>
            {
                if (related.GetProcessInstanceByAppInstanceIDAndProcessGUID(runner.AppInstanceID, runner.ProcessGUID, s.Session).Any(p => p.ProcessState == (short)ProcessStateEnum.Running))
                    return "该业务的流程已在运行中！";
                s.Model = new ProcessModel(runner.ProcessGUID);
                var start = s.Model.GetStartActivity();
                var first = Next(s.Model, start, runner.Conditions).FirstOrDefault();
                if (first == null) return "流程定义中开始节点之后没有活动！";
                s.Process = new ProcessInstanceEntity
                {
                    ProcessGUID = runner.ProcessGUID, ProcessName = new ProcessManager().GetById(runner.ProcessGUID).ProcessName, AppName = runner.AppName,
                    AppInstanceID = runner.AppInstanceID, ProcessState = (short)ProcessStateEnum.Running,
                    CreatedByUserID = runner.UserID, CreatedByUserName = runner.UserName, CreatedDateTime = s.Now
                };
                Insert(s, s.Process);
                var startInstance = Open(s, start, null);
                Close(s, startInstance, ActivityStateEnum.Completed);
                s.Performers = new Dictionary<Guid, PerformerList> { { first.ActivityGUID, new PerformerList { new Performer(runner.UserID, runner.UserName) } } };
                Forward(s, start, startInstance);
                result.ProcessInstanceID = s.Process.ProcessInstanceID;
                return null;
            });
        }

        /// <summary>
        /// Completes the runner's open task. Once its activity is complete, the process moves on to
        /// the activities named in runner.NextActivityPerformers.
        /// </summary>
        public WfRunAppResult RunProcessApp(WfAppRunner runner)
        {
            return Execute(new WfRunAppResult(), runner, s =>
            {
                var task = Get<TaskEntity>(s, runner.TaskID);
                var instance = Own(s, task);
                if (instance == null) return "只能办理本人待办的任务！";
                SetTask(s, task, 4);
                var activity = s.Model.GetActivity(instance.ActivityGUID);
                if (!Finished(s, activity, instance)) return null;
                Close(s, instance, ActivityStateEnum.Completed);
                s.Performers = runner.NextActivityPerformers;
                Forward(s, activity, instance);
                return s.Moved ? null : "没有可运行的下一步活动！";
            });
        }

        /// <summary>
        /// Takes back the runner's completed task (runner.TaskID) while the activities its step
        /// opened are untouched: they become withdrawn and the runner's activity opens again.
        /// </summary>
        public WfWithdrawResult WithdrawProcess(WfAppRunner runner, bool isDeveloper)
        {
            return Execute(new WfWithdrawResult(), runner, s =>
            {
                var task = Get<TaskEntity>(s, runner.TaskID);
                if (task == null || task.TaskState != 4 || (!isDeveloper && task.AssignedToUserID != runner.UserID)) return "只能撤回本人已办的任务！";
                var instance = Load(s, task);
                var next = Linked(s, instance, false);
                var moves = related.GetTransitionInstanceList(s.Process.ProcessInstanceID, s.Session);
                // Untouched: open, no task done, and (a waiting join) reached by this step alone.
                if (s.Process.ProcessState != (short)ProcessStateEnum.Running || next.Count == 0 || next.Any(x => x.IsActivityCompleted == 1
                    || moves.Count(m => m.ToActivityInstanceID == x.ActivityInstanceID) > 1
                    || related.GetTasksByActivityInstanceID(x.ActivityInstanceID, s.Session).Any(t => t.TaskState == 4)))
                    return "下一步已办理，不能撤回！";
                var again = Reopen(s, instance, 1, next[0], new PerformerList { new Performer(runner.UserID, runner.UserName) });
                foreach (var x in next)
                {
                    Close(s, x, ActivityStateEnum.Withdrawn, 8);
                    Move(s, Guid.Empty, x, again, TransitionTypeEnum.Backward);
                }
                return null;
            });
        }

        /// <summary>
        /// Sends the activity of the runner's open task back to the activity that led to it, which
        /// opens again for the performers who handled it there.
        /// </summary>
        public WfSentBackResult SendBackProcess(WfAppRunner runner)
        {
            return Execute(new WfSentBackResult(), runner, s =>
            {
                var instance = Own(s, Get<TaskEntity>(s, runner.TaskID));
                if (instance == null) return "只能退回本人待办的任务！";
                var previous = Linked(s, instance, true);
                if (previous.Count == 0 || previous.Any(x => x.ActivityType != (short)ActivityTypeEnum.TaskNode && x.ActivityType != (short)ActivityTypeEnum.SubProcessNode))
                    return "没有可退回的上一步活动！";
                Close(s, instance, ActivityStateEnum.SentBack, 16);
                foreach (var x in previous)
                {
                    var performers = new PerformerList();
                    performers.AddRange(related.GetTasksByActivityInstanceID(x.ActivityInstanceID, s.Session).Where(t => t.TaskState == 4)
                        .GroupBy(t => t.AssignedToUserID).Select(g => new Performer(g.Key, g.First().AssignedToUserName)));
                    Move(s, Guid.Empty, instance, Reopen(s, x, 2, instance, performers), TransitionTypeEnum.Backward);
                }
                return null;
            });
        }

        /// <summary>
        /// Runs a completed process again, back at the task activity completed last, for the runner
        /// who ended it.
        /// </summary>
        public WfReversedResult ReverseProcess(WfAppRunner runner)
        {
            return Execute(new WfReversedResult(), runner, s =>
            {
                s.Process = related.GetProcessInstanceByAppInstanceIDAndProcessGUID(runner.AppInstanceID, runner.ProcessGUID, s.Session).FirstOrDefault();
                if (s.Process == null || s.Process.ProcessState != (short)ProcessStateEnum.Completed || s.Process.EndedByUserID != runner.UserID)
                    return "只能返签本人办结的流程！";
                s.Model = new ProcessModel(s.Process.ProcessGUID);
                var all = related.GetActivityInstances(s.Process.ProcessInstanceID, s.Session);
                var end = all.Last(x => x.ActivityType == (short)ActivityTypeEnum.EndNode);
                var last = all.Where(x => (x.ActivityType == (short)ActivityTypeEnum.TaskNode || x.ActivityType == (short)ActivityTypeEnum.SubProcessNode)
                    && x.ActivityState == (short)ActivityStateEnum.Completed).OrderBy(x => x.EndedDateTime).ThenBy(x => x.ActivityInstanceID).Last();
                Move(s, Guid.Empty, end, Reopen(s, last, 3, end, new PerformerList { new Performer(runner.UserID, runner.UserName) }), TransitionTypeEnum.Backward);
                s.Process.ProcessState = (short)ProcessStateEnum.Running;
                s.Process.EndedByUserID = null;
                s.Process.EndedByUserName = null;
                s.Process.EndedDateTime = null;
                Stamp(s, s.Process);
                return null;
            });
        }

        /// <summary>
        /// The runner's waiting task (runner.TaskID) becomes read.
        /// </summary>
        public void SetTaskRead(WfAppRunner runner)
        {
            Execute(new WfExecutedResult(), runner, s =>
            {
                var task = Get<TaskEntity>(s, runner.TaskID);
                if (task != null && task.AssignedToUserID == runner.UserID && task.TaskState == 1) SetTask(s, task, 2);
                return null;
            });
        }

        /// <summary>
        /// Hands the runner's open task to another user: the original turns TaskType 256 and the
        /// other user gets a waiting task of TaskType 128. False where the task is not the runner's open one.
        /// </summary>
        public bool EntrustTask(TaskEntrustedEntity entrusted)
        {
            var runner = new WfAppRunner { UserID = entrusted.RunnerID, UserName = entrusted.RunnerName, WebURL = entrusted.WebUrl };
            return Execute(new WfExecutedResult(), runner, s =>
            {
                var task = Get<TaskEntity>(s, entrusted.TaskID);
                var instance = Own(s, task);
                if (instance == null) return "只能委托本人待办的任务！";
                task.TaskType = 256;
                SetTask(s, task, task.TaskState);
                NewTask(s, instance, new Performer(entrusted.EntrustToUserID, entrusted.EntrustToUserName), 128);
                return null;
            }).Status == WfExecutedStatus.Success;
        }

        /// <summary>
        /// Sets the state of a process instance and the RecordStatusInvalid of its tasks; false where
        /// the instance is not found.
        /// </summary>
        public bool UpdateProcessState(int processInstanceID, WfAppRunner runner, ProcessStateEnum state, int recordStatusInvalid)
        {
            return Execute(new WfExecutedResult(), runner, s =>
            {
                var process = Get<ProcessInstanceEntity>(s, processInstanceID);
                if (process == null) return "流程实例不存在！";
                process.ProcessState = (short)state;
                Stamp(s, process);
                repository.Execute(s.Session.Connection, "update WfTasks set RecordStatusInvalid=" + ConfigHelper.ParameterPrefix + "RecordStatusInvalid where ProcessInstanceID="
                    + ConfigHelper.ParameterPrefix + "ProcessInstanceID", new { RecordStatusInvalid = recordStatusInvalid, ProcessInstanceID = processInstanceID }, s.Session.Transaction);
                return null;
            }).Status == WfExecutedStatus.Success;
        }

        #endregion

        #region Look-ups

        /// <summary>
        /// The activities the next step reaches from an activity, following the ways out that hold
        /// for the conditions; gateways and plug-in nodes are passed through.
        /// </summary>
        public IList<NodeView> GetNextActivityTree(Guid processGUID, Guid activityGUID, IDictionary<string, string> conditions)
        {
            return Tree(new ProcessModel(processGUID), activityGUID, conditions);
        }

        /// <summary>
        /// GetNextActivityTree from the task's activity; model is the task's process definition where the caller has it.
        /// </summary>
        public IList<NodeView> GetNextActivityTreeByTask(TaskViewEntity task, IDictionary<string, string> conditions, ProcessModel model = null)
        {
            return Tree(model ?? new ProcessModel(task.ProcessGUID), task.ActivityGUID, conditions);
        }

        /// <summary>
        /// The activity after the start node, where a started process waits.
        /// </summary>
        public ActivityEntity GetFirstActivity(Guid processGUID)
        {
            var model = new ProcessModel(processGUID);
            return Next(model, model.GetStartActivity(), null).FirstOrDefault();
        }

        /// <summary>
        /// The user's open task in the activity instance (that one task where taskID is not 0), else null.
        /// </summary>
        public TaskEntity GetTaskOfMine(int activityInstanceID, int userID, int taskID, IDbSession session)
        {
            return related.GetTasksByActivityInstanceID(activityInstanceID, session)
                .FirstOrDefault(t => t.AssignedToUserID == userID && (taskID == 0 || t.TaskID == taskID) && t.TaskState <= 2 && t.TaskType != 256);
        }

        public Performer GetProcessInitiator(int processInstanceID)
        {
            using (var session = SessionFactory.CreateSession())
            {
                var process = related.GetProcessInstanceByProcessInstanceID(processInstanceID, session);
                return process == null ? null : new Performer(process.CreatedByUserID, process.CreatedByUserName);
            }
        }

        /// <summary>
        /// The task's row of vwWfActivityInstanceTasks, or null.
        /// </summary>
        public TaskViewEntity GetTaskView(int taskID)
        {
            return repository.Query<TaskViewEntity>("select * from vwWfActivityInstanceTasks where TaskID=" + ConfigHelper.ParameterPrefix + "TaskID", new { TaskID = taskID }).FirstOrDefault();
        }

        /// <summary>
        /// The buttons of the task's activity; all 0 where it has none.
        /// </summary>
        public ButtonControl GetButtonControl(TaskViewEntity task)
        {
            var activity = task == null ? null : new ProcessModel(task.ProcessGUID).GetActivity(task.ActivityGUID);
            return activity == null || activity.BC == null ? new ButtonControl() : activity.BC;
        }

        #endregion

        #region Routing

        private static IList<NodeView> Tree(ProcessModel model, Guid activityGUID, IDictionary<string, string> conditions)
        {
            return Next(model, model.GetActivity(activityGUID), conditions).GroupBy(a => a.ActivityGUID).Select(g => g.First())
                .Select(a => new NodeView { ID = a.ActivityGUID, Text = a.ActivityName, ActivityType = a.ActivityType, Roles = a.Roles ?? new List<string>(), Users = a.Users ?? new PerformerList() })
                .ToList();
        }

        private static bool PassedThrough(ActivityEntity activity)
        {
            return activity.ActivityType == ActivityTypeEnum.GatewayNode || activity.ActivityType == ActivityTypeEnum.PluginNode;
        }

        private static IEnumerable<ActivityEntity> Next(ProcessModel model, ActivityEntity activity, IDictionary<string, string> conditions)
        {
            return WaysOut(model, activity, conditions).Select(t => model.GetActivity(t.ToActivityGUID))
                .SelectMany(a => PassedThrough(a) ? Next(model, a, conditions) : new[] { a });
        }

        // The forward transitions taken out of an activity. A split takes all of them for AND, those
        // whose condition holds for OR, the first that holds by priority for XOR; any other activity
        // takes those that hold. Without conditions (null) the first way out is taken, except by an AND split.
        private static List<TransitionEntity> WaysOut(ProcessModel model, ActivityEntity activity, IDictionary<string, string> conditions)
        {
            var ways = model.GetTransitionList().Where(t => t.FromActivityGUID == activity.ActivityGUID && t.DirectionType == TransitionTypeEnum.Forward).ToList();
            bool split = activity.ActivityType == ActivityTypeEnum.GatewayNode && activity.GatewaySplitJoinType == GatewaySplitJoinTypeEnum.Split;
            bool xor = split && activity.GatewayDirectionType == GatewayDirectionEnum.XOr;
            if (split && activity.GatewayDirectionType == GatewayDirectionEnum.And) return ways;
            if (xor) ways = ways.OrderBy(t => t.GroupBehaviour == null ? short.MaxValue : t.GroupBehaviour.Priority).ToList();
            if (conditions == null) return ways.Take(1).ToList();
            var holding = ways.Where(t => Holds(t.Condition, conditions));
            return (xor ? holding.Take(1) : holding).ToList();
        }

        private static readonly Regex Comparison = new Regex(@"^\s*(\w+)\s*(>=|<=|==|!=|<>|=|>|<)\s*(.*?)\s*$");

        // A condition text such as "Price>10000" against the given values: numbers compare as
        // numbers, anything else as text. No condition always holds; an unknown name never does.
        private static bool Holds(ConditionEntity condition, IDictionary<string, string> values)
        {
            if (condition == null || string.IsNullOrWhiteSpace(condition.ConditionText)) return true;
            var m = Comparison.Match(condition.ConditionText);
            string value = m.Success ? values.FirstOrDefault(v => string.Equals(v.Key, m.Groups[1].Value, StringComparison.OrdinalIgnoreCase)).Value : null;
            if (value == null) return false;
            string other = m.Groups[3].Value.Trim('\'', '"');
            decimal x, y;
            int c = decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out x) && decimal.TryParse(other, NumberStyles.Number, CultureInfo.InvariantCulture, out y)
                ? x.CompareTo(y) : string.CompareOrdinal(value, other);
            switch (m.Groups[2].Value)
            {
                case ">": return c > 0;
                case ">=": return c >= 0;
                case "<": return c < 0;
                case "<=": return c <= 0;
                case "!=":
                case "<>": return c != 0;
                default: return c == 0;
            }
        }

        // Moves the process on from a completed activity instance: gateways and plug-in nodes are
        // passed (an AND join only once each of its incoming transitions has been taken), the end
        // node completes the process, any other activity opens where the step names its performers.
        private void Forward(Step s, ActivityEntity from, ActivityInstanceEntity fromInstance)
        {
            foreach (var t in WaysOut(s.Model, from, s.Runner.Conditions))
            {
                var to = s.Model.GetActivity(t.ToActivityGUID);
                PerformerList performers;
                ActivityInstanceEntity instance;
                if (to.ActivityType == ActivityTypeEnum.GatewayNode && to.GatewaySplitJoinType == GatewaySplitJoinTypeEnum.Join && to.GatewayDirectionType == GatewayDirectionEnum.And)
                {
                    instance = related.GetActivityInstances(s.Process.ProcessInstanceID, s.Session).FirstOrDefault(x => x.ActivityGUID == to.ActivityGUID && x.IsActivityCompleted == 0) ?? Open(s, to, null);
                    Move(s, t.TransitionGUID, fromInstance, instance, TransitionTypeEnum.Forward);
                    int arrived = related.GetTransitionInstanceList(s.Process.ProcessInstanceID, s.Session)
                        .Where(x => x.ToActivityInstanceID == instance.ActivityInstanceID).Select(x => x.TransitionGUID).Distinct().Count();
                    s.Moved = true;
                    if (arrived < s.Model.GetTransitionList().Count(x => x.ToActivityGUID == to.ActivityGUID && x.DirectionType == TransitionTypeEnum.Forward)) continue;
                }
                else if (PassedThrough(to) || to.ActivityType == ActivityTypeEnum.EndNode)
                {
                    instance = Open(s, to, null);
                    Move(s, t.TransitionGUID, fromInstance, instance, TransitionTypeEnum.Forward);
                }
                else
                {
                    if (s.Performers != null && s.Performers.TryGetValue(to.ActivityGUID, out performers) && performers != null && performers.Count > 0)
                    {
                        Move(s, t.TransitionGUID, fromInstance, Open(s, to, performers), TransitionTypeEnum.Forward);
                        s.Moved = true;
                    }
                    continue;
                }
                Close(s, instance, ActivityStateEnum.Completed);
                if (to.ActivityType == ActivityTypeEnum.PluginNode && to.TaskImplementDetail != null)
                    new PluginNode(to).InvokeMethod(to.TaskImplementDetail, new object[] { s.Runner });
                if (to.ActivityType != ActivityTypeEnum.EndNode)
                {
                    Forward(s, to, instance);
                    continue;
                }
                s.Process.ProcessState = (short)ProcessStateEnum.Completed;
                s.Process.EndedByUserID = s.Runner.UserID;
                s.Process.EndedByUserName = s.Runner.UserName;
                s.Process.EndedDateTime = s.Now;
                Stamp(s, s.Process);
                s.Moved = true;
            }
        }

        // Whether the activity of a just completed task is complete. A countersign is complete once
        // its CompleteOrder share (else all) of its performers is done; taken one after another, the
        // next performer gets a task meanwhile. Any other activity completes with its first done task.
        private bool Finished(Step s, ActivityEntity activity, ActivityInstanceEntity instance)
        {
            var detail = activity.ActivityTypeDetail;
            if (detail == null || detail.ComplexType == ComplexTypeEnum.None) return true;
            var ids = instance.AssignedToUserIDs.Split(',');
            int done = related.GetTasksByActivityInstanceID(instance.ActivityInstanceID, s.Session).Count(t => t.TaskState == 4);
            if (done + 1e-4 >= ids.Length * (detail.CompleteOrder > 0 ? detail.CompleteOrder.Value : 1)) return true;
            if (detail.MergeType == MergeTypeEnum.Sequence) NewTask(s, instance, new Performer(int.Parse(ids[done]), instance.AssignedToUsers.Split(',')[done]), 1);
            return false;
        }

        // The activity instances an instance led to (back: came from) along forward moves, passing
        // through gateway and plug-in instances that are complete and were reached once. An
        // instance opened again by a backward move goes back from its activity's latest forward visit.
        private List<ActivityInstanceEntity> Linked(Step s, ActivityInstanceEntity instance, bool back)
        {
            var all = related.GetActivityInstances(s.Process.ProcessInstanceID, s.Session);
            var moves = related.GetTransitionInstanceList(s.Process.ProcessInstanceID, s.Session).Where(m => m.TransitionType == (byte)TransitionTypeEnum.Forward).ToList();
            Func<int, IEnumerable<ActivityInstanceEntity>> linked = null;
            linked = id => moves.Where(m => (back ? m.ToActivityInstanceID : m.FromActivityInstanceID) == id)
                .Select(m => all.First(x => x.ActivityInstanceID == (back ? m.FromActivityInstanceID : m.ToActivityInstanceID)))
                .SelectMany(x => (x.ActivityType == (short)ActivityTypeEnum.GatewayNode || x.ActivityType == (short)ActivityTypeEnum.PluginNode)
                    && x.IsActivityCompleted == 1 && moves.Count(m => m.ToActivityInstanceID == x.ActivityInstanceID) == 1 ? linked(x.ActivityInstanceID) : new[] { x });
            return linked(back ? moves.Where(m => m.ToActivityGUID == instance.ActivityGUID).Select(m => m.ToActivityInstanceID).DefaultIfEmpty(0).Max() : instance.ActivityInstanceID).ToList();
        }

        #endregion

        #region Instances

        private T Execute<T>(T result, WfAppRunner runner, Func<Step, string> action) where T : WfExecutedResult
        {
            using (var session = SessionFactory.CreateSession())
            {
                var step = new Step { Session = session, Runner = runner };
                try
                {
                    result.Message = action(step);
                    result.Status = result.Message == null ? WfExecutedStatus.Success : WfExecutedStatus.Error;
                }
                catch (Exception e)
                {
                    result.Message = e.Message;
                    result.Status = WfExecutedStatus.Exception;
                }
                if (result.Message != null) session.RollbackTransaction();
                else if (step.Opened.Count > 0) result.NextActivityPerformers = step.Opened;
            }
            return result;
        }

        private T Get<T>(Step s, int id)
        {
            return repository.GetById<T>(s.Session.Connection, id, s.Session.Transaction);
        }

        private void Insert<T>(Step s, T entity)
        {
            repository.Insert(s.Session.Connection, entity, s.Session.Transaction);
        }

        private void Stamp(Step s, ProcessInstanceEntity process)
        {
            process.LastUpdatedByUserID = s.Runner.UserID;
            process.LastUpdatedByUserName = s.Runner.UserName;
            process.LastUpdatedDateTime = s.Now;
            repository.LYUpdate(s.Session.Connection, process, s.Session.Transaction);
        }

        // The task's activity instance; loads the step's process instance and definition.
        private ActivityInstanceEntity Load(Step s, TaskEntity task)
        {
            s.Process = Get<ProcessInstanceEntity>(s, task.ProcessInstanceID);
            s.Model = new ProcessModel(s.Process.ProcessGUID);
            return Get<ActivityInstanceEntity>(s, task.ActivityInstanceID);
        }

        // The activity instance of the runner's own open task, where that activity is open in a
        // running process; else null.
        private ActivityInstanceEntity Own(Step s, TaskEntity task)
        {
            if (task == null || task.AssignedToUserID != s.Runner.UserID || task.TaskState > 2 || task.TaskType == 256) return null;
            var instance = Load(s, task);
            return instance.IsActivityCompleted == 0 && s.Process.ProcessState == (short)ProcessStateEnum.Running ? instance : null;
        }

        // A new open instance of the activity, with a waiting task for each performer (for the
        // first only, in a countersign taken one after another).
        private ActivityInstanceEntity Open(Step s, ActivityEntity activity, PerformerList performers, short backwardType = 0, int backSrcActivityInstanceID = 0)
        {
            var instance = new ActivityInstanceEntity
            {
                ProcessInstanceID = s.Process.ProcessInstanceID, AppInstanceID = s.Process.AppInstanceID, ProcessGUID = s.Process.ProcessGUID,
                ActivityGUID = activity.ActivityGUID, ActivityName = activity.ActivityName, ActivityType = (short)activity.ActivityType,
                ActivityState = (short)ActivityStateEnum.Open, BackwardType = backwardType, BackSrcActivityInstanceID = backSrcActivityInstanceID,
                CreatedByUserID = s.Runner.UserID, CreatedByUserName = s.Runner.UserName, CreatedDateTime = s.Now
            };
            if (performers != null)
            {
                instance.AssignedToUserIDs = string.Join(",", performers.Select(p => p.UserID));
                instance.AssignedToUsers = string.Join(",", performers.Select(p => p.UserName));
            }
            Insert(s, instance);
            if (performers == null) return instance;
            var detail = activity.ActivityTypeDetail;
            bool oneByOne = detail != null && detail.ComplexType != ComplexTypeEnum.None && detail.MergeType == MergeTypeEnum.Sequence;
            foreach (var p in oneByOne ? performers.Take(1) : performers) NewTask(s, instance, p, 1);
            s.Opened[activity.ActivityGUID] = performers;
            return instance;
        }

        // The activity opened again after a backward move (BackwardType 1 withdrawn, 2 sent back, 3 reversed).
        private ActivityInstanceEntity Reopen(Step s, ActivityInstanceEntity old, short backwardType, ActivityInstanceEntity from, PerformerList performers)
        {
            return Open(s, s.Model.GetActivity(old.ActivityGUID), performers, backwardType, from.ActivityInstanceID);
        }

        // Ends an activity instance in the given state, and its tasks still open in the given task state;
        // without one (a completed activity) they stay open, as handled by another (TasksType.MyTaskOther).
        private void Close(Step s, ActivityInstanceEntity instance, ActivityStateEnum state, short taskState = 0)
        {
            if (taskState != 0)
                foreach (var t in related.GetTasksByActivityInstanceID(instance.ActivityInstanceID, s.Session).Where(t => t.TaskState <= 2)) SetTask(s, t, taskState);
            instance.ActivityState = (short)state;
            instance.IsActivityCompleted = 1;
            instance.LastUpdatedByUserID = instance.EndedByUserID = s.Runner.UserID;
            instance.LastUpdatedByUserName = instance.EndedByUserName = s.Runner.UserName;
            instance.LastUpdatedDateTime = instance.EndedDateTime = s.Now;
            repository.LYUpdate(s.Session.Connection, instance, s.Session.Transaction);
        }

        private void NewTask(Step s, ActivityInstanceEntity instance, Performer performer, short taskType)
        {
            Insert(s, new TaskEntity
            {
                ActivityInstanceID = instance.ActivityInstanceID, ProcessInstanceID = instance.ProcessInstanceID, TaskType = taskType, TaskState = 1,
                AssignedToUserID = performer.UserID, AssignedToUserName = performer.UserName, WebURL = s.Runner.WebURL,
                CreatedByUserID = s.Runner.UserID, CreatedByUserName = s.Runner.UserName, CreatedDateTime = s.Now
            });
        }

        // Sets a task's state; a state past read (4 and up) also ends it.
        private void SetTask(Step s, TaskEntity task, short state)
        {
            task.TaskState = state;
            task.LastUpdatedByUserID = s.Runner.UserID;
            task.LastUpdatedByUserName = s.Runner.UserName;
            task.LastUpdatedDateTime = s.Now;
            if (state >= 4)
            {
                task.EndedByUserID = s.Runner.UserID;
                task.EndedByUserName = s.Runner.UserName;
                task.EndedDateTime = s.Now;
            }
            repository.LYUpdate(s.Session.Connection, task, s.Session.Transaction);
        }

        private void Move(Step s, Guid transitionGUID, ActivityInstanceEntity from, ActivityInstanceEntity to, TransitionTypeEnum type)
        {
            Insert(s, new TransitionInstanceEntity
            {
                TransitionGUID = transitionGUID, ProcessInstanceID = from.ProcessInstanceID, FromActivityInstanceID = from.ActivityInstanceID,
                FromActivityGUID = from.ActivityGUID, ToActivityInstanceID = to.ActivityInstanceID, ToActivityGUID = to.ActivityGUID, TransitionType = (byte)type,
                CreatedByUserID = s.Runner.UserID, CreatedByUserName = s.Runner.UserName, CreatedDateTime = s.Now
            });
        }

        #endregion
    }
}
