/*
 * Covers the form layer. WfFormLayout saves, copies and deletes form definitions, both in the
 * WFFORM table and in its XML file. WFFORMROLE rows make elements read-only for one process
 * activity. SaveFlowFormInstance stores posted values as JSON in WFFORMINSTANCE and also as a row
 * of the form's own table, named by FORM_DESC. The tests build a form, start a process whose
 * activity opens it, save instances through that activity, and read both stores back as a single
 * string. Data sets are SQL texts stored per form, whose :FLOW. and :FORM. parameters are filled
 * from an instance.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml;
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Xpdl;
using QuavoTra.Helper;
using QuavoTra.Helper.DBHelper;
using QuavoTra.Helper.Entity;
using Xunit;
using DS = QuavoTra.Helper.FormHelper.WfFormData.WFFORMDS;
using Layout = QuavoTra.Helper.FormHelper.WfFormLayout;
using Role = QuavoTra.Helper.FormHelper.WFFORMROLE;

namespace QuavoTra.Tests
{
    /// <summary>
    /// Forms in WFFORM with their layouts in the WorkflowForm file; their instances in WFFORMINSTANCE
    /// and in the form's own table (FORM_DESC); element roles; data sets.
    /// </summary>
    public class FormHelperTests
    {
        /// <summary>
        /// The element list saved with every form: text, textarea, checkbox and the save button
        /// whose role controls whether drafts are saved.
        /// </summary>
        const string Elements = "{list:[{id:'kind',type:'text',value:'a'},{id:'note',type:'textarea',value:'none'},{id:'ok',type:'checkbox',value:'1'},{id:'Btn_CisSaveForm',type:'button'}]}";
        /// <summary>
        /// A shared layout object; its physicalFileName is the XML file that InFile reads.
        /// </summary>
        static readonly Layout Forms = new Layout();

        /// <summary>
        /// Creates the table named in FORM_DESC, with one column per element plus the flow keys,
        /// before any test stores an instance.
        /// </summary>
        static FormHelperTests()
        {
            DBFactory.CreateDBHelperInstance().ExecuteNonQuery("create table if not exists WF_TEST_LEAVE (kind varchar(50), note varchar(50), ok varchar(10), PROCESSINSTANCEID int, FORM_ID int, APPINSTANCEID int, PROCESSGUID varchar(100), UPDATETIME timestamp, CREATETIME timestamp)", null);
        }

        static Layout.WFFORM NewForm()
        {
            var form = new Layout.WFFORM { FORM_NAME = "Leave", FORM_DESC = "WF_TEST_LEAVE", LAYOUT = "<div/>", LAYOUTHTML = "<p/>", LAYOUTHTMLElement = Elements };
            // SaveForm returns the form's id and sets FORM_ID on the object passed in, which the
            // tests read afterwards.
            Assert.True(Forms.SaveForm(form) > 0);
            return form;
        }

        /// <summary>
        /// Posted values carry no type; the checkbox adds checked 'true'.
        /// </summary>
        static string Post(string kind) { return "{list:[{id:'kind',value:'" + kind + "'},{id:'note',value:'mine'},{id:'ok',value:'1',checked:'true'}]}"; }

        // A task at Ask of a process whose form is the given one, and its form activity as WFBasePage finds it.
        static TaskViewEntity Task(int form, out ActivityEntity activity)
        {
            Login.As(1);
            // The page URL joins the form id and the page with '#'; GetFormID splits it back into
            // the frame page and the open form id.
            var task = TreeProcess.Start(1, TreeProcess.Register(Guid.NewGuid(), form + "#Leave.aspx"));
            string frame;
            activity = Forms.GetFormID(task.ProcessGUID, task.ActivityGUID, out frame, TasksType.Other);
            Assert.Equal(new object[] { "Leave.aspx", form.ToString(), TreeProcess.Ask }, new object[] { frame, activity.open, activity.ActivityGUID });
            // An activity may name its own form; a start takes the start activity.
            Assert.Equal("9 Small.aspx", Forms.GetFormID(task.ProcessGUID, TreeProcess.A(4), out frame, TasksType.Other).open + " " + frame);
            Assert.Equal(TreeProcess.A(1), Forms.GetFormID(task.ProcessGUID, Guid.Empty, out frame, TasksType.MyProcessStart).ActivityGUID);
            return task;
        }

        // The instance's values and its row in the form's own table.
        static string Stored(TaskViewEntity task)
        {
            var instance = Forms.GetFormINSTANCEByProcessInstanceID(task.ProcessInstanceID).Single();
            // The first three values, each followed by its Checked flag, which is empty unless it
            // was set.
            var values = CommonHelper.JsonToObject<Layout.FORM_VALUELIST>(instance.FORM_VALUE).list.Take(3).Select(v => v.value + v.Checked);
            // The row of the form's table for this process and app instance; Single fails if the
            // saves wrote two rows.
            var row = DBFactory.CreateDBHelperInstance().ExecuteDataSet("select kind, note, ok from WF_TEST_LEAVE where PROCESSINSTANCEID=" + task.ProcessInstanceID + " and APPINSTANCEID=" + task.AppInstanceID).Tables[0].Rows.Cast<DataRow>().Single();
            return string.Join(" ", values) + " | " + string.Join(" ", row.ItemArray);
        }

        static int InFile(int form)
        {
            var doc = new XmlDocument();
            doc.Load(Forms.physicalFileName);
            // Counts the Form nodes with this id in the layout file: 1 after a save, 0 after a
            // delete.
            return doc.SelectNodes("Package/FormList/Form[@FORM_ID='" + form + "']").Count;
        }

        [Fact]
        public void FormsAreSavedCopiedAndDeletedWithTheirLayouts()
        {
            var form = NewForm();
            int id = form.FORM_ID;
            form.FORM_NAME = "Leave 2";
            form.LAYOUTHTML = "<b/>";
            // Saving an existing form returns the same id and updates it in place.
            Assert.Equal(id, Forms.SaveForm(form));
            var saved = Forms.GetFormByID(id);
            Assert.Equal(new[] { "Leave 2", "WF_TEST_LEAVE", "<div/>", "<b/>", Elements }, new[] { saved.FORM_NAME, saved.FORM_DESC, saved.LAYOUT, saved.LAYOUTHTML, saved.LAYOUTHTMLElement });
            Assert.Equal(1, InFile(id));
            // A copy, as the designer makes one: the form saved again without its id.
            saved.FORM_ID = 0;
            int copy = Forms.SaveForm(saved);
            Assert.Equal("<b/>", Forms.GetFormByID(copy).LAYOUTHTML);
            // The copy heads the form list, ahead of the original.
            Assert.Equal(new[] { copy, id }, Forms.GetFormList().Select(f => f.FORM_ID).Take(2));
            Forms.DeleteForm(new Layout.WFFORM { FORM_ID = copy });
            Assert.DoesNotContain(copy, Forms.GetFormList().Select(f => f.FORM_ID));
            // The delete removes the copy from the file and leaves the original in place.
            Assert.Equal(new[] { 0, 1 }, new[] { InFile(copy), InFile(id) });
            // Saving a form no longer there saves nothing; a new form never takes a deleted form's number.
            Assert.Equal(0, Forms.SaveForm(saved));
            Assert.Equal(0, InFile(copy));
            saved.FORM_ID = 0;
            // A new form gets an id greater than the deleted copy's.
            Assert.True(Forms.SaveForm(saved) > copy);
        }

        [Fact]
        public void InstancesAreSavedAndUpdatedByTheActivitysElementRoles()
        {
            int form = NewForm().FORM_ID;
            ActivityEntity activity;
            var task = Task(form, out activity);
            var roles = new FormHelper.ELEMethod();
            var note = new Role { FORM_ID = form, PROCESSGUID = task.ProcessGUID.ToString(), ACTIVITYGUID = TreeProcess.Ask.ToString(), CONTROLID = "note", ISREADONLY = 1 };
            // Saving a role returns 1; this role makes note read-only at Ask.
            Assert.Equal(1, roles.SaveWFFORMROLE(note));
            // GetELEENTITY gives the form's elements with the activity's roles merged in.
            Assert.Equal(1, roles.GetELEENTITY(form, note.PROCESSGUID, note.ACTIVITYGUID).list.Single(e => e.id == "note").ISREADONLY);
            // A draft when submit is false and a submission when true; the result is the number of
            // rows saved.
            Func<string, bool, int> save = (kind, submit) => Forms.SaveFlowFormInstance(task.AppInstanceID, task.ProcessInstanceID, activity, Post(kind), submit);
            // Drafts: a read-only element keeps the form's value.
            Assert.Equal(1, save("b", false));
            // note keeps the form's value 'none' instead of the posted 'mine'. The checkbox is
            // stored as value 1 with Checked true in the JSON, but as 'true' in the table.
            Assert.Equal("b none 1true | b none true", Stored(task));
            Assert.Equal(1, save("c", false));
            Assert.Equal("c none 1true | c none true", Stored(task));
            // With its save button read-only a draft is not saved, a submission is.
            roles.SaveWFFORMROLE(new Role { FORM_ID = form, PROCESSGUID = note.PROCESSGUID, ACTIVITYGUID = note.ACTIVITYGUID, CONTROLID = "Btn_CisSaveForm", ISREADONLY = 1 });
            note.ISREADONLY = 0;
            // Saving a role for the same element again updates it, so note is now editable.
            Assert.Equal(1, roles.SaveWFFORMROLE(note));
            // The refused draft returns 0, and both stores keep c.
            Assert.Equal(0, save("d", false));
            Assert.Equal("c none 1true | c none true", Stored(task));
            Assert.Equal(1, save("d", true));
            // The submission also takes the now-editable note.
            Assert.Equal("d mine 1true | d mine true", Stored(task));
        }

        // The data sets' JSON texts in name order.
        static string Data(int form, Layout.WFFORMINSTANCE instance)
        {
            // Splits the answer on its separator and sorts it, so the assertion does not depend on
            // the order of the data sets.
            return string.Join("叒", Forms.GetFORM_DBData(form, instance).Split('叒').OrderBy(d => d));
        }

        [Fact]
        public void DataSetsTakeFlowAndFormParametersFromTheInstance()
        {
            int form = NewForm().FORM_ID;
            ActivityEntity activity;
            var task = Task(form, out activity);
            Forms.SaveFlowFormInstance(task.AppInstanceID, task.ProcessInstanceID, activity, Post("b"), true);
            var instance = Forms.GetFormINSTANCEByProcessInstanceID(task.ProcessInstanceID).Single();
            var data = new FormHelper.WfFormData();
            // No data sets yet, so the answer is an empty string.
            Assert.Equal("", Forms.GetFORM_DBData(form, instance));
            var mine = new DS { FORM_ID = form, DS_NAME = "mine", DS_SQL = "select note from WF_TEST_LEAVE" };
            // UpdateDs adds a data set the first time; later calls for the same form and name
            // replace its SQL, so mine exists only once.
            Assert.Equal(1, data.UpdateDs(mine));
            // :FLOW. parameters come from the instance, and :FORM. parameters from its stored
            // element values.
            mine.DS_SQL = "select note from WF_TEST_LEAVE where PROCESSINSTANCEID = :FLOW.PROCESSINSTANCEID and kind = :FORM.kind";
            Assert.Equal(1, data.UpdateDs(mine));
            data.UpdateDs(new DS { FORM_ID = form, DS_NAME = "app", DS_SQL = "select count(*) as n from WFFORMINSTANCE where FORM_ID = :FLOW.FORM_ID and AppInstanceID = :FLOW.APPINSTANCEID and ProcessGUID = :FLOW.PROCESSGUID" });
            // Each data set comes back as JSON keyed by its DS_NAME. app counts one instance, and
            // mine finds the note 'mine' through kind b.
            Assert.Equal("{\"app\":[{\"n\":1}]}叒{\"mine\":[{\"note\":\"mine\"}]}", Data(form, instance));
            // Before any instance (a process being started) the parameters are empty.
            Assert.Equal("{\"app\":[{\"n\":0}]}叒{\"mine\":[]}", Data(form, null));
            Assert.Equal(1, data.DeleteDs(mine));
            Assert.Equal("app", data.GetDSByFORM_ID(form).Single().DS_NAME);
        }
    }
}
