/*
 * Reads the `Test/Leave.xml` designer file through `ProcessModel` and checks every parsed part:
 * the start, task, countersign, gateway, subprocess and end activities, their button, role and
 * user settings, the transitions, and the caching of definitions. Activity GUIDs come from `A(n)`,
 * and `Leave` builds the process entity that points at the file.
 */
using System;
using System.IO;
using System.Linq;
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Common;
using QuavoTra.Engine.Utility;
using QuavoTra.Engine.Xpdl;
using Xunit;

namespace QuavoTra.Tests
{
    public class ProcessModelTests
    {
        /// <summary>
        /// One digit is appended to eleven zeros to make the last twelve-digit group, so only n
        /// from 0 to 9 gives a valid Guid. For example, A(3) ends in `000000000003`.
        /// </summary>
        internal static Guid A(int n) { return new Guid("11111111-0000-0000-0000-00000000000" + n); }

        internal static ProcessEntity Leave(Guid processGUID, string fileName = "Leave.xml")
        {
            return new ProcessEntity { ProcessGUID = processGUID, XmlFilePath = "Test", XmlFileName = fileName };
        }

        [Fact]
        public void ReadsActivitiesOfTheDesignerFile()
        {
            var model = new ProcessModel(Leave(Guid.NewGuid()));

            var start = model.GetStartActivity();
            Assert.Equal(A(1), start.ActivityGUID);
            Assert.Equal("3", start.open);
            Assert.Equal(new[] { "2" }, start.Roles);
            Assert.Equal(5, start.Users.Single().UserID);
            // A sum of zero means none of the Run, Withdraw or Entrust buttons is switched on for
            // the start activity.
            Assert.Equal(0, start.BC.Run + start.BC.Withdraw + start.BC.Entrust);
            Assert.Equal("10", XMLHelper.GetXmlAttribute(start.LocationNode, "left"));

            var sign = model.GetActivity(A(2));
            Assert.Equal(ActivityTypeEnum.TaskNode, sign.ActivityType);
            Assert.Equal(ComplexTypeEnum.Countersign, sign.ActivityTypeDetail.ComplexType);
            Assert.Equal(MergeTypeEnum.Parallel, sign.ActivityTypeDetail.MergeType);
            Assert.Equal(0.5f, sign.ActivityTypeDetail.CompleteOrder);
            Assert.Equal("Lib.Run|Go|Cond", sign.TaskImplementDetail.ModelClass + "|" + sign.TaskImplementDetail.Method + "|" + sign.TaskImplementDetail.methodcondition);
            // The buttons are listed in the order Run, RunStratight, Withdraw, SentBack, Reverse,
            // Entrust.
            Assert.Equal("1,0,1,1,0,1", string.Join(",", sign.BC.Run, sign.BC.RunStratight, sign.BC.Withdraw, sign.BC.SentBack, sign.BC.Reverse, sign.BC.Entrust));
            Assert.Equal(new[] { "3", "4" }, sign.Roles);
            Assert.Equal("李四,王五", string.Join(",", sign.Users.Select(u => u.UserName)));

            var plain = model.GetActivity(A(3));
            Assert.Equal(ComplexTypeEnum.None, plain.ActivityTypeDetail.ComplexType);
            // An activity that is not countersigned has no completion ratio, no implementation,
            // and empty rather than null role and user lists.
            Assert.Null(plain.ActivityTypeDetail.CompleteOrder);
            Assert.Null(plain.TaskImplementDetail);
            Assert.Empty(plain.Roles);
            Assert.Empty(plain.Users);

            var gateway = model.GetActivity(A(4));
            Assert.Equal(GatewaySplitJoinTypeEnum.Split, gateway.GatewaySplitJoinType);
            Assert.Equal(GatewayDirectionEnum.XOr, gateway.GatewayDirectionType);

            // A subprocess node's `subid` attribute is read from the raw XML node, not from a
            // parsed property.
            Assert.Equal("9", XMLHelper.GetXmlAttribute(model.GetXmlActivityNodeFromXmlFile(A(5)).SelectSingleNode("ActivityType"), "subid"));
            Assert.Equal(A(6), model.GetEndActivity().ActivityGUID);
            Assert.Equal(6, model.GetActivityList().Count);
            // An unknown activity GUID returns null rather than throwing.
            Assert.Null(model.GetActivity(Guid.NewGuid()));
        }

        [Fact]
        public void ReadsTransitionsWithConditionAndGroupBehaviour()
        {
            var model = new ProcessModel(Leave(Guid.NewGuid()));
            var list = model.GetTransitionList();

            // The transitions come back in file order, so index 0 is the conditional branch and
            // index 1 is the backward line.
            Assert.Equal(2, list.Count);
            var branch = list[0];
            Assert.Equal(A(4), branch.FromActivityGUID);
            Assert.Equal(A(5), branch.ToActivityGUID);
            Assert.Equal("天数>3", branch.Name);
            Assert.Equal(TransitionTypeEnum.Forward, branch.DirectionType);
            Assert.Equal(ConditionTypeEnum.Expression, branch.Condition.ConditionType);
            Assert.Equal("days > 3", branch.Condition.ConditionText);
            Assert.Equal(2, branch.GroupBehaviour.Priority);
            Assert.Equal(ParallelOptionEnum.XOr, branch.GroupBehaviour.ParallelOption);

            var back = list[1];
            Assert.Equal(TransitionTypeEnum.Backward, back.DirectionType);
            Assert.Equal("150", back.M);
            // A transition without a condition or group behaviour gives null for both.
            Assert.Null(back.Condition);
            Assert.Null(back.GroupBehaviour);
        }

        [Fact]
        public void CachesTheDefinitionUntilRemoved()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Test");
            string file = "Cache" + Guid.NewGuid().ToString("N") + ".xml";
            // The copy under a unique name is edited so that `Leave.xml`, which the other tests
            // read, stays unchanged.
            File.Copy(Path.Combine(folder, "Leave.xml"), Path.Combine(folder, file));
            var entity = Leave(Guid.NewGuid(), file);
            Assert.Equal("申请", new ProcessModel(entity).GetStartActivity().ActivityName);

            File.WriteAllText(Path.Combine(folder, file), File.ReadAllText(Path.Combine(folder, file)).Replace("申请", "填单"));
            // A new model still reports the old name, so the definition came from the cache and
            // not from the edited file.
            Assert.Equal("申请", new ProcessModel(entity).GetStartActivity().ActivityName);

            // After the cached definition for this process GUID is removed, the next model reads
            // the edited file again.
            new ProcessModel(entity.ProcessGUID).RemoveProcessDefinition();
            Assert.Equal("填单", new ProcessModel(entity).GetStartActivity().ActivityName);
        }
    }
}
