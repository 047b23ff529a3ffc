using System;
using System.Collections.Generic;
using System.Linq;
using QuavoTra.Engine.Data;
using QuavoTra.Engine.Utility;

namespace QuavoTra.Message
{
    /// <summary>
    /// Reminders to users, kept in WfUserMessage (Remind/UserMessage.aspx lists the login user's).
    /// </summary>
    public static class MessageAlert
    {
        /// <summary>
        /// Stores one reminder for each of the given users.
        /// </summary>
        public static void RemindUserMessageNotify(List<int> userIDs, string title, string content, string url)
        {
            string p = ConfigHelper.ParameterPrefix;
            using (IDbSession session = SessionFactory.CreateSession())
            {
                RepositoryFactory.CreateRepository().Execute(session.Connection,
                    "insert into WfUserMessage (UserID, Title, Content, Url, CreatedDateTime) values (" + p + "UserID, " + p + "Title, " + p + "Content, " + p + "Url, " + p + "CreatedDateTime)",
                    userIDs.Distinct().Select(id => new { UserID = id, Title = title, Content = content, Url = url, CreatedDateTime = DateTime.Now }), session.Transaction);
            }
        }
    }
}
