/*
 * Checks that sending one reminder to a list of users stores a single `WfUserMessage` row per
 * distinct user, even when the same id appears twice in the list.
 */
using System.Collections.Generic;
using QuavoTra.Engine.Data;
using QuavoTra.Message;
using Xunit;

namespace QuavoTra.Tests
{
    public class MessageAlertTests
    {
        [Fact]
        public void RemindUserMessageNotifyStoresOneReminderPerUser()
        {
            string title = System.Guid.NewGuid().ToString();
            MessageAlert.RemindUserMessageNotify(new List<int> { 3, 4, 3 }, title, "审批", "");
            // The unique title selects only this test's rows, and ordering by UserID makes the
            // joined text predictable.
            var stored = RepositoryFactory.CreateRepository().Query<string>("select UserID || ' ' || Content from WfUserMessage where Title=@title order by UserID", new { title });
            Assert.Equal("3 审批,4 审批", string.Join(",", stored));
        }
    }
}
