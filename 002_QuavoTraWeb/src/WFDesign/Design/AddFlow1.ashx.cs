/*
 * Handles the workflow designer's AJAX posts and dispatches on the AjaxType form field. It can
 * create or update a process record and its XML definition file, read or copy the form bound to a
 * process, or save a flow graph. Saving moves the current XML file into a BackUp folder, rebuilds
 * the definition from the posted JSON graph with JsonToWorkFlowXML and writes it back to the same
 * path. XMLTOJSON does the reverse and turns the XML into a JavaScript object literal of nodes and
 * lines. Node ids are mapped and stored in idour before any transition endpoint is resolved
 * through FindIDByUIName.
 */
using System.Web;
using QuavoTra.Engine.Utility;
using System.Xml;
using QuavoTra.Engine.Business.Entity;
using QuavoTra.Helper;
using QuavoTra.Helper.Entity;
using QuavoTra.Engine.Business.Manager;
using System;
using System.IO;
using System.Web.UI.WebControls;
using QuavoTra.Engine.Xpdl;
using System.Collections.Generic;
using QuavoTra.Engine.Common;
using System.Linq;
using System.Text;
using static QuavoTra.Helper.FormHelper;
using QuavoTra.Web.WFDesign.Entity;

namespace QuavoTra.Web.WFDesign.Design
{
    /// <summary>
    /// IsReusable returns false, so ASP.NET builds a new handler for each request and the two
    /// fields below are never shared between requests.
    /// </summary>
    public class AddFlow1 : IHttpHandler
    {
        WfFormLayout wl = new WfFormLayout();
        ProcessManager _pm = new ProcessManager();
        /// <summary>
        /// The AjaxType checks are separate ifs, not else-ifs, but the values exclude each other,
        /// so at most one branch runs. Replies are plain text: a process GUID on success, or short
        /// codes such as "Add-1", "Add0" and "Update-1".
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            if (context.Request.Form["AjaxType"] == "info")
            {
                var entity = new ProcessEntity();
                entity.ProcessName = context.Request.Form["ProcessName"];
                // The ".xml" extension is always appended, so the client sends the bare file name.
                entity.XmlFileName = context.Request.Form["XmlFileName"] + ".xml";
                entity.XmlFilePath = context.Request.Form["XmlFilePath"];
                entity.Description = context.Request.Form["ProcessDescription"];
                entity.CreatedDateTime = DateTime.Now;
                entity.LastUpdatedDateTime = DateTime.Now;
                // The workflow root is the application base directory plus the WorkflowFileServer
                // setting. The full file path is that root, then the posted subfolder, then the
                // file name.
                string folder = AppDomain.CurrentDomain.BaseDirectory + ConfigHelper.GetAppSettingString("WorkflowFileServer");
                string path = folder + "\\" + entity.XmlFilePath + "\\" + entity.XmlFileName;//xml完整路径

                //XML文件只能在流程文件夹内
                if (!Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar)).StartsWith(Path.GetFullPath(folder.Replace('\\', Path.DirectorySeparatorChar)) + Path.DirectorySeparatorChar))
                {
                    // Reached when the normalised path falls outside the workflow root, for
                    // example when XmlFilePath is "..\\..". The root gets a trailing separator
                    // before the prefix test, so a sibling folder whose name merely starts with
                    // the root's name does not pass. The reply reuses the normal add or update
                    // failure code.
                    context.Response.Write(string.IsNullOrEmpty(context.Request.Form["ProcessGUID"]) ? "Add0" : "Update-1");
                }
                else if (string.IsNullOrEmpty(context.Request.Form["ProcessGUID"]))
                {
                    // An add never overwrites an existing definition file. The client gets "Add-1"
                    // instead.
                    if (File.Exists(path))
                    {
                        context.Response.Write("Add-1");
                    }
                    else
                    {
                        //创建流程XML文件
                        XMLHelper.CreateXmlDocument(path, "Package", "1.0", "utf-8", "");
                        // A PageUrl of "0" means no form is bound yet. The save-form branch
                        // ignores a posted "0" in the same way.
                        entity.PageUrl = "0";
                        _pm.Insert(entity);
                        // The process GUID is returned only if a record can be found again by file
                        // name and folder after the insert. Otherwise the reply is "Add0".
                        ProcessEntity flow = _pm.GetByRoute(entity.XmlFileName, entity.XmlFilePath).FirstOrDefault();//获取重复的
                        if (flow != null)
                            context.Response.Write(entity.ProcessGUID.ToString());
                        else
                            context.Response.Write("Add0");

                    }

                }
                else
                {
                    // An update needs the file to exist already at the posted folder and name.
                    // Pointing a process at a file that isn't there gives "Update-1".
                    if (File.Exists(path))
                    {
                        // Guid.Parse throws on a malformed ProcessGUID, so a bad id ends the
                        // request with an exception instead of a reply code.
                        entity.ProcessGUID = Guid.Parse(context.Request.Form["ProcessGUID"]);
                        ProcessEntity model = _pm.GetById(entity.ProcessGUID);
                        // The posted form carries no creation time or bound form. Both are copied
                        // from the stored record, so the entity does not keep the DateTime.Now set
                        // above or lose its PageUrl.
                        entity.CreatedDateTime = model.CreatedDateTime;
                        entity.PageUrl = model.PageUrl;
                        _pm.Update(entity);
                        //流程修改了，删除遗留的缓存流程
                        ProcessModel mp = new ProcessModel(entity.ProcessGUID);
                        // Runs after the record update so the next load of this process does not
                        // reuse a definition read before the change.
                        mp.RemoveProcessDefinition();
                        context.Response.Write(entity.ProcessGUID.ToString());
                    }
                    else
                    {
                        context.Response.Write("Update-1");
                    }
                }

            }
            // PageUrl is read as an integer form id, so a process whose PageUrl is not numeric
            // makes int.Parse throw here.
            if (context.Request.Form["AjaxType"] == "get-form")
            {
                string ProcessGUID = context.Request.Form["ProcessGUID"];
                ProcessEntity model = _pm.GetById(Guid.Parse(ProcessGUID));
                WfFormLayout.WFFORM form = wl.GetFormByID(int.Parse(model.PageUrl));
                string suburl = context.Request.ApplicationPath;
                // A fixed path prefix inside the stored layout is replaced with this application's
                // path. With an ApplicationPath of "/app", "<prefix>/img/a.png" becomes
                // "/app/img/a.png".
                form.LAYOUT = form.LAYOUT.Replace("/CIS.MES.Site", suburl);
                form.LAYOUTHTML = form.LAYOUTHTML.Replace("/CIS.MES.Site", suburl);
                string jsonForm = CommonHelper.ObjectToJson(form);
                context.Response.Write(jsonForm);
            }
            // FORM_ID takes two shapes. A plain id such as "12" binds form 12 directly. A dashed
            // value such as "12-x" copies form 12 and binds the copy.
            if (context.Request.Form["AjaxType"] == "save-form")
            {
                string ProcessGUID = context.Request.Form["ProcessGUID"];
                string FORM_ID = context.Request.Form["FORM_ID"];
                ProcessEntity entity = _pm.GetById(Guid.Parse(ProcessGUID));

                if (FORM_ID.IndexOf("-") == -1)
                {
                    // An empty or "0" id leaves the current binding unchanged.
                    if (!string.IsNullOrEmpty(FORM_ID) && FORM_ID != "0")
                    {
                        entity.PageUrl = FORM_ID;
                        _pm.Update(entity);
                    }
                }
                else
                {
                    // Only the text before the first dash is parsed as the source form id.
                    WfFormLayout.WFFORM form = wl.GetFormByID(int.Parse(FORM_ID.Split('-')[0]));
                    // Zeroing FORM_ID before SaveForm gives the copy its own id. That returned id
                    // becomes the process's PageUrl, and a suffix is added to the copy's name.
                    form.FORM_ID = 0;
                    form.FORM_NAME = form.FORM_NAME + "-副本";
                    int id = wl.SaveForm(form);
                    entity.PageUrl = id.ToString();
                    _pm.Update(entity);
                }


            }
            // The order matters here. Back up the file, parse the posted graph, rebuild the XML,
            // save it, then call RemoveProcessDefinition. Nothing is written when the file doesn't
            // exist.
            if (context.Request.Form["AjaxType"] == "save-flow")
            {
                string ProcessGUID = context.Request.Form["ProcessGUID"];
                ProcessEntity entity = _pm.GetById(Guid.Parse(ProcessGUID));
                string path = AppDomain.CurrentDomain.BaseDirectory + ConfigHelper.GetAppSettingString("WorkflowFileServer") + "\\" + entity.XmlFilePath + "\\" + entity.XmlFileName;//xml完整路径
                if (File.Exists(path))
                {
                    XmlDocument doc = new XmlDocument();
                    // The backup name starts with the current time down to the second. Two saves
                    // within the same second share one backup name, and RemoveXmlFile deletes the
                    // older backup first.
                    string path2 = AppDomain.CurrentDomain.BaseDirectory + ConfigHelper.GetAppSettingString("WorkflowFileServer") + "\\BackUp\\" + System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-") + entity.XmlFileName;//xml完整路径
                    // The move runs before the rebuild. If it throws, the exception is rethrown
                    // and the original file is not overwritten.
                    RemoveXmlFile(path, path2);
                    JsonData jdata = CommonHelper.JsonToObject<JsonData>(context.Request.Form["result"]);
                    // An isadd of "0" passes type 2, which keeps the ids posted by the designer.
                    // Any other value passes type 1, which gives every node and line a new GUID.
                    doc = JsonToWorkFlowXML(entity, jdata, context.Request.Form["isadd"] == "0" ? 2 : 1);
                    doc.Save(path);
                    ProcessModel mp = new ProcessModel(entity.ProcessGUID);
                    mp.RemoveProcessDefinition();
                }
            }
        }

        /// <summary>
        /// Escapes a value for use inside the single-quoted strings that XMLTOJSON writes: quotes,
        /// backslashes and control characters. HttpUtility.JavaScriptStringEncode returns an empty
        /// string for null.
        /// </summary>
        private static string Js(string value)
        {
            return HttpUtility.JavaScriptStringEncode(value);
        }

        /// <summary>
        /// Builds a JavaScript object literal, not strict JSON, because keys are unquoted and
        /// strings are single-quoted. Its shape is {initNum, title, nodes:{guid:{...}},
        /// lines:{guid:{...}}, areas:{}}, and JsonToWorkFlowXML reads the same field names back.
        /// </summary>
        public string XMLTOJSON(string ProcessGUID)
        {
            ProcessEntity entity = _pm.GetById(Guid.Parse(ProcessGUID));
            string path = AppDomain.CurrentDomain.BaseDirectory + ConfigHelper.GetAppSettingString("WorkflowFileServer") + "\\" + entity.XmlFilePath + "\\" + entity.XmlFileName;//xml完整路径
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, DTDs and external references named in the file are not fetched
            // while it loads.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(path);
            StringBuilder json = new StringBuilder();
            // initNum falls back to "0" when the WorkflowProcess node or its attribute is missing.
            // It is inserted without quotes, so it must be numeric text.
            string initNumAttribute = XMLHelper.GetXmlNodeByXpath(xmlDoc, XPDLDefinition.StrXmlWorkflowProcessPath) == null ? "0" : XMLHelper.GetXmlAttribute(XMLHelper.GetXmlNodeByXpath(xmlDoc, XPDLDefinition.StrXmlWorkflowProcessPath), "initNum");
            string initNum = initNumAttribute == null ? "0" : initNumAttribute;
            json.Append("{initNum:" + initNum + ",title:'" + Js(entity.ProcessName) + "',nodes:{");
            ProcessModel ProcessModel = new ProcessModel(entity);
            List<ActivityEntity> list = ProcessModel.GetActivityList(xmlDoc);
            // j counts written activities so only the last one is closed without a comma. With
            // three activities the closers are "},", "}," and "}". The role, user and line loops
            // below use the same pattern.
            int j = 0;
            foreach (var activity in list)
            {
                j++;
                json.Append("'" + activity.ActivityGUID.ToString() + "':");
                json.Append("{");
                json.Append("name:'" + Js(activity.ActivityName) + "',id:'" + activity.ActivityGUID.ToString() + "',open:'" + Js(activity.open) + "'");
                XmlNode Locations = activity.LocationNode;
                if (Locations != null)
                {
                    // The location values go in unquoted and only when a Location node exists.
                    // Nodes without one get no coordinates.
                    json.Append(",left:" + XMLHelper.GetXmlAttribute(Locations, "left"));
                    json.Append(",top:" + XMLHelper.GetXmlAttribute(Locations, "top"));
                    json.Append(",width:" + XMLHelper.GetXmlAttribute(Locations, "width"));
                    json.Append(",height:" + XMLHelper.GetXmlAttribute(Locations, "height"));

                }
                json.Append(",");
                switch (activity.ActivityType)
                {
                    case ActivityTypeEnum.StartNode:
                        // Start nodes carry their allowed roles and named users, just like task
                        // nodes.
                        json.Append("type:'start round'");
                        IList<string> roles = activity.Roles;
                        json.Append(",Roles:[");
                        int i = 0;
                        foreach (string s in roles)
                        {
                            i++;
                            json.Append("{roleid:'" + Js(s) + "'");
                            if (i < roles.Count)
                                json.Append("},");
                            else
                                json.Append("}");
                        }
                        json.Append("]");
                        PerformerList users = activity.Users;
                        json.Append(",Users:[");
                        int x = 0;
                        foreach (Performer s in users)
                        {
                            x++;
                            json.Append("{userid:'" + s.UserID.ToString() + "',username:'" + Js(s.UserName) + "'");
                            if (x < users.Count)
                                json.Append("},");
                            else
                                json.Append("}");
                        }
                        json.Append("]");
                        break;
                    case ActivityTypeEnum.EndNode:
                        json.Append("type:'end'");
                        break;
                    case ActivityTypeEnum.TaskNode:
                        // A task with a complex type other than None is shown as 'chat'. Its merge
                        // type and its optional completion order go with it.
                        if (activity.ActivityTypeDetail.ComplexType != ComplexTypeEnum.None)
                        {
                            json.Append("type:'chat',ComplexTypeEnum:'" + activity.ActivityTypeDetail.ComplexType.ToString() + "'");
                            json.Append(",MergeTypeEnum:'" + activity.ActivityTypeDetail.MergeType.ToString() + "'");
                            if (activity.ActivityTypeDetail.CompleteOrder != null)
                            {
                                json.Append(",completeorder:'" + activity.ActivityTypeDetail.CompleteOrder.ToString() + "'");
                            }
                        }
                        else
                        {
                            json.Append("type:'task'");
                        }
                        if (activity.TaskImplementDetail != null)
                        {
                            json.Append(",assembly:'" + Js(activity.TaskImplementDetail.Assembly) + "'");
                            json.Append(",Ainterface:'" + Js(activity.TaskImplementDetail.Interface) + "'");
                            json.Append(",modelclass:'" + Js(activity.TaskImplementDetail.ModelClass) + "'");
                            json.Append(",method:'" + Js(activity.TaskImplementDetail.Method) + "'");
                            json.Append(",methodafter:'" + Js(activity.TaskImplementDetail.MethodAfter) + "'");
                            json.Append(",methodback:'" + Js(activity.TaskImplementDetail.MethodBack) + "'");
                            json.Append(",methodbackafter:'" + Js(activity.TaskImplementDetail.MethodBackAfter) + "'");
                            json.Append(",methodcondition:'" + Js(activity.TaskImplementDetail.methodcondition) + "'");
                        }
                        ButtonControl btns = activity.BC;

                        if (btns != null)
                        {
                            // The button flags are wrapped in a one-element array.
                            // AddActivityUsersAndRoles reads only Buttons[0] when saving.
                            json.Append(",Buttons:[{Run:'" + btns.Run.ToString() + "',RunStratight:'" + btns.RunStratight.ToString() + "',Withdraw:'" + btns.Withdraw.ToString() + "',SentBack:'" + btns.SentBack.ToString() + "',Reverse:'" + btns.Reverse.ToString() + "',Entrust:'" + btns.Entrust.ToString() + "'}]");
                        }
                        IList<string> Taskroles = activity.Roles;
                        json.Append(",Roles:[");
                        int Tk = 0;
                        foreach (string s in Taskroles)
                        {
                            Tk++;
                            json.Append("{roleid:'" + Js(s) + "'");
                            if (Tk < Taskroles.Count)
                                json.Append("},");
                            else
                                json.Append("}");
                        }
                        json.Append("]");
                        PerformerList Taskusers = activity.Users;
                        json.Append(",Users:[");
                        int Tus = 0;
                        foreach (Performer s in Taskusers)
                        {
                            Tus++;
                            json.Append("{userid:'" + s.UserID.ToString() + "',username:'" + Js(s.UserName) + "'");
                            if (Tus < Taskusers.Count)
                                json.Append("},");
                            else
                                json.Append("}");
                        }
                        json.Append("]");

                        break;
                    case ActivityTypeEnum.SubProcessNode:
                        // subid is not on the activity entity. It is read from the ActivityType
                        // element of this activity's XML node.
                        string subid = XMLHelper.GetXmlAttribute(ProcessModel.GetXmlActivityNodeFromXmlFile(activity.ActivityGUID).SelectSingleNode("ActivityType"), "subid");
                        json.Append("type:'complex mix',subid:'" + Js(subid) + "'");
                        break;
                    case ActivityTypeEnum.GatewayNode:
                        // A Split gateway is shown as 'fork' and every other split/join type as
                        // 'join'. The direction is sent as the enum name.
                        json.Append("type:'" + (activity.GatewaySplitJoinType == GatewaySplitJoinTypeEnum.Split ? "fork" : "join") + "'");
                        json.Append(",GatewayDirectionEnum:'" + activity.GatewayDirectionType.ToString() + "'");
                        break;
                    case ActivityTypeEnum.PluginNode:
                        // Plugin nodes always come back as 'node', even if they were saved from a
                        // 'plug' or 'state' element.
                        json.Append("type:'node'");
                        if (activity.TaskImplementDetail != null)
                        {
                            json.Append(",assembly:'" + Js(activity.TaskImplementDetail.Assembly) + "'");
                            json.Append(",Ainterface:'" + Js(activity.TaskImplementDetail.Interface) + "'");
                            json.Append(",modelclass:'" + Js(activity.TaskImplementDetail.ModelClass) + "'");
                            json.Append(",method:'" + Js(activity.TaskImplementDetail.Method) + "'");
                            json.Append(",methodafter:'" + Js(activity.TaskImplementDetail.MethodAfter) + "'");
                            json.Append(",methodback:'" + Js(activity.TaskImplementDetail.MethodBack) + "'");
                            json.Append(",methodbackafter:'" + Js(activity.TaskImplementDetail.MethodBackAfter) + "'");
                            json.Append(",methodcondition:'" + Js(activity.TaskImplementDetail.methodcondition) + "'");
                        }
                        break;
                    default:
                        break;
                }

                if (j < list.Count)
                    json.Append("},");
                else
                    json.Append("}");
            }
            json.Append("},");

            List<TransitionEntity> TransitionList = ProcessModel.GetTransitionEntity(xmlDoc);
            json.Append("lines:{");
            int i2 = 0;
            foreach (var transition in TransitionList)
            {
                i2++;
                json.Append("'" + transition.TransitionGUID.ToString() + "':");
                json.Append("{");
                // M is written without quotes, so it must already be numeric text.
                json.Append("from:'" + transition.FromActivityGUID.ToString() + "',to:'" + transition.ToActivityGUID.ToString() + "',TransitionType:'" + transition.DirectionType.ToString() + "',name:'" + Js(transition.Name) + "',id:'" + transition.TransitionGUID.ToString() + "',type:'" + transition.type + "',M:" + transition.M + ",marked:'" + transition.marked + "',alt:'" + Js(transition.alt) + "'");
                if (transition.Condition != null)
                {
                    // Line breaks are removed from condition text before encoding, so the designer
                    // gets it on one line.
                    json.Append(",conditiontype:'" + transition.Condition.ConditionType.ToString() + "',conditiontext:'" + Js(System.Text.RegularExpressions.Regex.Replace(transition.Condition.ConditionText, @"[\n\r]", "")) + "'");
                }
                if (transition.GroupBehaviour != null)
                {
                    json.Append(",priority:'" + transition.GroupBehaviour.Priority.ToString() + "',parallelOption:'" + transition.GroupBehaviour.ParallelOption.ToString() + "'");
                }
                if (i2 < TransitionList.Count)
                    json.Append("},");
                else
                    json.Append("}");
            }
            json.Append("},");
            // Areas are never stored in the XML, so this is always empty.
            json.Append("areas:{}");
            json.Append("}");

            return json.ToString();

        }

        /// <summary>
        /// Starts from a fresh document that CreateXmlDocument writes at the process path, which
        /// save-flow has just moved away. The graph is then appended under
        /// Package/WorkflowProcess/Process. The caller must save the returned document, because
        /// nothing is written to disk here beyond the empty file.
        /// </summary>
        public XmlDocument JsonToWorkFlowXML(ProcessEntity PE, JsonData JD, int type)
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + ConfigHelper.GetAppSettingString("WorkflowFileServer") + "\\" + PE.XmlFilePath + "\\" + PE.XmlFileName;
            XMLHelper.CreateXmlDocument(path, "Package", "1.0", "utf-8", "");

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(path);
            XmlNode pkg = xmlDoc.SelectSingleNode("Package");
            XmlElement WorkflowProcess = xmlDoc.CreateElement("WorkflowProcess");
            // initNum is copied through unchanged so XMLTOJSON can return it on the next load.
            WorkflowProcess.SetAttribute("initNum", JD.initNum.ToString());
            pkg.AppendChild(WorkflowProcess);

            XmlElement Process = xmlDoc.CreateElement("Process");
            Process.SetAttribute("name", PE.ProcessName);
            Process.SetAttribute("id", PE.ProcessGUID.ToString());
            WorkflowProcess.AppendChild(Process);

            XmlElement Description = xmlDoc.CreateElement("Description");
            Description.InnerText = PE.Description;
            Process.AppendChild(Description);

            XmlElement Activitys = xmlDoc.CreateElement("Activities");
            Process.AppendChild(Activitys);
            foreach (nodeData x in JD.nodes)
            {
                // The id depends on type, as described in GetNewGuid. An id that is neither
                // "demo"-marked nor a GUID makes type 2 throw.
                string idnew = GetNewGuid(x.id, type).ToString();
                XmlElement Activity = xmlDoc.CreateElement("Activity");
                Activity.SetAttribute("name", x.name);
                Activity.SetAttribute("id", idnew);
                // The designer sends the literal text "undefined" for unset fields. Every optional
                // field in this method is checked against it as well as against empty.
                if (x.open != "undefined")
                {
                    Activity.SetAttribute("open", x.open);
                }

                // Stores the resolved id on the node so FindIDByUIName can later turn this node's
                // designer id into the stored one.
                x.idour = idnew;
                //Activity Type
                XmlElement ActivityType = xmlDoc.CreateElement("ActivityType");
                switch (x.type)
                {
                    case "start round":
                        ActivityType.SetAttribute("type", "StartNode");
                        AddActivityUsersAndRoles(x, xmlDoc, Activity);
                        break;
                    case "end":
                        ActivityType.SetAttribute("type", "EndNode");
                        break;

                    // 'task' and 'chat' are both written as TaskNode, and only the complextype
                    // attribute tells them apart on reload. 'complex mix' becomes a SubProcessNode
                    // with its subid. All three can carry an Implement element and performers.
                    case "task":
                    case "chat":
                    case "complex mix":
                        if (x.type == "task") ActivityType.SetAttribute("type", "TaskNode");
                        else if (x.type == "chat") ActivityType.SetAttribute("type", "TaskNode");
                        else if (x.type == "complex mix")
                        {
                            ActivityType.SetAttribute("type", "SubProcessNode");
                            ActivityType.SetAttribute("subid", x.subid);
                        }
                        if (!string.IsNullOrEmpty(x.ComplexTypeEnum) && x.ComplexTypeEnum != "undefined")
                            ActivityType.SetAttribute("complextype", x.ComplexTypeEnum);
                        if (!string.IsNullOrEmpty(x.MergeTypeEnum) && x.MergeTypeEnum != "undefined")
                            ActivityType.SetAttribute("mergetype", x.MergeTypeEnum);
                        if (!string.IsNullOrEmpty(x.completeorder) && x.completeorder != "undefined")
                            ActivityType.SetAttribute("completeorder", x.completeorder);
                        //implement
                        if (!string.IsNullOrEmpty(x.assembly) && x.assembly != "undefined")
                        {
                            XmlElement Implement = xmlDoc.CreateElement("Implement");
                            Implement.SetAttribute("type", ImplementationTypeEnum.IAssembly.ToString());
                            XmlElement Content = xmlDoc.CreateElement("Content");
                            Content.SetAttribute("assembly", x.assembly);
                            Content.SetAttribute("interface", x.Ainterface);
                            Content.SetAttribute("modelclass", x.modelclass);
                            Content.SetAttribute("method", x.method);
                            Content.SetAttribute("methodafter", x.methodafter);
                            Content.SetAttribute("methodback", x.methodback);
                            Content.SetAttribute("methodbackafter", x.methodbackafter);
                            Content.SetAttribute("methodcondition", x.methodcondition);
                            Implement.AppendChild(Content);
                            Activity.AppendChild(Implement);
                        }
                        AddActivityUsersAndRoles(x, xmlDoc, Activity);
                        break;
                    // 'fork' and 'join' differ only in gatewaySplitJoinType. gatewayDirection is
                    // written as posted.
                    case "fork":
                        ActivityType.SetAttribute("type", "GatewayNode");
                        ActivityType.SetAttribute("gatewaySplitJoinType", "Split");
                        ActivityType.SetAttribute("gatewayDirection", x.GatewayDirectionEnum);
                        break;
                    case "join":
                        ActivityType.SetAttribute("type", "GatewayNode");
                        ActivityType.SetAttribute("gatewaySplitJoinType", "Join");
                        ActivityType.SetAttribute("gatewayDirection", x.GatewayDirectionEnum);
                        break;
                    // 'plug', 'node' and 'state' all produce the same PluginNode with an optional
                    // Implement element, and no performers or buttons.
                    case "plug":
                        ActivityType.SetAttribute("type", "PluginNode");
                        if (!string.IsNullOrEmpty(x.assembly) && x.assembly != "undefined")
                        {
                            XmlElement Implement = xmlDoc.CreateElement("Implement");
                            Implement.SetAttribute("type", ImplementationTypeEnum.IAssembly.ToString());
                            XmlElement Content = xmlDoc.CreateElement("Content");
                            Content.SetAttribute("assembly", x.assembly);
                            Content.SetAttribute("interface", x.Ainterface);
                            Content.SetAttribute("modelclass", x.modelclass);
                            Content.SetAttribute("method", x.method);
                            Content.SetAttribute("methodafter", x.methodafter);
                            Content.SetAttribute("methodback", x.methodback);
                            Content.SetAttribute("methodbackafter", x.methodbackafter);
                            Content.SetAttribute("methodcondition", x.methodcondition);
                            Implement.AppendChild(Content);
                            Activity.AppendChild(Implement);
                        }
                        break;
                    case "node":
                        ActivityType.SetAttribute("type", "PluginNode");
                        if (!string.IsNullOrEmpty(x.assembly) && x.assembly != "undefined")
                        {
                            XmlElement Implement = xmlDoc.CreateElement("Implement");
                            Implement.SetAttribute("type", ImplementationTypeEnum.IAssembly.ToString());
                            XmlElement Content = xmlDoc.CreateElement("Content");
                            Content.SetAttribute("assembly", x.assembly);
                            Content.SetAttribute("interface", x.Ainterface);
                            Content.SetAttribute("modelclass", x.modelclass);
                            Content.SetAttribute("method", x.method);
                            Content.SetAttribute("methodafter", x.methodafter);
                            Content.SetAttribute("methodback", x.methodback);
                            Content.SetAttribute("methodbackafter", x.methodbackafter);
                            Content.SetAttribute("methodcondition", x.methodcondition);
                            Implement.AppendChild(Content);
                            Activity.AppendChild(Implement);
                        }
                        break;
                    case "state":
                        ActivityType.SetAttribute("type", "PluginNode");
                        if (!string.IsNullOrEmpty(x.assembly) && x.assembly != "undefined")
                        {
                            XmlElement Implement = xmlDoc.CreateElement("Implement");
                            Implement.SetAttribute("type", ImplementationTypeEnum.IAssembly.ToString());
                            XmlElement Content = xmlDoc.CreateElement("Content");
                            Content.SetAttribute("assembly", x.assembly);
                            Content.SetAttribute("interface", x.Ainterface);
                            Content.SetAttribute("modelclass", x.modelclass);
                            Content.SetAttribute("method", x.method);
                            Content.SetAttribute("methodafter", x.methodafter);
                            Content.SetAttribute("methodback", x.methodback);
                            Content.SetAttribute("methodbackafter", x.methodbackafter);
                            Content.SetAttribute("methodcondition", x.methodcondition);
                            Implement.AppendChild(Content);
                            Activity.AppendChild(Implement);
                        }
                        break;
                    default:

                        break;
                }

                //Location
                Activity.AppendChild(ActivityType);
                // Location holds the geometry and the marked and alt values. XMLTOJSON reads back
                // only the four geometry attributes.
                XmlElement Location = xmlDoc.CreateElement("Location");
                Location.SetAttribute("left", x.left);
                Location.SetAttribute("top", x.top);
                Location.SetAttribute("width", x.width);
                Location.SetAttribute("height", x.height);

                Location.SetAttribute("marked", x.marked);
                Location.SetAttribute("alt", x.alt);
                Activity.AppendChild(Location);

                Activitys.AppendChild(Activity);


            }
            XmlElement Transitions = xmlDoc.CreateElement("Transitions");
            Process.AppendChild(Transitions);
            // Lines are handled after every node, because their endpoints need the idour values
            // set in the node loop.
            foreach (lineData x in JD.lines)
            {
                XmlElement Transition = xmlDoc.CreateElement("Transition");
                Transition.SetAttribute("name", x.name);
                Transition.SetAttribute("id", GetNewGuid(x.id, type).ToString());
                // The endpoints are turned into stored node ids. An endpoint that matches no node
                // is written as an empty string.
                Transition.SetAttribute("from", FindIDByUIName(x.from, JD));
                Transition.SetAttribute("to", FindIDByUIName(x.to, JD));
                Transition.SetAttribute("type", x.type);
                Transition.SetAttribute("M", x.M);
                Transition.SetAttribute("marked", x.marked);
                Transition.SetAttribute("alt", x.alt);
                // A missing or "undefined" direction is saved as "Forward".
                Transition.SetAttribute("direction", string.IsNullOrEmpty(x.TransitionType) || x.TransitionType == "undefined" ? "Forward" : x.TransitionType);

                // A Condition element is written only when both the type and the text are present.
                if (!string.IsNullOrEmpty(x.conditiontype) && !string.IsNullOrEmpty(x.conditiontext) && x.conditiontype != "undefined" && x.conditiontext != "undefined")
                {
                    XmlElement Condition = xmlDoc.CreateElement("Condition");
                    Condition.SetAttribute("type", x.conditiontype);//条件类型
                    XmlElement ConditionText = xmlDoc.CreateElement("ConditionText");
                    // Any "]]>" inside the text is split across two CDATA sections, so the markup
                    // stays well formed. For example, "a]]>b" becomes
                    // "<![CDATA[a]]]]><![CDATA[>b]]>", which reads back as "a]]>b".
                    ConditionText.InnerXml = "<![CDATA[" + x.conditiontext.Replace("]]>", "]]]]><![CDATA[>") + "]]>";
                    Condition.AppendChild(ConditionText);
                    Transition.AppendChild(Condition);
                }
                // A GroupBehaviour element is written only when both the priority and the parallel
                // option are present.
                if (!string.IsNullOrEmpty(x.priority) && !string.IsNullOrEmpty(x.parallelOption) && x.priority != "undefined" && x.parallelOption != "undefined")
                {
                    XmlElement GroupBehaviour = xmlDoc.CreateElement("GroupBehaviour");
                    GroupBehaviour.SetAttribute("priority", x.priority);
                    GroupBehaviour.SetAttribute("parallelOption", x.parallelOption);
                    Transition.AppendChild(GroupBehaviour);
                }
                Transitions.AppendChild(Transition);
            }
            return xmlDoc;
        }

        /// <summary>
        /// Type 1 always returns a new GUID. Otherwise, an id containing "demo" gets a new GUID and
        /// any other id is kept, for example "demo_3" becomes a new GUID. A kept id must parse as a
        /// GUID or Guid.Parse throws.
        /// </summary>
        public static Guid GetNewGuid(string OrgGuid, int type)
        {
            if (type == 1)
            {
                return Guid.NewGuid();
            }
            else
            {
                if (OrgGuid.Contains("demo"))
                {
                    return Guid.NewGuid();
                }
                else
                    return Guid.Parse(OrgGuid);
            }
        }

        /// <summary>
        /// Writes optional Button, Performers and Users children for start and task-like nodes.
        /// Each group is left out when its list is empty. Only the first Buttons entry is used.
        /// Roles become Performer elements with roleid and rolename, and users become User elements
        /// with userid and username.
        /// </summary>
        public void AddActivityUsersAndRoles(nodeData x, XmlDocument xmlDoc, XmlElement Activity)
        {
            if (x.Buttons.Count > 0)
            {
                XmlElement Button = xmlDoc.CreateElement("Button");
                XmlElement Control = xmlDoc.CreateElement("Control");
                Control.SetAttribute("Run", x.Buttons[0].Run.ToString());
                Control.SetAttribute("RunStratight", x.Buttons[0].RunStratight.ToString());
                Control.SetAttribute("Withdraw", x.Buttons[0].Withdraw.ToString());
                Control.SetAttribute("SentBack", x.Buttons[0].SentBack.ToString());
                Control.SetAttribute("Reverse", x.Buttons[0].Reverse.ToString());
                Control.SetAttribute("Entrust", x.Buttons[0].Entrust.ToString());
                Button.AppendChild(Control);
                Activity.AppendChild(Button);
            }
            if (x.Roles.Count > 0)
            {
                XmlElement Roles = xmlDoc.CreateElement("Performers");
                Activity.AppendChild(Roles);
                foreach (RoleModel2 role in x.Roles)
                {
                    XmlElement Role = xmlDoc.CreateElement("Performer");
                    Role.SetAttribute("roleid", role.roleid.ToString());
                    Role.SetAttribute("rolename", role.rolename);
                    Roles.AppendChild(Role);
                }
            }
            if (x.Users.Count > 0)
            {
                XmlElement Users = xmlDoc.CreateElement("Users");
                Activity.AppendChild(Users);
                foreach (Performer2 rv in x.Users)
                {
                    XmlElement Role = xmlDoc.CreateElement("User");
                    Role.SetAttribute("userid", rv.userid.ToString());
                    Role.SetAttribute("username", rv.username);
                    Users.AppendChild(Role);
                }
            }
        }
        /// <summary>
        /// Does a linear search over the posted nodes, so with duplicate designer ids the first
        /// match wins. It returns an empty string when nothing matches. It only works after the
        /// node loop in JsonToWorkFlowXML has set each idour.
        /// </summary>
        public static string FindIDByUIName(string UIID, JsonData JD)
        {
            foreach (nodeData x in JD.nodes)
            {
                if (UIID == x.id)
                    return x.idour;
            }
            return "";

        }

        /// <summary>
        /// Moves the live definition to the backup path. An empty file is created first when the
        /// source is missing so the move can still succeed. Any file already at the backup path is
        /// deleted beforehand. Errors are rethrown after logging so save-flow stops before writing.
        /// </summary>
        public void RemoveXmlFile(string path, string path2)
        {
            try
            {
                if (!File.Exists(path))
                {
                    // Create the file.
                    using (FileStream fs = File.Create(path))
                    {
                    }
                }
                if (File.Exists(path2))
                    File.Delete(path2);
                File.Move(path, path2);
                Console.WriteLine("{0} was moved to {1}.", path, path2);

                // See if the original exists now.
                if (File.Exists(path))
                {
                    Console.WriteLine("The original file still exists, which is unexpected.");
                }
                else
                {
                    Console.WriteLine("The original file no longer exists, which is expected.");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("The process failed: {0}", e.ToString());
                throw;//没有备份，不覆盖原文件
            }

        }



        /// <summary>
        /// Returning false makes ASP.NET create a new handler for each request, so the instance
        /// fields are never shared.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
    /// <summary>
    /// A plain text/value pair, set through the constructor.
    /// </summary>
    public class DropDownModel
    {
        public DropDownModel(string Text, string Value)
        {
            this.Text = Text;
            this.Value = Value;
        }
        public string Text { get; set; }

        public string Value { get; set; }
    }
}
