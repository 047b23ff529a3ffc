/*
 * Checks the signed-in user's task lists in three ways: TaskHelper paging on its own, the
 * configured task method reached through List, and DisplayHelper sorting entities built in memory.
 * Login.As must run before any list call, because each list is read for the user it sets. Other
 * tests share the database, so the paging test counts from a total read before it starts its own
 * processes instead of expecting fixed totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Common;
using QuavoTra.Helper;
using QuavoTra.Helper.Entity;
using QuavoTra.Helper.Product;
using Xunit;

namespace QuavoTra.Tests
{
    /// <summary>
    /// The signed-in user's task lists: TaskHelper pages in SQL; the configured MesTaskHelper reads
    /// the user's rows, which DisplayHelper sorts by list type.
    /// </summary>
    public class TaskListTests
    {
        // The whole list of a type (of one process where given); its count is its length.
        static List<TaskViewEntity> List(TasksType type, string process = null)
        {
            // It starts at -1 so that the assertion below fails if the method never writes the
            // total through the ref parameter.
            int count = -1;
            // For this method, start 0 and limit 0 return every row. TaskHelper returns none for
            // the same pair.
            var list = GetUserAndTaskMethod.GetTaskMethod.GetvwWfActivityInstanceTasksByPage(type, 0, 0, ref count, process);
            Assert.Equal(list.Count, count);
            return list;
        }

        [Fact]
        public void TaskHelperPagesNewestFirstAndCountsTheWholeList()
        {
            Login.As(4);
            var helper = new TaskHelper();
            int total = 0;
            // Limit 1 here only serves to read the user's total before the three new processes add
            // to it.
            helper.GetvwWfActivityInstanceTasksByPage(TasksType.MyTaskReadyToDo, 0, 1, ref total);
            int before = total;
            var started = Enumerable.Range(0, 3).Select(i => TreeProcess.Start(4)).ToList();
            var page = helper.GetvwWfActivityInstanceTasksByPage(TasksType.MyTaskReadyToDo, 0, 2, ref total);
            Assert.Equal(before + 3, total);
            // Pages run newest first, so start 0 with limit 2 gives the last two started, in
            // reverse order of starting.
            Assert.Equal(new[] { started[2].TaskID, started[1].TaskID }, page.Select(t => t.TaskID));
            // Start counts the rows skipped, so start 2 with limit 1 reaches the third newest row,
            // which is the first one started.
            var last = Assert.Single(helper.GetvwWfActivityInstanceTasksByPage(TasksType.MyTaskReadyToDo, 2, 1, ref total));
            Assert.Equal(new object[] { started[0].TaskID, "Ask", "王五", 2, "Tree", "7", TreeProcess.Process },
                new object[] { last.TaskID, last.ActivityName, last.AssignedToUserName, (int)last.ProcessState, last.ProcessName, last.PageUrl, last.ProcessGUID });
            // Start 0 and limit 0 give no row, but the total.
            Assert.Empty(helper.GetvwWfActivityInstanceTasksByPage(TasksType.MyTaskReadyToDo, 0, 0, ref total));
            Assert.Equal(before + 3, total);
            var process = Assert.Single(helper.GetvwWfActivityInstanceTasksByPage(TasksType.MyProcessStart, 0, 1, ref total));
            Assert.Equal(new object[] { started[2].ProcessInstanceID, 4, "7" }, new object[] { process.ProcessInstanceID, process.TACreatedByUserID, process.PageUrl });
        }

        [Fact]
        public void MesTaskHelperListsTheUsersTasksByType()
        {
            Login.As(4);
            var waiting = TreeProcess.Start(4);
            var read = TreeProcess.Start(4);
            TreeProcess.Service.SetTaskRead(new WfAppRunner { TaskID = read.TaskID, UserID = 4, UserName = "王五", ProcessGUID = read.ProcessGUID, AppInstanceID = read.AppInstanceID });
            var done = TreeProcess.Start(4);
            TreeProcess.Run(done, 3, 2, "Price", "20000");
            var handed = TreeProcess.Start(4);
            Assert.True(TreeProcess.Service.EntrustTask(new TaskEntrustedEntity { TaskID = handed.TaskID, RunnerID = 4, RunnerName = "王五", EntrustToUserID = 3, EntrustToUserName = "李四" }));
            // The task is run twice so that the process finishes, after which it shows in both the
            // start list and the end list.
            var ended = TreeProcess.Run(TreeProcess.Start(4), 3, 4, "Price", "20000");
            TreeProcess.Run(ended, 5, 4, "Kind", "e");

            var types = new[] { TasksType.MyTaskReadyToDo, TasksType.HaveRead, TasksType.MyTaskHaveDone, TasksType.MyTaskEntrust, TasksType.MyProcessStart, TasksType.MyProcessEnd };
            // Joins, in the order of types, the name of every list that holds the task. Lists
            // whose enum value is below MyTaskReadyToDo are matched by ProcessInstanceID and the
            // others by TaskID, so a finished process reads
            // "MyTaskHaveDone,MyProcessStart,MyProcessEnd".
            Func<TaskViewEntity, string> In = task => string.Join(",", types.Where(type => List(type).Any(t => type < TasksType.MyTaskReadyToDo ? t.ProcessInstanceID == task.ProcessInstanceID : t.TaskID == task.TaskID)));
            Assert.Equal("MyTaskReadyToDo,MyProcessStart", In(waiting));
            Assert.Equal("HaveRead,MyProcessStart", In(read));
            Assert.Equal("MyTaskHaveDone,MyProcessStart", In(done));
            Assert.Equal("MyTaskEntrust,MyProcessStart", In(handed));
            Assert.Equal("MyTaskHaveDone,MyProcessStart,MyProcessEnd", In(ended));
            // The list of one process.
            Assert.Equal(new[] { TreeProcess.Process }, List(TasksType.MyTaskReadyToDo, TreeProcess.Process.ToString()).Select(t => t.ProcessGUID).Distinct());
            Assert.Empty(List(TasksType.MyTaskReadyToDo, Guid.NewGuid().ToString()));
        }

        static TaskViewEntity T(short taskState, short taskType, short activityState, short processState = 2, short activityType = 4, int user = 1)
        {
            // User 1 leaves EndedByUserID at 0, while any other user also becomes the ender, which
            // decides the MyProcessEnd results below.
            return new TaskViewEntity { TaskState = taskState, TaskType = taskType, ActivityState = activityState, ProcessState = processState, ActivityType = activityType, AssignedToUserID = user, CreatedByUserID = user, EndedByUserID = user == 1 ? 0 : user };
        }

        [Fact]
        public void DisplayHelperSortsTasksByTheRulesOfEachList()
        {
            var tasks = new List<TaskViewEntity>
            {
                T(1, 1, 1), T(1, 128, 1), T(1, 1, 1, activityType: 5),
                T(2, 1, 1), T(4, 1, 4), T(16, 1, 7), T(1, 256, 1), T(1, 1, 6),
                T(1, 1, 1, processState: 5), T(1, 1, 1, activityType: 1), T(1, 4, 1), T(4, 1, 1),
                T(1, 1, 1, user: 2), T(2, 1, 1, user: 2)
            };
            // Returns the positions in tasks of the entries picked, so each expected string names
            // rows of the list above.
            Func<TasksType, int, string> Pick = (type, user) => string.Join(",", new DisplayHelper().GetTasksByTasksType(tasks, type, user).Select(t => tasks.IndexOf(t)));
            // Rows 8, 9, 10 and 11 differ from row 0 only in process state 5, activity type 1,
            // task type 4 and task state 4 respectively, and each of these keeps its row out. Row
            // 12 is left out because it belongs to user 2.
            Assert.Equal("0,1,2", Pick(TasksType.MyTaskReadyToDo, 1));
            // With user 0, row 12 of user 2 is picked as well, while row 13 stays out because of
            // its task state.
            Assert.Equal("0,1,2,12", Pick(TasksType.MyTaskReadyToDo, 0));
            Assert.Equal("3", Pick(TasksType.HaveRead, 1));
            // Row 11 shares task state 4 with row 4, but its activity state 1 keeps it out.
            Assert.Equal("4,5", Pick(TasksType.MyTaskHaveDone, 1));
            Assert.Equal("6", Pick(TasksType.MyTaskEntrust, 1));
            Assert.Equal("7", Pick(TasksType.MyTaskOther, 1));
            Assert.Equal("12,13", Pick(TasksType.MyProcessStart, 2));
            // Rows of user 1 have EndedByUserID 0, so none of them count as ended for user 1. Rows
            // 12 and 13 match user 2 even though their process state is 2.
            Assert.Equal("", Pick(TasksType.MyProcessEnd, 1));
            Assert.Equal("12,13", Pick(TasksType.MyProcessEnd, 2));
            Assert.Equal(tasks.Count, new DisplayHelper().GetTasksByTasksType(tasks, TasksType.Other, 2).Count);
        }
    }
}
