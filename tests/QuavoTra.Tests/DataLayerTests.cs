/*
 * Runs the data layer against a live database: the LY insert, update and delete extensions on the
 * shared repository, composite keys, column attributes, sessions and their transactions,
 * sequences, and the SQL Server and Oracle spellings that the product's SQL uses. Tests that need
 * fresh keys take them from NextId or from the table sequence, so rows left behind by earlier runs
 * rarely collide. Some tests write through a session that is never committed explicitly; they rely
 * on the session committing when it is disposed, which SessionCommitsOnDisposeUnlessRolledBack
 * checks.
 */
using Dapper;
using DapperExtensions;
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Data;
using QuavoTra.Engine.Utility;
using QuavoTra.Helper;
using System;
using System.Linq;
using Xunit;

namespace QuavoTra.Tests
{
    public class DataLayerTests
    {
        /// <summary>
        /// Every column except ISREADONLY is a key, so an update or delete by key can match exactly
        /// one row.
        /// </summary>
        [Table("WFFORMROLE")]
        public class FormRole
        {
            [IsKey] public int FORM_ID { get; set; }
            [IsKey] public string PROCESSGUID { get; set; }
            [IsKey] public string ACTIVITYGUID { get; set; }
            public int ISREADONLY { get; set; }
            [IsKey] public string CONTROLID { get; set; }
        }

        /// <summary>
        /// The test that uses this class sets LAYOUTHTML and still expects the insert to succeed,
        /// so an [IsRead] property must not be written as a column.
        /// </summary>
        [Table("WFFORM")]
        public class Form
        {
            [IsKey] public int FORM_ID { get; set; }
            public string FORM_NAME { get; set; }
            [IsRead] public string LAYOUTHTML { get; set; }
        }

        /// <summary>
        /// One repository is shared by all tests of the class.
        /// </summary>
        private static readonly Repository Repo = RepositoryFactory.CreateRepository();

        /// <summary>
        /// A null parent marks a root. For example, NewRefer(300000123) gives RECORDGUID
        /// "R300000123" and STATUS "open", which the history test checks after the copy.
        /// </summary>
        private static WFREFER NewRefer(int id, int? parent = null)
        {
            return new WFREFER { PROCESSINSTANCEID = id, RECORDGUID = "R" + id, STATUS = "open", PARENT_PROCESSINSTANCEID = parent, UPDATETIME = DateTime.Now };
        }

        /// <summary>
        /// The ids are random rather than taken from a sequence. Tests add small offsets to them
        /// (+1, +2, +5000) for related rows, which stays well inside int.
        /// </summary>
        private static int NextId() { return new Random().Next(300000000, 400000000); }

        [Fact]
        public void SortHelperRoundTripsThroughTheExtensions()
        {
            var helper = new SortHelper();
            // The Guid in SORT_TYPE makes the type unique to this run, so GetList on it must find
            // exactly this row.
            var sort = new SortHelper.WFSORT { SORT_NAME = "Finance", SORT_TYPE = "T" + Guid.NewGuid() };
            Assert.Equal(1, helper.Add(sort));
            sort.SORT_NAME = "Accounts";
            Assert.Equal(1, helper.Update(sort));
            // Only SORT_ID is set on the probe, so this relies on Add having written the new id
            // back into sort.
            Assert.Equal("Accounts", helper.Get(new SortHelper.WFSORT { SORT_ID = sort.SORT_ID }).SORT_NAME);
            Assert.Single(helper.GetList(sort.SORT_TYPE));
            Assert.Equal(1, helper.Delete(sort));
            Assert.Null(helper.Get(sort));
        }

        [Fact]
        public void CompositeKeyUpdateAndDeleteTouchOnlyTheirRow()
        {
            // The two rows share FORM_ID, PROCESSGUID and ACTIVITYGUID and differ only in
            // CONTROLID.
            int form = Repo.GetSequenceBytablename("WFFORM", "FORM_ID");
            var a = new FormRole { FORM_ID = form, PROCESSGUID = "p", ACTIVITYGUID = "a", CONTROLID = "c1" };
            var b = new FormRole { FORM_ID = form, PROCESSGUID = "p", ACTIVITYGUID = "a", CONTROLID = "c2" };
            Repo.LYInsert(a);
            Repo.LYInsert(b);
            a.ISREADONLY = 1;
            // An update keyed on FORM_ID alone would match both rows and return 2; the test needs
            // all four keys to be used.
            Assert.Equal(1, Repo.LYUpdate(a));
            Assert.Equal(1, Repo.LYDelete(b));
            // Only FORM_ID is filtered on, so this select would also see b if the delete had hit
            // the wrong row.
            var rows = Repo.Query<FormRole>("select * from WFFORMROLE where FORM_ID=@FORM_ID", new { FORM_ID = form }).ToList();
            Assert.Equal("c1", rows.Single().CONTROLID);
            Assert.Equal(1, rows.Single().ISREADONLY);
        }

        [Fact]
        public void NoUpdateColumnsKeepTheirValueAndReadPropertiesAreNoColumns()
        {
            int id = NextId();
            var refer = NewRefer(id, id + 1);
            Repo.LYInsert(refer, null);
            refer.PARENT_PROCESSINSTANCEID = id + 2;
            refer.STATUS = "done";
            Repo.LYUpdate(refer, null);
            var stored = Repo.Query<WFREFER>("select * from WFREFER where PROCESSINSTANCEID=@id", new { id }).Single();
            Assert.Equal("done", stored.STATUS);
            // The update wrote the STATUS change but left the parent at id + 1 instead of the id +
            // 2 set on the object; the test expects that column to be skipped by updates.
            Assert.Equal(id + 1, stored.PARENT_PROCESSINSTANCEID);

            var form = new Form { FORM_ID = Repo.GetSequenceBytablename("WFFORM", "FORM_ID"), FORM_NAME = "f", LAYOUTHTML = "<p/>" };
            Assert.Equal(1, Repo.LYInsert(form));
            Assert.Equal("f", Repo.GetById<Form>(form.FORM_ID).FORM_NAME);
        }

