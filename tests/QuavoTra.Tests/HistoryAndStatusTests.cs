/*
 * Checks two data paths against the live database: moving a finished process instance's link row
 * and tasks into the history tables, and the insert, update, read and delete cycle of activity
 * status rows. The `Count` helper opens its own session for each query, so every count sees only
 * what has been written by then.
 */
using System;
using Dapper;
using QuavoTra.Engine.Data;
using QuavoTra.Helper;
using Xunit;

namespace QuavoTra.Tests
{
    public class HistoryAndStatusTests
    {
        /// <summary>
        /// Counts the rows of the given table that belong to one process instance; the table name
        /// goes into the SQL text and the id goes in as a parameter.
        /// </summary>
        static int Count(string table, int id)
        {
            using (var s = SessionFactory.CreateSession())
                return s.Connection.ExecuteScalar<int>("select count(*) from " + table + " where PROCESSINSTANCEID=@id", new { id });
        }

        [Fact]
        public void HistoryMovesTheLinkRowAndTasksOfAFinishedProcess()
        {
            var pkg = new DeveloperPackage();
            string r = PackageFlow.Start();
            pkg.DeveloperRunProcess(r, PackageFlow.P, null, 1);
            // The second run, with `PackageFlow.Short`, carries the record past its last step, so
            // the instance that the history move acts on is finished.
            pkg.DeveloperRunProcess(r, PackageFlow.P, null, 2, PackageFlow.Short);
            int id = PackageFlow.Link(r).PROCESSINSTANCEID;
            new DeveloperHistory().DeleteWfreferAndWfTasks(id);
            Assert.Null(pkg.DeveloperGetProcess(null, null, id));
            // Expected counts: the single link row leaves `WFREFER` for `WFREFER_History`, and the
            // two tasks (one for each run) all leave `WfTasks` for `WfTasks_History`.
            Assert.Equal(new[] { 0, 1, 0, 2 }, new[] { Count("WFREFER", id), Count("WFREFER_History", id), Count("WfTasks", id), Count("WfTasks_History", id) });
            using (var s = SessionFactory.CreateSession())
                Assert.Equal(r, s.Connection.ExecuteScalar<string>("select RECORDGUID from WFREFER_History where PROCESSINSTANCEID=@id", new { id }));
        }

        [Fact]
        public void StatusRowsAreInsertedUpdatedReadByProcessAndDeleted()
        {
            var method = new WFACTIVITYSTATUSMethod();
            string process = Guid.NewGuid().ToString();
            var status = new WFACTIVITYSTATUS { ACTIVITYGUID = Guid.NewGuid().ToString(), PROCESSGUID = process, STATUS = "a" };
            Assert.Equal(1, method.InsertStatus(status));
            status.STATUS = "b";
            Assert.Equal(1, method.UpdateStatus(status));
            // `Assert.Single` also proves that the update changed the existing row and did not add
            // a second row for the process.
            Assert.Equal("b", Assert.Single(method.GetStatusByProcessGUID(process)).STATUS);
            Assert.Equal(1, method.DeleteStatus(status));
            Assert.Empty(method.GetStatusByProcessGUID(process));
        }
    }
}
