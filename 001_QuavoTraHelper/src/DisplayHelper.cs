/*
 * Loads task rows from vwWfActivityInstanceTasks and narrows them in memory to one task list; it
 * also looks users up through GetUserAndTaskMethod.GetUserMethod. GetTasks fetches the rows,
 * optionally for one assignee. GetTasksByTasksType then applies the list's rule to whatever rows
 * it is given, so rows already limited by GetTasks stay limited.
 */
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Common;
using QuavoTra.Engine.Data;
using QuavoTra.Engine.Utility;
using QuavoTra.Helper.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuavoTra.Helper
{
    /// <summary>
    /// Sorts the rows of vwWfActivityInstanceTasks into the task lists, by the rules of the task
    /// lists' SQL in Product/TaskHelper.cs.
    /// </summary>
    public class DisplayHelper
    {
        /// <summary>
        /// True only for activity types 4 and 5. The ready, done and other lists keep no row of any
        /// other activity type.
        /// </summary>
        private static bool TaskActivity(TaskViewEntity t)
        {
            return t.ActivityType == 4 || t.ActivityType == 5;
        }

        /// <summary>
        /// True for ActivityState 4 through 7. The only other activity state the lists test is 1.
        /// </summary>
        private static bool Closed(TaskViewEntity t)
        {
            return t.ActivityState == 4 || t.ActivityState == 5 || t.ActivityState == 6 || t.ActivityState == 7;
        }

        /// <summary>
        /// The tasks of one list type; a user ID of 0 stands for every user.
        /// </summary>
        public List<TaskViewEntity> GetTasksByTasksType(List<TaskViewEntity> tasks, TasksType tasksType, int userID)
        {
            Func<TaskViewEntity, bool> mine = t => userID == 0 || t.AssignedToUserID == userID;
            Func<TaskViewEntity, bool> rule;
            switch (tasksType)
            {
                // The two process lists test the process instance's creator or ender, not the
                // assignee. They return one row per task, so a process with three tasks appears
                // three times.
                case TasksType.MyProcessStart:
                    rule = t => userID == 0 || t.CreatedByUserID == userID;
                    break;
                case TasksType.MyProcessEnd:
                    rule = t => userID == 0 || t.EndedByUserID == userID;
                    break;
                case TasksType.MyTaskReadyToDo:
                    // Example with userID 7: a row assigned to 7 with TaskState 1, TaskType 128,
                    // ActivityState 1, ProcessState 2 and ActivityType 4 is kept. The same row
                    // with ActivityType 3 or TaskType 256 is dropped.
                    rule = t => mine(t) && t.TaskState == 1 && (t.TaskType == 1 || t.TaskType == 2 || t.TaskType == 128)
                        && t.ActivityState == 1 && t.ProcessState == 2 && TaskActivity(t);
                    break;
                case TasksType.MyTaskHaveDone:
                    rule = t => mine(t) && (t.TaskState == 4 || t.TaskState == 8 || t.TaskState == 16 || t.TaskState == 32)
                        && Closed(t) && TaskActivity(t);
                    break;
                case TasksType.MyTaskEntrust:
                    rule = t => mine(t) && t.TaskType == 256;
                    break;
                case TasksType.MyTaskOther:
                    rule = t => mine(t) && t.TaskState == 1 && Closed(t) && TaskActivity(t);
                    break;
                case TasksType.HaveRead:
                    rule = t => mine(t) && t.TaskState == 2 && t.ActivityState == 1 && t.ProcessState == 2;
                    break;
                // Any other list type keeps every row unfiltered.
                default:
                    rule = t => true;
                    break;
            }
            return tasks.Where(rule).ToList();
        }

        /// <summary>
        /// The login user (null), else that user of the directory (null where there is none).
        /// </summary>
        public Performer GetLoginUser(int? userID)
        {
            if (userID == null)
            {
                return GetUserAndTaskMethod.GetUserMethod.GetCurrentLoginUser();
            }
            // Loads the whole user directory on each call; FirstOrDefault gives null when no user
            // has that ID.
            return GetAllUsers().FirstOrDefault(u => u.UserID == userID.Value);
        }

        /// <summary>
        /// The rows of vwWfActivityInstanceTasks, of one assignee or (null) of all.
        /// </summary>
        public List<TaskViewEntity> GetTasks(int? userID)
        {
            string sql = "select * from vwWfActivityInstanceTasks";
            if (userID != null)
            {
                // The placeholder name userID matches the property of the anonymous parameter
                // object. With a null userID the object still carries the property, but the SQL
                // has no placeholder, so every row is read.
                sql += " where AssignedToUserID=" + ConfigHelper.ParameterPrefix + "userID";
            }
            return RepositoryFactory.CreateRepository().Query<TaskViewEntity>(sql, new { userID }).ToList();
        }

        public PerformerList GetAllUsers()
        {
            return GetUserAndTaskMethod.GetUserMethod.GetAllUsers();
        }
    }
}