        [Fact]
        public void DerivedObjectIsCopiedIntoTheBaseTypesTableWithItsOwnValues()
        {
            int id = NextId();
            var refer = NewRefer(id);
            using (var session = SessionFactory.CreateSession())
            {
                // Insert, delete and a second insert run on one connection and transaction, so the
                // delete sees the row the first insert made.
                Repo.LYInsert<WFREFER>(session.Connection, refer, session.Transaction);
                Repo.LYDelete<WFREFER>(session.Connection, refer, session.Transaction);
                // The table is chosen by the generic argument, not by the object's runtime type,
                // so the WFREFER object is written into WFREFER_History.
                Repo.LYInsert<WFREFERHistory>(session.Connection, refer, session.Transaction);
            }
            var history = Repo.Query<WFREFERHistory>("select * from WFREFER_History where PROCESSINSTANCEID=@id", new { id }).Single();
            Assert.Equal("R" + id, history.RECORDGUID);
            Assert.Equal("open", history.STATUS);
            Assert.Empty(Repo.Query<WFREFER>("select * from WFREFER where PROCESSINSTANCEID=@id", new { id }));
        }

        [Fact]
        public void SessionCommitsOnDisposeUnlessRolledBack()
        {
            // The offset of 5000 keeps the two ids apart.
            int kept = NextId(), dropped = kept + 5000;
            using (var session = SessionFactory.CreateSession())
            {
                // The session is disposed without any commit call; the row must still be there
                // afterwards.
                session.Connection.LYInsert(NewRefer(kept), session.Transaction);
            }
            using (var session = SessionFactory.CreateSession())
            {
                session.Connection.LYInsert(NewRefer(dropped), session.Transaction);
                session.RollbackTransaction();
            }
            Assert.Single(Repo.Query<WFREFER>("select * from WFREFER where PROCESSINSTANCEID=@kept", new { kept }));
            Assert.Empty(Repo.Query<WFREFER>("select * from WFREFER where PROCESSINSTANCEID=@dropped", new { dropped }));
        }

        [Fact]
        public void SequencesGiveTheNextValue()
        {
            var repo = RepositoryFactory.CreateRepository();
            // The test expects consecutive values, e.g. 41 and then 42, which holds only if
            // nothing else draws from WFAPP_SQ between the two calls.
            int first = ConfigHelper.GetSQ(repo, "WFAPP_SQ");
            Assert.Equal(first + 1, ConfigHelper.GetSQ(repo, "WFAPP_SQ"));
        }

        [Fact]
        public void SqlServerAndOracleFormsRunOnPostgreSql()
        {
            // This builds a chain: root has no parent, root + 1 has parent root, and root + 2 has
            // parent root + 1.
            int root = NextId();
            Repo.LYInsert(NewRefer(root));
            Repo.LYInsert(NewRefer(root + 1, root));
            Repo.LYInsert(NewRefer(root + 2, root + 1));
            using (var session = SessionFactory.CreateSession())
            {
                var conn = session.Connection;
                // @@IDENTITY must give the ID of the WF_DEMO_TEST row just inserted by the same
                // command text.
                int identity = Convert.ToInt32(conn.ExecuteScalar("insert into WF_DEMO_TEST(Title) values('t');select @@IDENTITY;", null, session.Transaction));
                Assert.Equal("t", conn.ExecuteScalar<string>("select Title from WF_DEMO_TEST where ID=" + identity, null, session.Transaction));

                // The parameter uses the Oracle ':' prefix, and getdate() fills both time columns.
                conn.Execute("INSERT INTO WFFORMINSTANCE(ProcessInstanceID,FORM_ID,FORM_VALUE,UPDATETIME,CREATETIME) VALUES(" + root + ",1,:FORM_VALUE,getdate(),getdate())", new { FORM_VALUE = "v" }, session.Transaction);
                Assert.Equal(1, conn.ExecuteScalar<int>("select count(*) from WFFORMINSTANCE where ProcessInstanceID=" + root + " and CREATETIME is not null", null, session.Transaction));

                // The SET target is qualified with the table alias t, a form PostgreSQL rejects as
                // written.
                conn.Execute("update WFREFER t set t.STATUS='closed' where t.PROCESSINSTANCEID=" + root, null, session.Transaction);
                Assert.Equal("closed", conn.ExecuteScalar<string>("select STATUS from WFREFER where PROCESSINSTANCEID=" + root, null, session.Transaction));

                // Starting at root + 1, each step takes the rows whose PARENT_PROCESSINSTANCEID
                // equals the previous row's id. That gives root + 1 and then root + 2, but not
                // root, since the walk goes only from parents to children.
                string sql = "select t.* from WFREFER t start with t.PROCESSINSTANCEID='" + (root + 1) + "' connect by prior t.PROCESSINSTANCEID = t.PARENT_PROCESSINSTANCEID";
                // The order of rows from the hierarchy is not fixed, so the ids are sorted before
                // they are compared.
                Assert.Equal(new[] { root + 1, root + 2 }, conn.Query<WFREFER>(sql, null, session.Transaction).Select(x => x.PROCESSINSTANCEID).OrderBy(x => x));
            }
        }
    }
}
