/*
 * Exercises DeveloperPackage, which ties a business record (a record GUID plus a process GUID) to
 * a workflow process instance through a WFREFER link row, over the Package.xml definition.
 * PackageFlow registers that process once, seeds its activity statuses, starts records as user 1
 * and reads a record's link row back as one compact string, so each test can assert a record's
 * position in a single line. Most calls take either a record and process GUID or a process
 * instance id alone. The tests try both forms, and also a key with neither, to show that such
 * calls fail through their result rather than by throwing. The tests share one database, so each
 * one starts fresh records with new GUIDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Business.Manager;
using QuavoTra.Engine.Core.Result;
using QuavoTra.Helper;
using Xunit;

namespace QuavoTra.Tests
{
    /// <summary>
    /// The definition Data/Helper/Package.xml: Apply (user 1), Check (user 2), then Approve (role 3
    /// only) where Days>3, else End. Apply, Check and Approve stand for the business statuses 10, 20, 30.
    /// </summary>
    static class PackageFlow
    {
        /// <summary>
        /// A fixed id, so every run reuses one registered process and its seeded statuses. Its
        /// first 24 characters are the prefix that A builds activity ids from.
        /// </summary>
        public static readonly Guid ID = new Guid("e5a00000-0000-0000-0000-000000000000");
        public static readonly string P = ID.ToString();
        /// <summary>
        /// Condition values with Days=1, which is not above 3, so Check leads to End instead of
        /// Approve.
        /// </summary>
        public static readonly Dictionary<string, string> Short = new Dictionary<string, string> { { "Days", "1" } };

        /// <summary>
        /// Runs once, before any PackageFlow member is used, so the process is registered and
        /// seeded before the first test touches it.
        /// </summary>
        static PackageFlow()
        {
            Register(ID, "Helper", "Package");
            var statuses = new WFACTIVITYSTATUSMethod();
            // Seeds statuses for activities 2 to 4 as n*10-10: 2 gives 10, 3 gives 20 and 4 gives
            // 30. The check by ACTIVITYGUID skips rows that already exist, so repeated runs add no
            // duplicates.
            for (int n = 2; n <= 4; n++)
                if (!statuses.GetStatusByProcessGUID(P).Any(s => s.ACTIVITYGUID == A(n)))
                    statuses.InsertStatus(new WFACTIVITYSTATUS { ACTIVITYGUID = A(n), PROCESSGUID = P, STATUS = (n * 10 - 10).ToString() });
        }

        /// <summary>
        /// Inserts a process row pointing at Data/&lt;path&gt;/&lt;name&gt;.xml, but only when the
        /// id is unknown, so registering the same id again does nothing.
        /// </summary>
        public static void Register(Guid id, string path, string name)
        {
            var manager = new ProcessManager();
            if (manager.GetById(id) == null)
                manager.Insert(new ProcessEntity { ProcessGUID = id, ProcessName = name, PageUrl = "3", XmlFilePath = path, XmlFileName = name + ".xml", CreatedDateTime = DateTime.Now, LastUpdatedDateTime = DateTime.Now });
        }

        /// <summary>
        /// Activity n is the process id's first 24 characters followed by n padded to 12 digits;
        /// A(3) is e5a00000-0000-0000-0000-000000000003.
        /// </summary>
        public static string A(int n) { return P.Substring(0, 24) + n.ToString("D12"); }

        // A new record that user 1 starts (under a parent instance); its record id.
        public static string Start(int? parent = null)
        {
            Login.As(1);
            string record = Guid.NewGuid().ToString();
            // A null Message means success: the record is now linked to a new process instance at
            // its first activity.
            Assert.Null(new DeveloperPackage().DeveloperStartProcess(record, P, parent, 1).Message);
            return record;
        }

        /// <summary>
        /// Looks the link row up by record and process GUID; the result is null when that pair has
        /// no link.
        /// </summary>
        public static WFREFER Link(string record) { return new DeveloperPackage().DeveloperGetProcess(record, P, null); }

        // The record's link row: activity number, status, assignees, backward type, process state.
        public static string State(string record)
        {
            var l = Link(record);
            // Substring(35) keeps the last character of the 36-character activity GUID, which is
            // the activity number for A(1) to A(9). A status longer than two characters (an
            // activity id used as the status) shows as "-".
            return string.Join(" ", l.ACTIVITYGUID.Substring(35), l.STATUS.Length > 2 ? "-" : l.STATUS, l.ASSIGNEDTOUSERS, l.BACKWARDTYPE, l.PROCESSSTATE);
        }
    }

    public class DeveloperPackageTests
    {
        /// <summary>
        /// One instance serves the whole test, because every call passes its keys explicitly.
        /// </summary>
        readonly DeveloperPackage pkg = new DeveloperPackage();
        static readonly string P = PackageFlow.P;
        static string A(int n) { return PackageFlow.A(n); }
        static string Start(int? parent = null) { return PackageFlow.Start(parent); }
        static string State(string record) { return PackageFlow.State(record); }

        [Fact]
        public void StartLinksTheRecordAtTheFirstActivityAndAStartThereAgainRunsIt()
        {
            string r = Start();
            var link = PackageFlow.Link(r);
            // The link starts at activity 2 with status 10, assigned to user 1, with backward type
            // 0 and process state 2.
            Assert.Equal("2 10 管理员 0 2", State(r));
            // The creator is stored as the text "1", and a start without a parent leaves
            // PARENT_PROCESSINSTANCEID null.
            Assert.Equal(new object[] { "1", null }, new object[] { link.CREATEDBYUSERID, link.PARENT_PROCESSINSTANCEID });
            var process = pkg.GetProcessInstance(link.PROCESSINSTANCEID);
            // With no app name given, the instance's AppName is the process GUID, and its
            // AppInstanceID matches the link's.
            Assert.Equal(new object[] { link.APPINSTANCEID, P }, new object[] { process.AppInstanceID, process.AppName });
            // Starting an already linked record again runs its pending first step instead of
            // creating a second instance; the record moves to Check, status 20, user 2.
            Assert.Null(pkg.DeveloperStartProcess(r, P, null, 1).Message);
            Assert.Equal("3 20 张三 0 2", State(r));
            // A third start finds no task on the first activity to run, so it reports NotFound.
            Assert.Equal(WfExecutedStatus.NotFound, pkg.DeveloperStartProcess(r, P, null, 1).Status);
            // A start the engine refuses links nothing.
            string unknown = Guid.NewGuid().ToString();
            // The engine's refusal of an unregistered process GUID comes back as an Error status,
            // not as an exception.
            Assert.Equal(WfExecutedStatus.Error, pkg.DeveloperStartProcess(r, unknown, null, 1).Status);
            Assert.Null(pkg.DeveloperGetProcess(r, unknown, null));
        }

        [Fact]
        public void StartJumpFirstStepRunsTheNewRecordOnAndRunsOnlyOneOnTheFirstActivity()
        {
            Login.As(1);
            string r = Guid.NewGuid().ToString();
            // Starts the record and runs its first step in one call. The performer entry sends
            // activity 3 to user 4, and "Leave" becomes the instance's AppName.
            Assert.Null(pkg.DeveloperStartProcessJumpFirstStep(r, P, null, 1, "Leave", A(3) + "*4*王五").Message);
            Assert.Equal("3 20 王五 0 2", State(r));
            Assert.Equal("Leave", pkg.GetProcessInstance(PackageFlow.Link(r).PROCESSINSTANCEID).AppName);
            // A second jump-start for the same record finds nothing on the first activity to run.
            Assert.Equal(WfExecutedStatus.NotFound, pkg.DeveloperStartProcessJumpFirstStep(r, P, null, 1).Status);
            // User 4 sends the record back to the first activity, which gives user 1 a task there
            // again, so the next jump-start runs.
            Assert.Null(pkg.DeveloperSendBackProcess(r, P, null, 4).Message);
            // Without performers, the jump goes to Check's defined user, user 2.
            Assert.Null(pkg.DeveloperStartProcessJumpFirstStep(r, P, null, 1).Message);
            Assert.Equal("3 20 张三 0 2", State(r));
        }

        [Fact]
        public void RunMovesTheRecordToTheGivenPerformersOrStraightToTheDefinedUsers()
        {
            string r = Start();
            // Keyed by process instance alone. With no performers given, the step goes to Check's
            // defined user, user 2.
            Assert.Null(pkg.DeveloperRunProcess(null, null, PackageFlow.Link(r).PROCESSINSTANCEID, 1).Message);
            Assert.Equal("3 20 张三 0 2", State(r));
            // Approve names only a role: straight on fails and the record stays.
            Assert.Equal(WfExecutedStatus.Exception, pkg.DeveloperRunProcess(r, P, null, 2).Status);
            Assert.Equal("3 20 张三 0 2", State(r));
            // Two performer entries for activity 4, users 3 and 4, joined with "+". The link lists
            // both names comma-separated, with status 30.
            Assert.Null(pkg.DeveloperRunProcess(r, P, null, 2, null, A(4) + "*3*李四+" + A(4) + "*4*王五").Message);
            Assert.Equal("4 30 李四,王五 0 2", State(r));
            // The end node completes the process; the record keeps the end node.
            Assert.Null(pkg.DeveloperRunProcess(r, P, null, 4).Message);
            // End (node 5) has no seeded status and no assignees, so the status shows "-", the
            // assignee field is empty (hence the two spaces) and the process state is 4.
            Assert.Equal("5 -  0 4", State(r));
            // A process GUID without a record or instance id resolves no link, so the run reports
            // a message.
            Assert.NotNull(pkg.DeveloperRunProcess(null, P, null, 1).Message);
        }

        [Fact]
        public void ParallelActivitiesAreListedTogetherInTheLinkRow()
        {
            var process = new Guid("f3000000-0000-0000-0000-000000000000");
            PackageFlow.Register(process, "Run", "Parallel");
            string p = process.ToString(), left = p.Substring(0, 24) + "000000000004", right = p.Substring(0, 24) + "000000000005";
            Login.As(1);
            string r = Guid.NewGuid().ToString();
            // A jump-start into the parallel activities 4 and 5, with one performer each, given
            // comma-separated.
            Assert.Null(pkg.DeveloperStartProcessJumpFirstStep(r, p, null, 1, null, left + "*2*张三," + right + "*3*李四").Message);
            var link = pkg.DeveloperGetProcess(r, p, null);
            // Each column of the link row holds one entry per running activity, each entry
            // followed by "#".
            Assert.Equal(new[] { left + "#" + right + "#", "张三#李四#", "0#0#" }, new[] { link.ACTIVITYGUID, link.ASSIGNEDTOUSERS, link.BACKWARDTYPE });
            // With several running activities, the status column holds the same joined ids as
            // ACTIVITYGUID.
            Assert.Equal(link.ACTIVITYGUID, link.STATUS);
        }

        [Fact]
        public void NextPerformersAreTheNextActivitiesUsersAndNullWhereOneHasNone()
        {
            string r = Start();
            // The result maps each next activity id to its performers. From Apply, the next
            // activity is Check, with user 2.
            Assert.Equal(2, pkg.DeveloperGetProcessNext(r, P, null, 1)[Guid.Parse(A(3))].Single().UserID);
            pkg.DeveloperRunProcess(r, P, null, 1);
            // At Check with no conditions the next activity is Approve, which names no users, so
            // the result is null.
            Assert.Null(pkg.DeveloperGetProcessNext(r, P, null, 2));
            // With Days=1 the next activity is End, A(5), which lists user 2.
            var end = pkg.DeveloperGetProcessNext(null, null, PackageFlow.Link(r).PROCESSINSTANCEID, 2, PackageFlow.Short);
            Assert.Equal(2, end[Guid.Parse(A(5))].Single().UserID);
            Assert.Null(pkg.DeveloperGetProcessNext(null, P, null, 1));
        }

        [Fact]
        public void WithdrawTakesTheStepBackUntilTheNextActivityIsHandled()
        {
            string r = Start();
            pkg.DeveloperRunProcess(r, P, null, 1);
            // User 1 withdraws its step by instance id while Check is still unhandled. The link
            // returns to activity 2 with backward type 1.
            Assert.Null(pkg.DeveloperWithdrawProcess(null, null, PackageFlow.Link(r).PROCESSINSTANCEID, 1).Message);
            Assert.Equal("2 10 管理员 1 2", State(r));
            pkg.DeveloperRunProcess(r, P, null, 1);
            pkg.DeveloperRunProcess(r, P, null, 2, null, A(4) + "*3*李四");
            // Once Check has run on to Approve, user 1's withdraw returns a message and the link
            // stays at activity 4.
            Assert.NotNull(pkg.DeveloperWithdrawProcess(r, P, null, 1).Message);
            Assert.Equal("4 30 李四 0 2", State(r));
            Assert.NotNull(pkg.DeveloperWithdrawProcess(null, P, null, 1).Message);
        }

        [Fact]
        public void SendBackReturnsTheRecordToThePreviousActivity()
        {
            string r = Start();
            pkg.DeveloperRunProcess(r, P, null, 1);
            // User 2 at Check sends the record back by instance id. The link returns to activity 2
            // with backward type 2.
            Assert.Null(pkg.DeveloperSendBackProcess(null, null, PackageFlow.Link(r).PROCESSINSTANCEID, 2).Message);
            Assert.Equal("2 10 管理员 2 2", State(r));
            // User 1 now sits at the first activity, so a further send back fails and leaves the
            // link unchanged.
            Assert.NotNull(pkg.DeveloperSendBackProcess(r, P, null, 1).Message);
            Assert.Equal("2 10 管理员 2 2", State(r));
            Assert.NotNull(pkg.DeveloperSendBackProcess(null, P, null, 1).Message);
        }

        [Fact]
        public void ReverseRunsTheCompletedRecordAgain()
        {
            string r = Start();
            pkg.DeveloperRunProcess(r, P, null, 1);
            // With Days=1, Check runs straight to End and completes the process (state 4).
            Assert.Null(pkg.DeveloperRunProcess(r, P, null, 2, PackageFlow.Short).Message);
            Assert.Equal("5 -  0 4", State(r));
            // Reverse reopens the completed process at Check for user 2, with backward type 3 and
            // process state 2.
            Assert.Null(pkg.DeveloperReverseProcess(null, null, PackageFlow.Link(r).PROCESSINSTANCEID).Message);
            Assert.Equal("3 20 张三 3 2", State(r));
            pkg.DeveloperRunProcess(r, P, null, 2, PackageFlow.Short);
            // After running to End a second time, reversing by record key lands in the same place.
            Assert.Null(pkg.DeveloperReverseProcess(r, P, null).Message);
            Assert.Equal("3 20 张三 3 2", State(r));
            Assert.NotNull(pkg.DeveloperReverseProcess(null, P, null).Message);
        }

        [Fact]
        public void SaveRewritesTheLinkRowFromTheRunningProcess()
        {
            string r = Start();
            var link = PackageFlow.Link(r);
            // Writes a wrong status into the link row directly, so the save can be seen restoring
            // it.
            link.STATUS = "x";
            new WFREFERMethod().UpdateProcess(link);
            Assert.Equal(WfExecutedStatus.Success, pkg.DeveloperSaveProcess(r, P, null).Status);
            // The save rewrote STATUS from the running activity's seeded status, 10.
            Assert.Equal("10", PackageFlow.Link(r).STATUS);
            Assert.Equal(WfExecutedStatus.Success, pkg.DeveloperSaveProcess(null, null, link.PROCESSINSTANCEID).Status);
            // A process without a link row, or no key, saves nothing.
            var unlinked = new FlowHelper().FlowStartProcess(P, "Test", new DeveloperHelper().DeveloperGetAppInstanceID());
            Assert.Equal(WfExecutedStatus.Error, pkg.DeveloperSaveProcess(null, null, unlinked.ProcessInstanceID).Status);
            Assert.Equal(WfExecutedStatus.Error, pkg.DeveloperSaveProcess(null, P, null).Status);
        }

        [Fact]
        public void GetProcessFindsTheLinkAndWithParentAddsItsDescendants()
        {
            // Three generations: b is started under a and c under b. The unrelated record started
            // next must not show up in the results.
            var a = PackageFlow.Link(Start());
            var b = PackageFlow.Link(Start(a.PROCESSINSTANCEID));
            var c = PackageFlow.Link(Start(b.PROCESSINSTANCEID));
            Start();
            Assert.Equal(a.PROCESSINSTANCEID, b.PARENT_PROCESSINSTANCEID);
            Assert.Equal(b.RECORDGUID, pkg.DeveloperGetProcess(null, null, b.PROCESSINSTANCEID).RECORDGUID);
            // With a parent, the lookup walks down from a and gives a, b and c in that order,
            // leaving out the unrelated record.
            Assert.Equal(new[] { a.PROCESSINSTANCEID, b.PROCESSINSTANCEID, c.PROCESSINSTANCEID }, pkg.DeveloperGetProcessWithParent(a.RECORDGUID, P, null).Select(x => x.PROCESSINSTANCEID));
            // Starting from b leaves out its ancestor a.
            Assert.Equal(new[] { b.PROCESSINSTANCEID, c.PROCESSINSTANCEID }, pkg.DeveloperGetProcessWithParent(null, null, b.PROCESSINSTANCEID).Select(x => x.PROCESSINSTANCEID));
            Assert.Null(pkg.DeveloperGetProcess(null, P, null));
            // Without a record or instance id the result is null, whereas an unknown record gives
            // an empty list (next test).
            Assert.Null(pkg.DeveloperGetProcessWithParent(null, P, null));
        }

        [Fact]
        public void ARecordWithoutALinkOrATaskToActOnFailsInsteadOfThrowing()
        {
            string none = Guid.NewGuid().ToString();
            Assert.Equal(WfExecutedStatus.Error, pkg.DeveloperRunProcess(none, P, null, 1).Status);
            Assert.Equal(WfExecutedStatus.Error, pkg.DeveloperWithdrawProcess(none, P, null, 1).Status);
            Assert.Equal(WfExecutedStatus.Error, pkg.DeveloperSendBackProcess(none, P, null, 1).Status);
            Assert.Equal(WfExecutedStatus.Error, pkg.DeveloperReverseProcess(none, P, null).Status);
            Assert.Equal(WfExecutedStatus.Error, pkg.DeveloperSaveProcess(none, P, null).Status);
            // An unlinked record gets a view without an iframe.
            Assert.DoesNotContain("iframe", pkg.DeveloperViewProcess(none, P, null));
            // Zero instances updated.
            Assert.Equal(0, pkg.UpdateProcessState(5, none, P, null));
            Assert.Null(pkg.DeveloperGetProcessNext(none, P, null, 1));
            Assert.Empty(pkg.DeveloperGetProcessWithParent(none, P, null));
            // Without a user: no step done yet to withdraw, and no task left once the process ends.
            string r = Start();
            Assert.Equal(WfExecutedStatus.NotFound, pkg.DeveloperWithdrawProcess(r, P, null, null).Status);
            pkg.DeveloperRunProcess(r, P, null, 1);
            Assert.Null(pkg.DeveloperRunProcess(r, P, null, 2, PackageFlow.Short).Message);
            Assert.Equal(WfExecutedStatus.NotFound, pkg.DeveloperRunProcess(r, P, null, null).Status);
            Assert.Equal(WfExecutedStatus.NotFound, pkg.DeveloperSendBackProcess(r, P, null, null).Status);
            Assert.Null(pkg.DeveloperGetProcessNext(r, P, null, null));
            // The completed process has no running node left.
            Assert.Empty(new DeveloperHelper().DeveloperGetRunningNodeList(PackageFlow.Link(r).APPINSTANCEID, P, true));
        }

        [Fact]
        public void ViewProcessIsAnIframeOfTheProcessView()
        {
            string r = Start();
            int id = PackageFlow.Link(r).PROCESSINSTANCEID;
            // The iframe opens the process view page for this instance id with TaskID 0. The
            // record key and the instance id give the same start of the answer.
            string view = "<iframe src='/CIS.MES.Site/QuavoTra.Web/WFDesign/Design/ViewFlow.aspx?ProcessInstanceID=" + id + "&TaskID=0'";
            Assert.StartsWith(view, pkg.DeveloperViewProcess(r, P, null));
            Assert.StartsWith(view, pkg.DeveloperViewProcess(null, null, id));
            // Without a record or instance id there is no iframe.
            Assert.DoesNotContain("iframe", pkg.DeveloperViewProcess(null, P, null));
        }

        [Fact]
        public void UpdateProcessStateSetsTheInstancesState()
        {
            string r = Start();
            int id = PackageFlow.Link(r).PROCESSINSTANCEID;
            // Returns the number of instances updated, 1, and sets the state exactly to the value
            // given.
            Assert.Equal(1, pkg.UpdateProcessState(5, r, P, null));
            Assert.Equal(5, pkg.GetProcessInstance(id).ProcessState);
            Assert.Equal(1, pkg.UpdateProcessState(2, null, null, id));
            Assert.Equal(2, pkg.GetProcessInstance(id).ProcessState);
            // No resolvable key, so no instance is updated and the count is 0.
            Assert.Equal(0, pkg.UpdateProcessState(5, null, P, null));
        }

        [Fact]
        public void NextStatusCodeIsTheStatusOfTheActivityTheStatusLeadsTo()
        {
            // Status 10 belongs to Apply, whose next activity, Check, has status 20.
            Assert.Equal("20", pkg.GetNextStatusCode(PackageFlow.ID, "10"));
            // From 20 (Check), Days=5 exceeds 3, so the next activity is Approve, with status 30.
            Assert.Equal("30", pkg.GetNextStatusCode(PackageFlow.ID, "20", new Dictionary<string, string> { { "Days", "5" } }));
            // An activity without a status gives its id; no next activity or an unknown status, "".
            Assert.Equal(A(5), pkg.GetNextStatusCode(PackageFlow.ID, "20", PackageFlow.Short));
            Assert.Equal("", pkg.GetNextStatusCode(PackageFlow.ID, "20", new Dictionary<string, string>()));
            Assert.Equal("", pkg.GetNextStatusCode(PackageFlow.ID, "99"));
        }
    }
}
