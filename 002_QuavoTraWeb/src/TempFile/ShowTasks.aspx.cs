/*
 * Builds the task-statistics data for a chart page and exposes it to the page markup as public
 * string fields. The flow starts in Page_Load, which calls IniDate first. IniDate turns the query
 * string into a DateType and a date range, and TaskViewEntityFilter later depends on both. Next it
 * takes one of two paths: per-category counts for a single user, or per-user totals for everyone.
 * Either path sets LoginUser before it calls TaskViewEntityFilter, because the filter passes
 * LoginUser.UserID on. The filter narrows tasks to the range and, as a side effect, writes the
 * time-bucket chart fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Common;
using System.Text;
using QuavoTra.Helper;
using System.Web.UI;
using System.Web.UI.WebControls;
using QuavoTra.Helper.Entity;

namespace QuavoTra.Web.TempFile
{
    public partial class ShowTasks : System.Web.UI.Page
    {
        //获取的时间范围
        public string DateType;
        /// <summary>
        /// Compared as text against the created time formatted "yyyy", so a malformed value matches
        /// no task rather than throwing.
        /// </summary>
        public string Year;
        /// <summary>
        /// Expected as "yyyy-MM": it is compared with the formatted created time and also given to
        /// DateTime.Parse, which throws on bad input.
        /// </summary>
        public string Month;
        public string Day;
        /// <summary>
        /// Inclusive range bounds from the query string, parsed with DateTime.Parse in the filter.
        /// </summary>
        public string DayFrom;
        public string DayTo;
        /// <summary>
        /// Monday and Sunday of the current week, filled only when no date parameter is given.
        /// </summary>
        public string DefaultDayFrom;
        public string DefaultDayTo;
        
        //传给前端的数据 包括标签名和数据
        public string DataItem;
        /// <summary>
        /// JSON array of DataItemValue whose order matches the labels in DataItem.
        /// </summary>
        public string DataValue;
        //传给前端的数据 包括标签名和数据 任务分类
        public string DataItemCal;
        /// <summary>
        /// Per-bucket total of all tasks in range; its entries carry TasksType -1, except the last
        /// Day bucket.
        /// </summary>
        public string DataValueCal;
        /// <summary>
        /// Per-bucket count of ready-to-do plus have-read tasks, with a detail message for each
        /// bucket.
        /// </summary>
        public string DataValueCalNot;
        /// <summary>
        /// Subject user whose ID every GetTasksByTasksType call receives; in the all-users view it
        /// is a pseudo-user with ID 0.
        /// </summary>
        public Performer LoginUser;
        public string LoginUserName;
        DisplayHelper displayHelper = new DisplayHelper();

        protected void Page_Load(object sender, EventArgs e)
        {
            // Data is built only on the first request; a postback leaves every chart field null.
            if (!IsPostBack)
            {
                IniDate();
                // Only IsMain=1 picks the all-users view; "0", a missing value or any other value
                // all fall to the single-user view.
                if (Request.QueryString["IsMain"] == "1")
                    IniWithAllUserID();
                else if (Request.QueryString["IsMain"] == "0")
                    IniWithLoginUserID();
                else
                    IniWithLoginUserID();



            }
        }
        /// <summary>
        /// Takes the first date parameter found, checking Year, then Month, then Day, then
        /// DayFrom+DayTo together. If none is found it defaults to the current Monday–Sunday week.
        /// Each chosen value is echoed into its text box as received, without checks.
        /// </summary>
        public void IniDate()
        {
            DateTime date = DateTime.Now;
            if (!String.IsNullOrEmpty(Request.QueryString["Year"]))
            {
                DateType = "Year";
                Year = Request.QueryString["Year"];
                inputYear.Text = Request.QueryString["Year"];
            }
            else if (!String.IsNullOrEmpty(Request.QueryString["Month"]))
            {
                DateType = "Month";
                Month = Request.QueryString["Month"];
                inputMonth.Text = Request.QueryString["Month"];
            }
            else if (!String.IsNullOrEmpty(Request.QueryString["Day"]))
            {
                DateType = "Day";
                Day = Request.QueryString["Day"];
                inputDay.Text = Request.QueryString["Day"];
            }
            else if (!String.IsNullOrEmpty(Request.QueryString["DayFrom"]) && !String.IsNullOrEmpty(Request.QueryString["DayTo"]))
            {
                DateType = "DayFromTo";
                DayFrom = Request.QueryString["DayFrom"];
                DayTo = Request.QueryString["DayTo"];
                inputDayFrom.Text = Request.QueryString["DayFrom"];
                inputDayTo.Text = Request.QueryString["DayTo"];

            }
            else
            {
                // All inputs are pre-filled with the current period for display, but DateType
                // "Default" means only the week range is used for filtering.
                inputYear.Text = date.ToString("yyyy");
                inputMonth.Text = date.ToString("yyyy-MM");
                inputDay.Text = date.ToString("yyyy-MM-dd");

                // DayOfWeek is 0 for Sunday, so Sunday is remapped to 7 to make Monday day 1. On a
                // Wednesday (3) the offsets are -2 and +4; on a Sunday (7) they are -6 and 0.
                int intweek = Convert.ToInt32(date.DayOfWeek);
                //因为是以星期一为第一天，所以要判断weeknow等于0时，要向前推6天。
                intweek = intweek == 0 ? 7 : intweek;
                //本周第一天
                int firstday = (-1) * intweek + 1;
                //本周最后一天
                int lastday = 7 - intweek;

                String FirstDay = date.AddDays(firstday).ToString("yyyy-MM-dd");
                String LastDay = date.AddDays(lastday).ToString("yyyy-MM-dd");

                inputDayFrom.Text = FirstDay;
                inputDayTo.Text = LastDay;

                DateType = "Default";
                DefaultDayFrom = FirstDay;
                DefaultDayTo = LastDay;
            }

        }
        /// <summary>
        /// Shows five task categories for one user. A UserID of "null" or "undefined" (the literal
        /// text) counts as absent; any other non-numeric value makes int.Parse throw.
        /// </summary>
        public void IniWithLoginUserID()
        {
            List<string> Item = new List<string>() { "待处理任务", "已读任务", "已办任务", "转办任务", "他人处理" };
            List<DataItemValue> Value = new List<DataItemValue>();
            if (!String.IsNullOrEmpty(Request.QueryString["UserID"]) && Request.QueryString["UserID"] != "null" && Request.QueryString["UserID"] != "undefined")
                LoginUser = displayHelper.GetLoginUser(int.Parse(Request.QueryString["UserID"]));
            else
                LoginUser = displayHelper.GetLoginUser(null);

            LoginUserName = LoginUser.UserName;

            List<TaskViewEntity> Tasks = new List<TaskViewEntity>();
            Tasks = displayHelper.GetTasks(LoginUser.UserID);
            // Besides narrowing Tasks to the date range, this call writes DataItemCal,
            // DataValueCal and DataValueCalNot.
            Tasks = TaskViewEntityFilter(Tasks);
            IniWithLoginUserID(Item, Value, Tasks);
        }
        /// <summary>
        /// The loop index selects the TasksType, so the order of the five labels in Item must match
        /// the i checks. Only the first two categories carry a detail Message; the other three
        /// report counts alone.
        /// </summary>
        public void IniWithLoginUserID(List<string> Item, List<DataItemValue> Value, List<TaskViewEntity> Tasks)
        {
            // Filtering again is harmless here: every date filter keeps only tasks inside the
            // range, so a list that is already filtered keeps the same set.
            Tasks = TaskViewEntityFilter(Tasks);
            //获取对应标签的数据
            for (int i = 0; i < Item.Count; i++)
            {
                if (i == 0)
                {
                    List<TaskViewEntity> task = displayHelper.GetTasksByTasksType(Tasks, TasksType.MyTaskReadyToDo, LoginUser.UserID);
                    Value.Add(new DataItemValue
                    {
                        TasksType = (int)TasksType.MyTaskReadyToDo,
                        value = task.Count,
                        name = Item[i],
                        Message = GetMessage(task)
                    });
                }
                if (i == 1)
                {
                    List<TaskViewEntity> task = displayHelper.GetTasksByTasksType(Tasks, TasksType.HaveRead, LoginUser.UserID);
                    Value.Add(new DataItemValue
                    {
                        TasksType = (int)TasksType.HaveRead,
                        value = task.Count,
                        name = Item[i],
                        Message = GetMessage(task)
                    });
                }
                if (i == 2)
                {
                    List<TaskViewEntity> task = displayHelper.GetTasksByTasksType(Tasks, TasksType.MyTaskHaveDone, LoginUser.UserID);
                    Value.Add(new DataItemValue
                    {
                        TasksType = (int)TasksType.MyTaskHaveDone,
                        value = task.Count,
                        name = Item[i]
                    });
                }
                if (i == 3)
                {
                    List<TaskViewEntity> task = displayHelper.GetTasksByTasksType(Tasks, TasksType.MyTaskEntrust, LoginUser.UserID);
                    Value.Add(new DataItemValue
                    {
                        TasksType = (int)TasksType.MyTaskEntrust,
                        value = task.Count,
                        name = Item[i]
                    });
                }
                if (i == 4)
                {
                    List<TaskViewEntity> task = displayHelper.GetTasksByTasksType(Tasks, TasksType.MyTaskOther, LoginUser.UserID);
                    Value.Add(new DataItemValue
                    {
                        TasksType = (int)TasksType.MyTaskOther,
                        value = task.Count,
                        name = Item[i]
                    });
                }
            }
            //Json格式
            DataItem = GetItemString(Item);
            // The label list and the value list keep the same order, so the chart can pair them by
            // position.
            DataValue = Helper.CommonHelper.ObjectToJson(Value);
        }
        /// <summary>
        /// Builds one bar per user. Labels follow the order of allUsers, and the tasks come from
        /// GetTasks(null).
        /// </summary>
        public void IniWithAllUserID()
        {
            List<string> Item = new List<string>();
            List<DataItemValue> Value = new List<DataItemValue>();
            PerformerList allUsers = displayHelper.GetAllUsers();
            //标签
            foreach (Performer user in allUsers)
                Item.Add(user.UserName);

            // Pseudo-user shown as "所有用户". Its UserID 0 is the ID the filter passes to
            // GetTasksByTasksType when it builds the bucket data.
            LoginUser = new Performer() { UserID = 0, UserName = "所有用户" };
            LoginUserName = LoginUser.UserName;
            //任务数据
            List<TaskViewEntity> Tasks = displayHelper.GetTasks(null);

            IniWithAllUserID(Item, Value, Tasks, allUsers);
        }
        /// <summary>
        /// Counts in-range tasks by AssignedToUserID. A user with no tasks gets 0, and tasks
        /// assigned to IDs not in allUsers are counted nowhere. TasksType 100 marks these per-user
        /// entries, and Remark carries the user ID as text.
        /// </summary>
        public void IniWithAllUserID(List<string> Item, List<DataItemValue> Value, List<TaskViewEntity> Tasks, PerformerList allUsers)
        {
            Tasks = TaskViewEntityFilter(Tasks);
            //对应标签的值
            foreach (Performer user in allUsers)
            {
                List<TaskViewEntity> task = Tasks.Where(x => x.AssignedToUserID == user.UserID).ToList();
                Value.Add(new DataItemValue
                {
                    TasksType = 100,
                    value = task.Count,
                    name = user.UserName,
                    Message = "",
                    Remark = user.UserID.ToString()
                });
            }
            //Json格式
            DataItem = GetItemString(Item);
            DataValue = Helper.CommonHelper.ObjectToJson(Value);
        }

        /// <summary>
        /// Keeps only tasks whose TACreatedDateTime falls in the range chosen by DateType, then
        /// splits that range into labelled buckets. Each bucket gets two values: the total number
        /// of tasks (ValueCal) and the number of ready-to-do plus have-read tasks for LoginUser
        /// (Value). It returns the filtered list.
        /// </summary>
        public List<TaskViewEntity> TaskViewEntityFilter(List<TaskViewEntity> list)
        {
            List<string> Item = new List<string>();
            List<DataItemValue> Value = new List<DataItemValue>();
            //统计范围数据
            List<DataItemValue> ValueCal = new List<DataItemValue>();
            if (DateType == "Year")
            {
                // Year mode keeps tasks of that calendar year and uses twelve month buckets
                // labelled "1月".."12月".
                list = list.Where(x => x.TACreatedDateTime.ToString("yyyy") == Year).ToList();
                for (int i = 1; i <= 12; i++)
                    Item.Add(i.ToString() + "月");
                //对应标签的值 
                for (int i = 1; i <= Item.Count; i++)
                {
                    // Zero-pads the month so it matches the "yyyy-MM" format: i = 3 gives "-03",
                    // compared against Year + "-03".
                    string month = "";
                    if (i < 10)
                        month = "-0" + i.ToString();
                    else
                        month = "-" + i.ToString();

                    List<TaskViewEntity> task = list.Where(x => x.TACreatedDateTime.ToString("yyyy-MM") == Year + month).ToList();
                    //按月统计 得到每个月的数据
                    ValueCal.Add(new DataItemValue
                    {
                        TasksType = -1,
                        value = task.Count,
                        name = Item[i - 1]
                    });

                    // The bucket value is the combined size of the two category lists for
                    // LoginUser, and Message lists their tasks.
                    List<TaskViewEntity> taska = displayHelper.GetTasksByTasksType(task, TasksType.MyTaskReadyToDo, LoginUser.UserID);
                    List<TaskViewEntity> taskb = displayHelper.GetTasksByTasksType(task, TasksType.HaveRead, LoginUser.UserID);
                    taska.AddRange(taskb);
                    Value.Add(new DataItemValue
                    {
                        TasksType = 0,
                        value = taska.Count,
                        name = Item[i - 1],
                        Message = GetMessage(taska)
                    });
                }
            }
            else if (DateType == "Month")
            {
                list = list.Where(x => x.TACreatedDateTime.ToString("yyyy-MM") == Month).ToList();
                // Parsing a "yyyy-MM" string yields the first of that month. DaysInMonth sets the
                // bucket count, for example 29 labels for February of a leap year.
                DateTime dt = DateTime.Parse(Month);
                int days = DateTime.DaysInMonth(dt.Year, dt.Month);
                for (int d = 1; d <= days; d++)
                    Item.Add(d.ToString() + "号");

                for (int i = 1; i <= Item.Count; i++)
                {
                    // Same zero-padding as months: day 7 gives "-07", matched against Month +
                    // "-07".
                    string day = "";
                    if (i < 10)
                        day = "-0" + i.ToString();
                    else
                        day = "-" + i.ToString();

                    List<TaskViewEntity> task = list.Where(x => x.TACreatedDateTime.ToString("yyyy-MM-dd") == Month + day).ToList();
                    ValueCal.Add(new DataItemValue
                    {
                        TasksType = -1,
                        value = task.Count,
                        name = Item[i - 1]
                    });

                    List<TaskViewEntity> taska = displayHelper.GetTasksByTasksType(task, TasksType.MyTaskReadyToDo, LoginUser.UserID);
                    List<TaskViewEntity> taskb = displayHelper.GetTasksByTasksType(task, TasksType.HaveRead, LoginUser.UserID);
                    taska.AddRange(taskb);
                    Value.Add(new DataItemValue
                    {
                        TasksType = 0,
                        value = taska.Count,
                        name = Item[i - 1],
                        Message = GetMessage(taska)
                    });
                }
            }
            else if (DateType == "Day")
            {
                list = list.Where(x => x.TACreatedDateTime.ToString("yyyy-MM-dd") == Day).ToList();

                // Makes eleven labels. Index 0 is before 09:00, indexes 1–9 are the hours 9
                // through 17, and index 10 is 18:00 onward. The code below depends on that layout.
                Item.Add("<=8点");
                for (int i = 9; i <= 17; i++)
                    Item.Add(i.ToString() + "点");
                Item.Add(">=18点");

                //对应标签的值
                //<=8点
                List<TaskViewEntity> task0 = list.Where(x => x.TACreatedDateTime < DateTime.Parse(Day + " 09:00:00")).ToList();
                ValueCal.Add(new DataItemValue
                {
                    TasksType = -1,
                    value = task0.Count,
                    name = Item[0]
                });

                List<TaskViewEntity> taska0 = displayHelper.GetTasksByTasksType(task0, TasksType.MyTaskReadyToDo, LoginUser.UserID);
                List<TaskViewEntity> taskb0 = displayHelper.GetTasksByTasksType(task0, TasksType.HaveRead, LoginUser.UserID);
                taska0.AddRange(taskb0);

                Value.Add(new DataItemValue
                {
                    TasksType = 0,
                    value = taska0.Count,
                    name = Item[0],
                    Message = GetMessage(taska0)
                });

                //9点-17点
                for (int i = 1; i < Item.Count - 1; i++)
                {
                    string time = "";
                    if (i + 8 < 10)
                        time = " 0" + (i + 8);
                    else
                        time = " " + (i + 8);

                    // The task's hour is compared with the bucket hour by formatting both as
                    // "yyyy-MM-dd HH".
                    List<TaskViewEntity> task = list.Where(x => x.TACreatedDateTime.ToString("yyyy-MM-dd HH") == DateTime.Parse(Day + time + ":00:00").ToString("yyyy-MM-dd HH")).ToList();
                    ValueCal.Add(new DataItemValue
                    {
                        TasksType = -1,
                        value = task.Count,
                        name = Item[i]
                    });

                    List<TaskViewEntity> taska = displayHelper.GetTasksByTasksType(task, TasksType.MyTaskReadyToDo, LoginUser.UserID);
                    List<TaskViewEntity> taskb = displayHelper.GetTasksByTasksType(task, TasksType.HaveRead, LoginUser.UserID);
                    taska.AddRange(taskb);
                    Value.Add(new DataItemValue
                    {
                        TasksType = 0,
                        value = taska.Count,
                        name = Item[i],
                        Message = GetMessage(taska)
                    });
                }

                // Tasks from 18:00 to midnight go into the last bucket. Item[10] assumes the
                // eleven-label layout built above.
                List<TaskViewEntity> task1 = list.Where(x => x.TACreatedDateTime >= DateTime.Parse(Day + " 18:00:00")).ToList();
                ValueCal.Add(new DataItemValue
                {
                    TasksType = 0,
                    value = task1.Count,
                    name = Item[10]
                });

                List<TaskViewEntity> taska1 = displayHelper.GetTasksByTasksType(task1, TasksType.MyTaskReadyToDo, LoginUser.UserID);
                List<TaskViewEntity> taskb1 = displayHelper.GetTasksByTasksType(task1, TasksType.HaveRead, LoginUser.UserID);
                taska1.AddRange(taskb1);

                Value.Add(new DataItemValue
                {
                    TasksType = 0,
                    value = taska1.Count,
                    name = Item[10],
                    Message = GetMessage(taska1)
                });
            }
            else if (DateType == "DayFromTo")
            {
                // The range includes the whole of DayTo because the upper bound is midnight of the
                // next day. If DayFrom is after DayTo, no labels are produced and every task is
                // dropped.
                DateTime dFrom = DateTime.Parse(DayFrom);
                DateTime dTo = DateTime.Parse(DayTo);
                //筛选日期
                list = list.Where(x => x.TACreatedDateTime >= dFrom && x.TACreatedDateTime < dTo.AddDays(1)).ToList();

                // One label per calendar day: Monday to Wednesday gives three labels.
                for (DateTime dt = dFrom; dt <= dTo; dt = dt.AddDays(1))
                {
                    Item.Add(dt.ToString("yyyy-MM-dd"));
                }

                for (int i = 0; i < Item.Count; i++)
                {
                    // Matches each task to its day by comparing formatted dates, which ignores the
                    // time of day.
                    List<TaskViewEntity> task = list.Where(x => x.TACreatedDateTime.ToString("yyyy-MM-dd") == DateTime.Parse(Item[i]).ToString("yyyy-MM-dd")).ToList();

                    ValueCal.Add(new DataItemValue
                    {
                        TasksType = -1,
                        value = task.Count,
                        name = Item[i]
                    });

                    List<TaskViewEntity> taska = displayHelper.GetTasksByTasksType(task, TasksType.MyTaskReadyToDo, LoginUser.UserID);
                    List<TaskViewEntity> taskb = displayHelper.GetTasksByTasksType(task, TasksType.HaveRead, LoginUser.UserID);
                    taska.AddRange(taskb);
                    Value.Add(new DataItemValue
                    {
                        TasksType = 0,
                        value = taska.Count,
                        name = Item[i],
                        Message = GetMessage(taska)
                    });
                }
            }
            else
            {
                // Same day-by-day logic as DayFromTo, applied to the current week that IniDate
                // computed.
                DateTime dFrom = DateTime.Parse(DefaultDayFrom);
                DateTime dTo = DateTime.Parse(DefaultDayTo);
                //筛选日期
                list = list.Where(x => x.TACreatedDateTime >= dFrom && x.TACreatedDateTime < dTo.AddDays(1)).ToList();

                for (DateTime dt = dFrom; dt <= dTo; dt = dt.AddDays(1))
                {
                    Item.Add(dt.ToString("yyyy-MM-dd"));
                }

                for (int i = 0; i < Item.Count; i++)
                {
                    List<TaskViewEntity> task = list.Where(x => x.TACreatedDateTime.ToString("yyyy-MM-dd") == DateTime.Parse(Item[i]).ToString("yyyy-MM-dd")).ToList();

                    ValueCal.Add(new DataItemValue
                    {
                        TasksType = -1,
                        value = task.Count,
                        name = Item[i]
                    });

                    List<TaskViewEntity> taska = displayHelper.GetTasksByTasksType(task, TasksType.MyTaskReadyToDo, LoginUser.UserID);
                    List<TaskViewEntity> taskb = displayHelper.GetTasksByTasksType(task, TasksType.HaveRead, LoginUser.UserID);
                    taska.AddRange(taskb);
                    Value.Add(new DataItemValue
                    {
                        TasksType = 0,
                        value = taska.Count,
                        name = Item[i],
                        Message = GetMessage(taska)
                    });
                }
            }

            //Json格式
            DataItemCal = GetItemString(Item);
            DataValueCal = Helper.CommonHelper.ObjectToJson(ValueCal);
            DataValueCalNot = Helper.CommonHelper.ObjectToJson(Value);

            return list;
        }

        /// <summary>
        /// 转换Json格式
        /// </summary>
        /// <param name="Item"></param>
        /// <returns></returns>
        public string GetItemString(List<string> Item)
        {
            // Joins labels as single-quoted, comma-separated items without brackets: ["a","b"]
            // becomes 'a','b', and an empty list becomes an empty string.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < Item.Count; i++)
            {
                if (i < Item.Count - 1)
                    sb.Append("'" + Item[i] + "',");
                else
                    sb.Append("'" + Item[i] + "'");
            }
            return sb.ToString();
        }

        public string GetMessage(List<TaskViewEntity> task)
        {
            // Detail lines are ordered newest first by CreatedDateTime, which is a different field
            // from the TACreatedDateTime used for filtering and bucketing.
            task = (from x in task
                    orderby x.CreatedDateTime descending
                    select x).ToList();
            StringBuilder sb = new StringBuilder();

            // Each task becomes one "#"-terminated segment, so the front end can split the message
            // on "#".
            foreach (TaskViewEntity TV in task)
                sb.Append("流程号:" + TV.ProcessInstanceID.ToString() + " 标题:" + TV.AppName + " 任务人:" + TV.AssignedToUserName + "(" + TV.CreatedDateTime.ToString("yyyy-MM-dd HH:mm") + ")#");

            // This closing text is always appended, so an empty task list still yields a non-empty
            // message.
            sb.Append("已经是最后一条任务");

            return sb.ToString();
        }
        /// <summary>
        /// One chart point, serialized to JSON for the front end. TasksType holds the enum value in
        /// the single-user view, 100 per user, and 0 or -1 for time buckets. value holds a task
        /// count stored as a float.
        /// </summary>
        public class DataItemValue
        {
            public int TasksType { get; set; }

            public float value { get; set; }

            public string name { get; set; }

            public string Message { get; set; }

            public string Remark { get; set; }
        }
    }
}
