/*
 * Stores workflow form definitions, per-activity control settings, data-source SQL and filled-in
 * form instances, and reads them back. A form's metadata row comes from the WFFORM table through
 * the repository, while its three layout strings live in one XML file; GetFormByID merges the two.
 * ELEMethod lays WFFORMROLE rows over the form's element JSON by matching CONTROLID to element id.
 * SaveFlowFormInstance uses those settings to copy posted values into a FORM_VALUELIST, then
 * writes it twice: as columns of the table named by FORM_DESC, and as JSON in WFFORMINSTANCE.
 * GetFORM_DBData runs each configured data-source SQL, binding its :FLOW. and :FORM. placeholders
 * from a form instance through ParseUserParam.
 */
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Engine.Business.Manager;
using QuavoTra.Engine.Data;
using QuavoTra.Engine.Utility;
using QuavoTra.Engine.Xpdl;
using QuavoTra.Helper.DBHelper;
using QuavoTra.Helper.Entity;
using DapperExtensions;
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace QuavoTra.Helper
{

    /// <summary>
    /// Holds only nested types and no state of its own. Each nested helper makes its own repository
    /// on first use, so callers can create them freely.
    /// </summary>
    public class FormHelper
    {

        /// <summary>
        /// WFFORMROLE
        /// </summary>
        [Table("WFFORMROLE")]
        public class WFFORMROLE
        {
            /// <summary>
            /// FORM_ID, PROCESSGUID, ACTIVITYGUID and CONTROLID together form the key, so there is
            /// at most one settings row per control per activity of a process.
            /// </summary>
            [IsKey]
            public int FORM_ID { get; set; }
          
            [IsKey]
            public string PROCESSGUID { get; set; }

            [IsKey]
            public string ACTIVITYGUID { get; set; }

            /// <summary>
            /// Only the value 1 has an effect here. A control with 1 keeps its stored value when
            /// SaveFlowFormInstance runs, and the Btn_CisSaveForm element with 1 stops the save
            /// altogether.
            /// </summary>
            public int ISREADONLY { get; set; }

            /// <summary>
            /// This code only stores and copies this flag and the three fields after it. Nothing
            /// here branches on them.
            /// </summary>
            public int ISHIDE { get; set; }

            public int ISELSE { get; set; }

            public int ISOTHER { get; set; }

            public string REGULAREX { get; set; }

            [IsKey]
            public string CONTROLID { get; set; }

        }

        /// <summary>
        /// 活动定制表单
        /// </summary>
        public class LAYOUTHTMLElementWithRole
        {
            /// <summary>
            /// Matched against WFFORMROLE.CONTROLID when settings are laid over the element, and
            /// against FORM_VALUE.id when posted values are copied.
            /// </summary>
            public string id { get; set; }

            public string name { get; set; }

            public string type { get; set; }

            public string value { get; set; }

            /// <summary>
            /// Read from and written to the JSON key "checked". When the value is null it is left
            /// out of the serialized output.
            /// </summary>
            [JsonProperty(PropertyName = "checked", NullValueHandling = NullValueHandling.Ignore)]
            public string Checked { get; set; }

            /// <summary>
            /// This field and those below it stay at 0 or null until GetELEENTITY finds a settings
            /// row for the element. With ISREADONLY at 0, such an element counts as editable.
            /// </summary>
            public int FORM_ID { get; set; }

            public string PROCESSGUID { get; set; }

            public string ACTIVITYGUID { get; set; }

            public int ISREADONLY { get; set; }

            public int ISHIDE { get; set; }

            public int ISELSE { get; set; }

            public int ISOTHER { get; set; }

            public string REGULAREX { get; set; }

            public string CONTROLID { get; set; }
      
        }

        /// <summary>
        /// 活动定制表单ELELIST
        /// </summary>
        public class ELELIST
        {
            /// <summary>
            /// Kept as a string, exactly as it arrives in the JSON. No code here compares it with
            /// the number of items in list.
            /// </summary>
            public string count { get; set; }

            /// <summary>
            /// When GetELEENTITY fills this list, each element carries both its layout attributes
            /// and, where a row exists, its WFFORMROLE settings.
            /// </summary>
            public IList<LAYOUTHTMLElementWithRole> list { get; set; }
        }

        /// <summary>
        /// 活动定制表单方法
        /// </summary>

        public class ELEMethod
        {
            /// <summary>
            /// Put in front of each named placeholder in the query text, so the placeholders use
            /// the syntax of the configured provider.
            /// </summary>
            string ParameterPrefix = ConfigHelper.ParameterPrefix;
            private Repository _formRepository;
            /// <summary>
            /// Created on the first call and then reused for the whole life of this ELEMethod
            /// instance.
            /// </summary>
            private Repository FORMRepository
            {
                get
                {
                    if (_formRepository == null)
                        _formRepository = RepositoryFactory.CreateRepository();
                    return _formRepository;
                }
            }

            /// <summary>
            /// Insert-or-update keyed on CONTROLID. It reads every settings row for the form,
            /// process and activity, inserts when none has this CONTROLID and updates otherwise. It
            /// returns the repository's result for whichever write it ran.
            /// </summary>
            public int SaveWFFORMROLE(WFFORMROLE w)
            {
                List<LAYOUTHTMLElementWithRole> ReList = GetWFFORMROLE(w.FORM_ID, w.PROCESSGUID, w.ACTIVITYGUID);
                if (ReList.Where(x=>x.CONTROLID == w.CONTROLID).FirstOrDefault() == null)
                {
                    return FORMRepository.LYInsert(w);
                }
                else
                {
                    return FORMRepository.LYUpdate(w);
                }
            }

            /// <summary>
            /// 获取活动定制表单列表
            /// </summary>
            /// <param name="FORM_ID"></param>
            /// <param name="PROCESSGUID"></param>
            /// <param name="ACTIVITYGUID"></param>
            /// <returns></returns>
            public List<LAYOUTHTMLElementWithRole> GetWFFORMROLE(int FORM_ID, string PROCESSGUID, string ACTIVITYGUID)
            {

                // The filter values are passed as parameters, not written into the text. An
                // activity with no rows gives an empty list.
                return FORMRepository.Query<LAYOUTHTMLElementWithRole>("SELECT * FROM WFFORMROLE T WHERE T.FORM_ID=" + ParameterPrefix + "FORM_ID AND T.PROCESSGUID=" + ParameterPrefix + "PROCESSGUID AND T.ACTIVITYGUID=" + ParameterPrefix + "ACTIVITYGUID", new { FORM_ID = FORM_ID, PROCESSGUID = PROCESSGUID, ACTIVITYGUID = ACTIVITYGUID }).ToList();
            }

            /// <summary>
            /// 获取活动定制表单元素
            /// </summary>
            /// <param name="FORM_ID"></param>
            /// <returns></returns>
            public ELELIST GetELEENTITY(int FORM_ID, string PROCESSGUID, string ACTIVITYGUID)
            {

                // Loads the form's metadata and XML layout, then turns its LAYOUTHTMLElement JSON
                // into the element list that is overlaid below.
                FormHelper.WfFormLayout formhelper = new FormHelper.WfFormLayout();
                FormHelper.WfFormLayout.WFFORM _w = formhelper.GetFormByID(FORM_ID);
                FormHelper.ELELIST _list = CommonHelper.JsonToObject<ELELIST>(_w.LAYOUTHTMLElement);

                List<LAYOUTHTMLElementWithRole> _wflist = GetWFFORMROLE(FORM_ID, PROCESSGUID, ACTIVITYGUID);
                // With no settings rows, the layout elements come back unchanged and all count as
                // editable.
                if (_wflist.Count > 0)
                {

                    foreach (LAYOUTHTMLElementWithRole item in _list.list)
                    {

                        // Matching is exact and case-sensitive. If element "txtName" has a row
                        // with CONTROLID "txtName" and ISREADONLY 1, the returned element gets
                        // ISREADONLY 1.
                        LAYOUTHTMLElementWithRole _rolew = _wflist.Where(y => y.CONTROLID == item.id).FirstOrDefault();
                        if (_rolew != null)
                        {
                            // All settings fields are copied, so callers can read them straight
                            // off the layout element.
                            item.FORM_ID = _rolew.FORM_ID;
                            item.PROCESSGUID = _rolew.PROCESSGUID;
                            item.ACTIVITYGUID = _rolew.ACTIVITYGUID;
                            item.ISREADONLY = _rolew.ISREADONLY;
                            item.ISHIDE = _rolew.ISHIDE;
                            item.ISELSE = _rolew.ISELSE;
                            item.ISOTHER = _rolew.ISOTHER;
                            item.REGULAREX = _rolew.REGULAREX;
                            item.CONTROLID = _rolew.CONTROLID;
                        }
                        

                    }
                }

                return _list;
            }
        }


        /// <summary>
        /// 表达数据
        /// </summary>
        public class WfFormData
        {
            /// <summary>
            /// Same as in ELEMethod: placed in front of the named placeholders used in the queries
            /// below.
            /// </summary>
            string ParameterPrefix = ConfigHelper.ParameterPrefix;

            private Repository _formRepository;
            /// <summary>
            /// Created on first use and reused for this instance.
            /// </summary>
            private Repository FORMRepository
            {
                get
                {
                    if (_formRepository == null)
                        _formRepository = RepositoryFactory.CreateRepository();
                    return _formRepository;
                }
            }

            /// <summary>
            /// 添加表单数据
            /// </summary>
            /// <param name="_w"></param>
            /// <returns></returns>
            public int AddDs(WFFORMDS _w)
            {
                // Inserts a new data-source row. Its key is FORM_ID plus DS_NAME.
                return FORMRepository.LYInsert(_w);
            }

            /// <summary>
            /// 删除活动表单数据
            /// </summary>
            /// <param name="_w"></param>
            /// <returns></returns>
            public int DeleteDs(WFFORMDS _w)
            {
                // Deletes the row identified by the key fields of _w.
                return FORMRepository.LYDelete(_w);
            }

            /// <summary>
            /// 更新活动表单数据
            /// </summary>
            /// <param name="_w"></param>
            /// <returns></returns>
            public int UpdateDs(WFFORMDS _w)
            {

                // Acts as insert-or-update on DS_NAME within the form. If no data source with this
                // name exists yet, it is added instead of updated.
                List<WFFORMDS> _list = GetDSByFORM_ID(_w.FORM_ID);
                WFFORMDS _ds = _list.Where(x => x.DS_NAME == _w.DS_NAME).FirstOrDefault();
                if (_ds != null)
                {
                    return FORMRepository.LYUpdate(_w);
                }
                else
                {
                    return AddDs(_w);
                }
               

            }

            /// <summary>
            /// 获取活动表单数据列表
            /// </summary>
            /// <param name="FORM_ID"></param>
            /// <returns></returns>
            public List<WFFORMDS> GetDSByFORM_ID(int FORM_ID)
            {

                // Returns every data source of the form. An empty list makes GetFORM_DBData return
                // an empty string.
                return FORMRepository.Query<WFFORMDS>("SELECT * FROM WFFORMDS T WHERE T.FORM_ID=" + ParameterPrefix + "FORM_ID", new { FORM_ID = FORM_ID }).ToList();
            }
           

            /// <summary>
            /// DS_SQL may hold placeholders such as :FLOW.FORM_ID or :FORM.txtId. ParseUserParam
            /// binds them, and GetFORM_DBData strips the prefixes before the SQL runs.
            /// </summary>
            [Table("WFFORMDS")]
            public class WFFORMDS
            {
                [IsKey]
                public int FORM_ID { get; set; }

                [IsKey]
                public string DS_NAME { get; set; }

                public string DS_SQL { get; set; }

                public string DS_OTHER { get; set; }

            }
        }


        /// <summary>
        /// 表单模块类
        /// </summary>
        public class WfFormLayout
        {
            /// <summary>
            /// Put in front of the named placeholder in GetFormINSTANCEByProcessInstanceID.
            /// </summary>
            string ParameterPrefix = ConfigHelper.ParameterPrefix;
            /// <summary>
            /// 获取表单地址
            /// </summary>
            public string physicalFileName = AppDomain.CurrentDomain.BaseDirectory + ConfigHelper.GetAppSettingString("WorkflowForm");


            #region 保存流程表单实例
            /// <summary>
            /// 保存流程表单实例
            /// </summary>
            /// <param name="AppInstanceID"></param>
            /// <param name="ProcessInstanceID"></param>
            /// <param name="activity"></param>
            /// <param name="txt_flowhtml"></param>
            /// <returns></returns>
            public int SaveFlowFormInstance(int AppInstanceID, int ProcessInstanceID, ActivityEntity activity, string txt_flowhtml, bool? DonotJudge)
            {
                // Before the call, activity.open must already hold a plain integer form id, as
                // GetFormID leaves it. Otherwise int.Parse throws.
                FormHelper.WfFormLayout wfForm = new FormHelper.WfFormLayout();
                int FORM_ID = int.Parse(activity.open);

                FormHelper.ELEMethod eleMethod = new FormHelper.ELEMethod();

                // These elements carry the per-activity settings. They decide whether saving is
                // allowed and which controls may be overwritten.
                FormHelper.ELELIST eles = eleMethod.GetELEENTITY(FORM_ID, activity.ProcessGUID.ToString(), activity.ActivityGUID.ToString());
                // This element acts as the gate for saving. Its ISREADONLY setting, not its value,
                // decides whether the save goes ahead.
                LAYOUTHTMLElementWithRole Btn_CisSaveForm = eles.list.Where(x => x.id == "Btn_CisSaveForm").FirstOrDefault();
                bool isSaveForm = false;
                // Only DonotJudge == true skips the gate. Both null and false run the check below.
                if (DonotJudge == true)
                {
                    isSaveForm = true;
                }
                else
                {
                    // If the button element is missing, isSaveForm stays false and nothing is
                    // written. With the button at ISREADONLY 0 the save continues; at 1 the method
                    // returns 0.
                    if (Btn_CisSaveForm != null)
                    {
                        isSaveForm = (Btn_CisSaveForm.ISREADONLY == 1 ? false : true);
                    }

                    if (!isSaveForm)
                    {
                        return 0;
                    }
                }

                

                // The posted form in the same shape as the element JSON: a list of id, type, value
                // and checked entries.
                ELELIST newlist = CommonHelper.JsonToObject<ELELIST>(txt_flowhtml);
                // Looks for the one instance of this form within the process instance, as the
                // WFFORMINSTANCE key allows.
                WFFORMINSTANCE _formInstance = wfForm.GetFormINSTANCEByProcessInstanceID(ProcessInstanceID).Where(x => x.FORM_ID == FORM_ID).FirstOrDefault();
                //修改数据
                if (_formInstance != null)
                {
                    // The stored values are the starting point, so controls that are not copied
                    // below keep what was saved earlier.
                    FORM_VALUELIST _FORMVALUE = CommonHelper.JsonToObject<FORM_VALUELIST>(_formInstance.FORM_VALUE);

                    foreach (LAYOUTHTMLElementWithRole item in eles.list)
                    {
                        // Read-only controls are skipped, so a posted value for them never
                        // replaces the stored one.
                        if (item.ISREADONLY != 1)
                        {
                            LAYOUTHTMLElementWithRole flowObj = newlist.list.Where(y => y.id == item.id).FirstOrDefault();
                            FORM_VALUE FORMObj = _FORMVALUE.list.Where(z => z.id == item.id).FirstOrDefault();
                            // A control missing from either the posted list or the stored list is
                            // left as it is.
                            if (flowObj != null && FORMObj != null)
                            {
                                FORMObj.value = flowObj.value;
                                FORMObj.Checked = flowObj.Checked;
                            }
                        }


                    }

                    // The JSON text is refreshed before both writes, so the column table and the
                    // JSON copy hold the same values.
                    _formInstance.FORM_VALUE = CommonHelper.ObjectToJson(_FORMVALUE);

                    // Writes the column-per-control table. Its result is ignored; the method
                    // returns the count from the JSON update below.
                    DB_UpdateFormINSTANCE(_formInstance, _FORMVALUE);

                    return wfForm.UpdateFormINSTANCE(_formInstance);
                }
                else
                {

                    // A new instance starts from the layout element JSON, read as values. Controls
                    // that are read-only or not posted keep their layout default value and checked
                    // state.
                    FORM_VALUELIST _FORMVALUE = CommonHelper.JsonToObject<FORM_VALUELIST>(wfForm.GetFormByID(FORM_ID).LAYOUTHTMLElement);

                    foreach (LAYOUTHTMLElementWithRole item in eles.list)
                    {
                        if (item.ISREADONLY != 1)
                        {
                            LAYOUTHTMLElementWithRole flowObj = newlist.list.Where(y => y.id == item.id).FirstOrDefault();
                            FORM_VALUE FORMObj = _FORMVALUE.list.Where(z => z.id == item.id).FirstOrDefault();
                            if (flowObj != null && FORMObj != null)
                            {
                                FORMObj.value = flowObj.value;
                                FORMObj.Checked = flowObj.Checked;
                            }
                        }
                    }

                    WFFORMINSTANCE _newInstance = new WFFORMINSTANCE();
                    _newInstance.ProcessInstanceID = ProcessInstanceID;
                    _newInstance.FORM_ID = FORM_ID;
                    // No activity is recorded for the instance. AddFormINSTANCE stores the null as
                    // an empty string.
                    _newInstance.activityGUID = null;
                    _newInstance.AppInstanceID = AppInstanceID;
                    _newInstance.ProcessGUID = activity.ProcessGUID.ToString();
                    _newInstance.FORM_VALUE = CommonHelper.ObjectToJson(_FORMVALUE);


                    // Inserts into the table named by the form's FORM_DESC first. It does nothing
                    // when that description is empty, and its result is ignored.
                    DB_AddFormINSTANCE(_newInstance, _FORMVALUE);

                    return wfForm.AddFormINSTANCE(_newInstance);
                }

                
            }
            #endregion


            #region 保存用户表单关系       
            /// <summary>
            /// 获取表单表达数据Json字符
            /// </summary>
            /// <param name="FORM_ID"></param>
            /// <returns></returns>
            public string GetFORM_DBData(int FORM_ID, WFFORMINSTANCE FormInstance)
            {
                // Runs every data source of the form and joins their JSON results into one string.
                FormHelper.WfFormData fDataHelper = new FormHelper.WfFormData();
                List<FormHelper.WfFormData.WFFORMDS> _list = fDataHelper.GetDSByFORM_ID(FORM_ID);
                if (_list.Count == 0)
                {
                    // A form with no data sources gives an empty string, not an empty JSON value.
                    return "";
                }
                else
                {
                    DBHelper.DbUtility dbhelper = DBHelper.DBFactory.CreateDBHelperInstance();
                    StringBuilder sb = new StringBuilder();
                    int i = 0;
                    foreach (FormHelper.WfFormData.WFFORMDS item in _list)
                    {
                        // Parameters are read while the :FLOW. and :FORM. prefixes are still
                        // present, because ParseUserParam relies on them. The parameter names are
                        // the bare names after the dot.
                        IList<System.Data.Common.DbParameter> UserParam = ParseUserParam(item.DS_SQL, FormInstance);
                        // Removing the prefixes turns ":FORM.txtId" into ":txtId", which matches
                        // the parameter named "txtId". ":FLOW.FORM_ID" becomes ":FORM_ID", and the
                        // next Replace leaves it alone. Every occurrence in the text is replaced,
                        // not only placeholders.
                        item.DS_SQL = item.DS_SQL.Replace("FLOW.", "");
                        item.DS_SQL = item.DS_SQL.Replace("FORM.", "");
                        // Each data set becomes JSON labelled with DS_NAME. The change to DS_SQL
                        // affects only this in-memory copy.
                        sb.Append(CommonHelper.GetJsonByDataset(dbhelper.ExecuteDataSet(item.DS_SQL, UserParam), item.DS_NAME));
                        // The separator goes only between entries. Three sources give json1,
                        // separator, json2, separator, json3.
                        if (i != _list.Count - 1)
                            sb.Append("叒");
                        i++;
                    }

                    return sb.ToString();
                }


            }
            #endregion

            private Repository _formRepository;
            /// <summary>
            /// Created on first use and shared by all database methods of this instance.
            /// </summary>
            private Repository FORMRepository
            {
                get
                {
                    if (_formRepository == null)
                        _formRepository = RepositoryFactory.CreateRepository();
                    return _formRepository;
                }
            }

            #region 数据库操作
            /// <summary>
            /// 根据ID获取表单对象
            /// </summary>
            /// <param name="form_id"></param>
            /// <returns></returns>
            public WFFORM GetFormByID(int form_id)
            {
                // Merges the database row with the XML layout. If the XML has no Form node for
                // this id, the three layout fields come back null.
                WFFORM _w = FORMRepository.GetById<WFFORM>(form_id);
                WFFORM _lw = GetFormLayoutByID(form_id);
                _w.LAYOUT = _lw.LAYOUT;
                _w.LAYOUTHTML = _lw.LAYOUTHTML;
                _w.LAYOUTHTMLElement = _lw.LAYOUTHTMLElement;
                return _w;
            }

            /// <summary>
            /// 获取表单列表
            /// </summary>
            /// <returns></returns>
            public List<WFFORM> GetFormList()
            {

                // Newest forms come first, ordered by creation time.
                return FORMRepository.GetAll<WFFORM>().OrderByDescending(x => x.FORM_CREATETIME).ToList();
            }

            /// <summary>
            /// 保存表单
            /// </summary>
            /// <param name="wr"></param>
            /// <returns></returns>
            public int SaveForm(WFFORM wr)
            {
              

                // A FORM_ID of 0 marks a new form, and any other value means update. The XML
                // layout is written only when the database write gives a positive id.
                int formId = 0;
                if (wr.FORM_ID == 0)
                {
                   
                    // AddForm assigns the id from a sequence and returns it, so the layout node
                    // gets the new id, not 0.
                    formId = AddForm(wr);
                    if (formId > 0)
                    {
                        AddFormLayout(formId, wr.LAYOUT, wr.LAYOUTHTML, wr.LAYOUTHTMLElement);
                    }
                   
                }
                else
                {

                    // UpdateForm returns 0 when no row was changed. In that case the XML layout is
                    // left untouched.
                    formId = UpdateForm(wr);
                    if (formId > 0)
                    {
                        UpdateFormLayout(formId, wr.LAYOUT, wr.LAYOUTHTML, wr.LAYOUTHTMLElement);
                    }

                }

                return formId;

            }

            /// <summary>
            /// 添加表单
            /// </summary>
            /// <param name="wr"></param>
            /// <returns></returns>
            public int AddForm(WFFORM wr)
            {
               

                // The id comes from GetSequenceBytablename for WFFORM.form_id. It is written back
                // into wr, so the caller's object holds the new id afterwards.
                wr.FORM_ID = FORMRepository.GetSequenceBytablename("WFFORM", "form_id");
                wr.FORM_UPDATETIME = DateTime.Now;
                // Both timestamps are set to the same moment when the form is created.
                wr.FORM_CREATETIME = DateTime.Now;
                // Returns the new id on success, otherwise 0. SaveForm checks for 0 to decide
                // whether to add the layout.
                if (FORMRepository.LYInsert(wr) > 0)
                {
                    return wr.FORM_ID;
                }
                else
                {
                    return 0;
                }
            }

            /// <summary>
            /// 更新表单
            /// </summary>
            /// <param name="wr"></param>
            /// <returns></returns>
            public int UpdateForm(WFFORM wr)
            {
                // Only the update time is refreshed here. FORM_CREATETIME is marked IsNoUpdate.
                wr.FORM_UPDATETIME = DateTime.Now;

                if (FORMRepository.LYUpdate(wr) > 0)
                {
                    return wr.FORM_ID;
                }
                else
                {
                    return 0;
                }
            }

            /// <summary>
            /// 删除表单
            /// </summary>
            /// <param name="wr"></param>
            public void DeleteForm(WFFORM wr)
            {
                // The XML layout node is removed first, then the database row.
                DeleteFormLayoutByID(wr.FORM_ID);
                FORMRepository.LYDelete(wr);
            }
            #endregion

            #region 文件操作
            /// <summary>
            /// 获取XML文档
            /// </summary>
            /// <returns></returns>
            public XmlDocument LoadFormListXML(int FORM_ID)
            {
                // Loads the whole XML file from physicalFileName on every call. Each layout method
                // therefore reads, changes and saves the complete file.
                XmlDocument doc = new XmlDocument();
                doc.Load(physicalFileName);
                return doc;
            }

            /// <summary>
            /// 添加流程表单格式
            /// </summary>
            /// <param name="FORM_ID"></param>
            /// <param name="LAYOUT"></param>
            /// <param name="LAYOUTHTML"></param>
            /// <param name="LAYOUTHTMLElement"></param>
            public void AddFormLayout(int FORM_ID, string LAYOUT, string LAYOUTHTML, string LAYOUTHTMLElement)
            {
                XmlDocument doc = LoadFormListXML(FORM_ID);
                // The file must contain Package//FormList, otherwise AppendChild below fails on a
                // null root.
                XmlNode root = doc.SelectSingleNode("Package//FormList");

                //增加一个<Form>节点
                XmlElement formNode = doc.CreateElement("Form");

                // Lookups compare this attribute with FORM_ID.ToString(). No check is made for an
                // existing node, so adding the same id twice leaves two nodes, and lookups use the
                // first.
                formNode.SetAttribute("FORM_ID", FORM_ID.ToString());

                root.AppendChild(formNode);

                XmlElement LAYOUT_node = doc.CreateElement("LAYOUT");
                // InnerText stores the layout as escaped text, so HTML in it does not become XML
                // child nodes.
                LAYOUT_node.InnerText = LAYOUT;
                formNode.AppendChild(LAYOUT_node);

                XmlElement LAYOUTHTML_node = doc.CreateElement("LAYOUTHTML");
                LAYOUTHTML_node.InnerText = LAYOUTHTML;
                formNode.AppendChild(LAYOUTHTML_node);

                XmlElement LAYOUTHTMLElement_node = doc.CreateElement("LAYOUTHTMLElement");
                LAYOUTHTMLElement_node.InnerText = LAYOUTHTMLElement;
                formNode.AppendChild(LAYOUTHTMLElement_node);
               

                // Overwrites the whole file, including every other form's layout.
                doc.Save(physicalFileName);
            }

            /// <summary>
            /// 更新流程表单格式
            /// </summary>
            /// <param name="FORM_ID"></param>
            /// <param name="LAYOUT"></param>
            /// <param name="LAYOUTHTML"></param>
            /// <param name="LAYOUTHTMLElement"></param>
            public void UpdateFormLayout(int FORM_ID, string LAYOUT, string LAYOUTHTML, string LAYOUTHTMLElement)
            {
                // Only the first Form node with a matching id is changed. If none matches, the
                // file is saved unchanged and no node is created.
                XmlDocument doc = LoadFormListXML(FORM_ID);

                XmlNodeList nodeList = doc.SelectNodes("Package//FormList//Form");
                foreach (XmlNode node in nodeList)
                {
                    // Every Form node must have a FORM_ID attribute and LAYOUT, LAYOUTHTML and
                    // LAYOUTHTMLElement children, or this lookup throws on a null.
                    if (node.Attributes["FORM_ID"].Value == FORM_ID.ToString())
                    {
                        node["LAYOUT"].InnerText = LAYOUT;
                        node["LAYOUTHTML"].InnerText = LAYOUTHTML;
                        node["LAYOUTHTMLElement"].InnerText = LAYOUTHTMLElement;

                        break;
                    }
                }

                doc.Save(physicalFileName);
            }
            /// <summary>
            /// 获取流程表单格式
            /// </summary>
            /// <param name="FORM_ID"></param>
            /// <returns></returns>
            public WFFORM GetFormLayoutByID(int FORM_ID)
            {
                // Returns an object with only FORM_ID and the three layout strings. When no node
                // matches, the layout strings stay null.
                WFFORM FormObj = new WFFORM();
                FormObj.FORM_ID = FORM_ID;
                XmlDocument doc = LoadFormListXML(FORM_ID);
                XmlNodeList nodeList = doc.SelectNodes("Package//FormList//Form");
                foreach (XmlNode node in nodeList)
                {
                    // The comparison is on the attribute text, so "7" matches id 7 but "07" does
                    // not.
                    if (node.Attributes["FORM_ID"].Value == FORM_ID.ToString())
                    {
                        FormObj.LAYOUT = node["LAYOUT"].InnerText;
                        FormObj.LAYOUTHTML = node["LAYOUTHTML"].InnerText;
                        FormObj.LAYOUTHTMLElement = node["LAYOUTHTMLElement"].InnerText;
                        break;
                    }
                }

                return FormObj;
            }

            /// <summary>
            /// 删除流程表单格式
            /// </summary>
            /// <param name="FORM_ID"></param>
            public void DeleteFormLayoutByID(int FORM_ID)
            {
                WFFORM FormObj = new WFFORM();
                FormObj.FORM_ID = FORM_ID;

                // Only the first node with a matching id is removed. It must be a direct child of
                // FormList for RemoveChild to accept it, which is where AddFormLayout puts it.
                XmlDocument doc = LoadFormListXML(FORM_ID);
                XmlNode root = doc.SelectSingleNode("Package//FormList");
                XmlNodeList nodeList = doc.SelectNodes("Package//FormList//Form");


                foreach (XmlNode node in nodeList)
                {
                    if (node.Attributes["FORM_ID"].Value == FORM_ID.ToString())
                    {
                        root.RemoveChild(node);
                        break;
                    }
                }
              
                // The file is saved even when no node matched.
                doc.Save(physicalFileName);
            }

            #endregion

            /// <summary>
            /// 获取环节表单ID
            /// </summary>
            /// <param name="ProcessGuid"></param>
            /// <param name="ActivityGuid"></param>
            /// <returns></returns>
            public ActivityEntity GetFormID(Guid ProcessGuid, Guid ActivityGuid, out string OutFrame, TasksType TasksType = TasksType.MyProcessStart)
            {
                // Picks the activity from the task type: the start activity, the end activity, or
                // the one named by ActivityGuid. ActivityGuid is used only in the last case.
                int form_id = 0;
                OutFrame = "";
                ProcessModel pmodel = new ProcessModel(ProcessGuid);
                ActivityEntity ActivityObj = null;

                if (TasksType == TasksType.MyProcessStart)
                {
                    ActivityObj = pmodel.GetStartActivity();
                }
                else if (TasksType == TasksType.MyProcessEnd)
                {
                    ActivityObj = pmodel.GetEndActivity();
                }
                else
                {
                    ActivityObj = pmodel.GetActivity(ActivityGuid);
                }
                

                // The activity's open value wins when it is non-empty and not "0". Otherwise the
                // process's PageUrl supplies the form in the same format.
                if (!string.IsNullOrEmpty(ActivityObj.open) && ActivityObj.open != "0")
                {
                    // The format is either "id" or "id#frame". For example, "12#main" gives
                    // form_id 12 and OutFrame "main", while "12" gives form_id 12 and OutFrame "".
                    // A part before '#' that is not an integer makes int.Parse throw.
                    if ((ActivityObj.open.IndexOf("#") != -1))
                    {
                        form_id = int.Parse(ActivityObj.open.Split('#')[0]);
                        OutFrame = ActivityObj.open.Split('#')[1];
                    }
                    else
                    {
                        form_id = int.Parse(ActivityObj.open);
                    }
                }
                else
                {
                    ProcessManager pmanager = new ProcessManager();
                    ProcessEntity ProcessObj = pmanager.GetById(ProcessGuid);
                    // PageUrl must be non-null and hold an integer id, optionally followed by
                    // "#frame", or this branch throws.
                    if ((ProcessObj.PageUrl.IndexOf("#") != -1))
                    {
                        form_id = int.Parse(ProcessObj.PageUrl.Split('#')[0]);
                        OutFrame = ProcessObj.PageUrl.Split('#')[1];
                    }
                    else
                    {
                        form_id = int.Parse(ProcessObj.PageUrl);
                    }
                }
                // Replaces open with the bare id, dropping any "#frame" part. SaveFlowFormInstance
                // relies on this when it calls int.Parse(activity.open).
                ActivityObj.open = form_id.ToString();
                return ActivityObj;
            }

            #region 流程表单实例

            #region 数据库操作
            /// <summary>
            /// 根据流程实例ID获取所有流程表单实例集合
            /// </summary>
            /// <param name="ProcessInstanceID"></param>
            /// <returns></returns>
            public List<WFFORMINSTANCE> GetFormINSTANCEByProcessInstanceID(int ProcessInstanceID)
            {
                // Returns every form instance of the process instance, one per form, or an empty
                // list.
                return FORMRepository.Query<WFFORMINSTANCE>("SELECT * FROM WFFORMINSTANCE T WHERE T.ProcessInstanceID=" + ParameterPrefix + "ProcessInstanceID", new { ProcessInstanceID = ProcessInstanceID }).ToList();
            }


            /// <summary>
            /// 解析SQL语句参数
            /// </summary>
            /// <param name="ParseContent">SQl语句内容</param>
            /// <param name="FormInstance">表单实例对象对象</param>
            /// <returns></returns>
            public IList<System.Data.Common.DbParameter> ParseUserParam(string ParseContent, WFFORMINSTANCE FormInstance)
            {
                // Returns null, not an empty list, when the text contains neither "FLOW" nor
                // "FORM". That check is case-sensitive.
                IList<System.Data.Common.DbParameter> _paras = null;
                #region 解析SQL参数
                if ((ParseContent.IndexOf("FLOW") != -1 || ParseContent.IndexOf("FORM") != -1))
                {
                    // Matches a colon followed by a run of non-whitespace characters. A
                    // placeholder must therefore end at whitespace or at the end of the text;
                    // otherwise any following punctuation becomes part of the name.
                    Regex reg = new Regex(@"(:[\S]+)", RegexOptions.IgnoreCase);
                    MatchCollection mc = reg.Matches(ParseContent);
                    _paras = new List<System.Data.Common.DbParameter>();
                    FORM_VALUELIST _FORMVALUELIST = null;
                    if (FormInstance != null)
                    {
                        // Form values are decoded once and only when an instance is given. Without
                        // one, every parameter is created but has no value set.
                        _FORMVALUELIST = CommonHelper.JsonToObject<FORM_VALUELIST>(FormInstance.FORM_VALUE);
                    }

                    foreach (object m in mc)
                    {
                        string match = m.ToString();
                        if ((match.IndexOf(".") != -1))
                        {
                            // The text before the dot is compared case-insensitively with ":FLOW"
                            // or ":FORM". The text after it becomes the parameter name, keeping
                            // its original case.
                            string[] UserParaArray = match.Split('.');

                            if (UserParaArray[0].ToUpper() == ":FLOW")
                            {


                                // Only four FLOW names are recognised: PROCESSINSTANCEID, FORM_ID
                                // and APPINSTANCEID as Int32, and PROCESSGUID as NVarchar2. Any
                                // other :FLOW name adds no parameter.
                                if (UserParaArray[1].ToUpper() == "PROCESSINSTANCEID")
                                {

                                    OracleParameter ProcessInstanceID = new OracleParameter(UserParaArray[1], OracleDbType.Int32);
                                    if (FormInstance != null)
                                    {
                                        ProcessInstanceID.Value = FormInstance.ProcessInstanceID;
                                    }
                                    _paras.Add(ProcessInstanceID);
                                }
                                if (UserParaArray[1].ToUpper() == "FORM_ID")
                                {
                                    OracleParameter FORM_ID = new OracleParameter(UserParaArray[1], OracleDbType.Int32);
                                    if (FormInstance != null)
                                    {
                                        FORM_ID.Value = FormInstance.FORM_ID;
                                    }
                                    _paras.Add(FORM_ID);
                                }
                                if (UserParaArray[1].ToUpper() == "APPINSTANCEID")
                                {
                                    OracleParameter AppInstanceID = new OracleParameter(UserParaArray[1], OracleDbType.Int32);
                                    if (FormInstance != null)
                                    {
                                        AppInstanceID.Value = FormInstance.AppInstanceID;
                                    }
                                    _paras.Add(AppInstanceID);
                                }
                                if (UserParaArray[1].ToUpper() == "PROCESSGUID")
                                {
                                    OracleParameter ProcessGUID = new OracleParameter(UserParaArray[1], OracleDbType.NVarchar2);
                                    if (FormInstance != null)
                                    {
                                        ProcessGUID.Value = FormInstance.ProcessGUID;
                                    }
                                    _paras.Add(ProcessGUID);
                                }
                            }

                            else if (UserParaArray[0].ToUpper() == ":FORM")
                            {
                                // Every :FORM placeholder adds an NVarchar2 parameter. Its value
                                // is the stored value of the control with the same id. A
                                // placeholder that appears twice adds two parameters.
                                OracleParameter param = new OracleParameter(UserParaArray[1], OracleDbType.NVarchar2);

                                if (_FORMVALUELIST != null)
                                {
                                    FORM_VALUE _FORM = _FORMVALUELIST.list.Where(z => z.id == UserParaArray[1]).FirstOrDefault();
                                    // If the control id is not in the stored values, the parameter
                                    // is still added, but with no value set.
                                    if (FormInstance != null && _FORM != null)
                                    {
                                        param.Value = _FORM.value;
                                    }
                                }
                                _paras.Add(param);

                            }
                        }
                    }
                }
                return _paras;
                #endregion
            }

            /// <summary>
            /// 添加流程表单实例
            /// 方式二：流程表单数据存储方式(JSON格式数据压成字符串存储)
            /// 配置WorkFlowSetting.config，WorkflowForm对应的流程表单数据库性质文件，用该方式要先手动建立WFFORMINSTANCE数据表
            /// </summary>
            /// <param name="wr"></param>
            /// <returns></returns>
            public int AddFormINSTANCE(WFFORMINSTANCE wr)
            {
                // Integer fields are written straight into the statement. The string fields are
                // bound, and FORM_VALUE goes as a Clob so long JSON fits.
                IList<System.Data.Common.DbParameter> _paras = new List<System.Data.Common.DbParameter>();
                OracleParameter activityGUID = new OracleParameter("activityGUID", OracleDbType.Varchar2);
                // A null activity or process GUID is stored as an empty string.
                activityGUID.Value = wr.activityGUID ?? "";
                _paras.Add(activityGUID);
                OracleParameter ProcessGUID = new OracleParameter("ProcessGUID", OracleDbType.Varchar2);
                ProcessGUID.Value = wr.ProcessGUID ?? "";
                _paras.Add(ProcessGUID);
                // Parameters are added in the same order their placeholders appear in the
                // statement: activityGUID, ProcessGUID, FORM_VALUE.
                OracleParameter FORM_VALUE = new OracleParameter("FORM_VALUE", OracleDbType.Clob);
                FORM_VALUE.Value = wr.FORM_VALUE;
                _paras.Add(FORM_VALUE);

                DbUtility dbhelper = DBFactory.CreateDBHelperInstance();
                return dbhelper.ExecuteNonQuery("INSERT INTO WFFORMINSTANCE(ProcessInstanceID,FORM_ID,activityGUID,AppInstanceID,ProcessGUID,FORM_VALUE,UPDATETIME,CREATETIME) VALUES(" + wr.ProcessInstanceID.ToString() + "," + wr.FORM_ID.ToString() + ",:activityGUID," + wr.AppInstanceID.ToString() + ",:ProcessGUID,:FORM_VALUE,getdate(),getdate())", _paras);
            }

            /// <summary>
            /// 删除流程表单实例
            /// </summary>
            /// <param name="wr"></param>
            /// <returns></returns>
            public int DeleteFormINSTANCE(WFFORMINSTANCE wr)
            {
                // Deletes by the key ProcessInstanceID plus FORM_ID.
                return FORMRepository.LYDelete(wr);
            }

            /// <summary>
            /// 更新流程表单实例
            /// </summary>
            /// <param name="wr"></param>
            /// <returns></returns>
            public int UpdateFormINSTANCE(WFFORMINSTANCE wr)
            {
                // Replaces only the JSON value and the update time. The row is matched by
                // ProcessInstanceID and FORM_ID, and the other columns are left as they are.
                IList<System.Data.Common.DbParameter> _paras = new List<System.Data.Common.DbParameter>();
                OracleParameter FORM_VALUE = new OracleParameter("FORM_VALUE", OracleDbType.Clob);
                FORM_VALUE.Value = wr.FORM_VALUE;
                _paras.Add(FORM_VALUE);

                DbUtility dbhelper = DBFactory.CreateDBHelperInstance();
                return dbhelper.ExecuteNonQuery("UPDATE WFFORMINSTANCE T SET FORM_VALUE = :FORM_VALUE,UPDATETIME=getdate() where T.ProcessInstanceID=" + wr.ProcessInstanceID.ToString() + " AND T.FORM_ID=" + wr.FORM_ID.ToString(), _paras);
            }

            /// <summary>
            /// 添加流程表单实例
            /// 方式一表单数据存储结构与表单存储结构一致，表单字段与数据表字段一致
            /// </summary>
            /// <param name="wr"></param>
            /// <returns></returns>
            public int DB_AddFormINSTANCE(WFFORMINSTANCE wr, FORM_VALUELIST FORM_VALUE)
            {
                // FORM_DESC is used as the name of the target table. When it is empty this
                // column-per-control write is skipped and 0 is returned.
                string TableName = GetFormByID(wr.FORM_ID).FORM_DESC;
                if (string.IsNullOrEmpty(TableName))
                    return 0;
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("insert into {0}", TableName);
                sb.Append(" (");

                // Only text, textarea, select-one, checkbox and radio controls map to columns.
                // Each such control's id must be a column name in the table.
                IEnumerable<FORM_VALUE> _FORM_VALUE = FORM_VALUE.list.Where(obj => obj.type == "text" || obj.type == "textarea" || obj.type == "select-one" || obj.type == "checkbox" || obj.type == "radio");
                foreach (var item in _FORM_VALUE)
                {
                    // Each column name is followed by a comma, so the fixed column list after the
                    // loop completes the list.
                    sb.Append(item.id + ",");
                }

                sb.Append("PROCESSINSTANCEID,FORM_ID,APPINSTANCEID,PROCESSGUID,UPDATETIME,CREATETIME");
                sb.Append(") values (");

                foreach (var item in _FORM_VALUE)
                {
                    // Placeholders are added in the same order as the columns above, so the i-th
                    // value lines up with the i-th column.
                    sb.Append(":" + item.id + ",");
                }
                sb.Append(wr.ProcessInstanceID.ToString() + "," + wr.FORM_ID.ToString() + "," + wr.AppInstanceID.ToString() + ",:PROCESSGUID,getdate(),getdate()");
                sb.Append(")");

                IList<System.Data.Common.DbParameter> _paras = new List<System.Data.Common.DbParameter>();

                foreach (var item in _FORM_VALUE)
                {
                    OracleParameter param = new OracleParameter(item.id, OracleDbType.NVarchar2);
                    // Checkbox and radio controls store their Checked text, and the others store
                    // value. For example, checkbox "chkA" with Checked "true" puts "true" in
                    // column chkA.
                    param.Value = (item.type == "checkbox" || item.type == "radio") ? item.Checked : item.value;
                    _paras.Add(param);
                }

                // Added last, matching the position of :PROCESSGUID at the end of the values list.
                // A null becomes an empty string.
                OracleParameter ProcessGUID = new OracleParameter("PROCESSGUID", OracleDbType.Varchar2);
                ProcessGUID.Value = wr.ProcessGUID ?? "";
                _paras.Add(ProcessGUID);

                DbUtility dbhelper = DBFactory.CreateDBHelperInstance();
                return dbhelper.ExecuteNonQuery(sb.ToString(), _paras);
            }


            /// <summary>
            /// 更新流程表单实例
            /// 方式一表单数据存储结构与表单存储结构一致，表单字段与数据表字段一致
            /// </summary>
            /// <param name="wr"></param>
            /// <returns></returns>
            public int DB_UpdateFormINSTANCE(WFFORMINSTANCE wr, FORM_VALUELIST FORM_VALUE)
            {
                // Uses the same FORM_DESC table lookup as the insert. An empty description skips
                // the write and returns 0.
                string TableName = GetFormByID(wr.FORM_ID).FORM_DESC;
                if (string.IsNullOrEmpty(TableName))
                    return 0;
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("update {0}", TableName);
                sb.AppendFormat(" set ");

                IEnumerable<FORM_VALUE> _FORM_VALUE = FORM_VALUE.list.Where(obj => obj.type == "text" || obj.type == "textarea" || obj.type == "select-one" || obj.type == "checkbox" || obj.type == "radio");
                IList<System.Data.Common.DbParameter> _paras = new List<System.Data.Common.DbParameter>();
                foreach (var item in _FORM_VALUE)
                {
                    // Each control adds "id=:id,". The trailing comma is absorbed by the
                    // UPDATETIME clause, so with controls a and b the text reads "set
                    // a=:a,b=:b,UPDATETIME=...".
                    sb.AppendFormat("{0}=:{1},", item.id, item.id);
                    OracleParameter param = new OracleParameter(item.id, OracleDbType.NVarchar2);
                    param.Value = (item.type == "checkbox" || item.type == "radio") ? item.Checked : item.value;
                    _paras.Add(param);
                }

                // With no matching controls, only UPDATETIME is set. The row is found by process
                // instance and form id.
                sb.Append("UPDATETIME=getdate() where ProcessInstanceID=" + wr.ProcessInstanceID.ToString() + " AND FORM_ID=" + wr.FORM_ID.ToString());

                DbUtility dbhelper = DBFactory.CreateDBHelperInstance();
                return dbhelper.ExecuteNonQuery(sb.ToString(), _paras);
            }
            #endregion
            #endregion

            #region Json模型解析
            /// <summary>
            /// 表单
            /// </summary>
            [Table("WFFORM")]
            public class WFFORM
            {
                /// <summary>
                /// 表单ID
                /// </summary>
                [IsKey]
                public int FORM_ID { get; set; }

                /// <summary>
                /// 表单名称
                /// </summary>
                public string FORM_NAME { get; set; }

                /// <summary>
                /// 表单描述
                /// </summary>
                public string FORM_DESC { get; set; }

                /// <summary>
                /// 表单修改日期
                /// </summary>
                public DateTime FORM_UPDATETIME { get; set; }

                /// <summary>
                /// 表单创建日期
                /// </summary>
                [IsNoUpdate]
                public DateTime FORM_CREATETIME { get; set; }

                /// <summary>
                /// 表达布局格式数据
                /// </summary>
                [IsRead]
                public string LAYOUT { get; set; }


                /// <summary>
                /// 表达布局格式数据:HTML结构数据
                /// </summary>
                [IsRead]
                public string LAYOUTHTML { get; set; }

                /// <summary>
                /// 表达布局格式数据:HTML结构数据元素
                /// </summary>
                [IsRead]
                public string LAYOUTHTMLElement { get; set; }
            }


            /// <summary>
            /// 表单值
            /// </summary>
            public class FORM_VALUE
            {
                /// <summary>
                /// Matched with control ids. In the column-per-control methods it also serves as
                /// both the column name and the parameter name.
                /// </summary>
                public string id { get; set; }

                public string name { get; set; }

                public string type { get; set; }

                public string value { get; set; }

                /// <summary>
                /// For checkbox and radio controls, the column-per-control methods store this in
                /// place of value.
                /// </summary>
                public string Checked { get; set; }
            }

            /// <summary>
            /// 表单值集合
            /// </summary>
            public class FORM_VALUELIST
            {
                /// <summary>
                /// Kept as a string, as it arrives in the JSON. It is never checked against list.
                /// </summary>
                public string count { get; set; }

                /// <summary>
                /// The same JSON is read both as ELELIST and as FORM_VALUELIST, so element and
                /// value entries share id, name, type, value and checked.
                /// </summary>
                public IList<FORM_VALUE> list { get; set; }
            }

            #endregion

            #region 同步添加工作流程定义数据的配置文件

            /// <summary>
            /// 流程表单实例
            /// </summary>
            [Table("WFFORMINSTANCE")]
            public class WFFORMINSTANCE
            {
                /// <summary>
                /// The key is ProcessInstanceID plus FORM_ID, giving one instance per form within a
                /// process instance. SaveFlowFormInstance takes the first such match to decide
                /// between update and insert.
                /// </summary>
                [IsKey]
                public int ProcessInstanceID { get; set; }

                [IsKey]
                public int FORM_ID { get; set; }

                /// <summary>
                /// SaveFlowFormInstance always leaves this null, and AddFormINSTANCE then stores it
                /// as an empty string.
                /// </summary>
                public string activityGUID { get; set; }

                [IsNoUpdate]
                public int AppInstanceID { get; set; }

                [IsNoUpdate]
                public string ProcessGUID { get; set; }

                /// <summary>
                /// JSON text of a FORM_VALUELIST. SaveFlowFormInstance and ParseUserParam both
                /// decode it by control id.
                /// </summary>
                public string FORM_VALUE { get; set; }

                /// <summary>
                /// Set by the database statements to the current time on insert and on every
                /// update.
                /// </summary>
                public DateTime UPDATETIME { get; set; }

                [IsNoUpdate]
                public DateTime CREATETIME { get; set; }
            }

            #endregion
        }
    }
}
