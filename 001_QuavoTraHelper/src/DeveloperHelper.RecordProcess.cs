/*
 * Keeps a reference row (WFREFER) that links a business record, given by RECORDGUID, to the
 * current state of its workflow instance. GetWFREFER reads the instance's current activity
 * instances through DeveloperGetRunningNodeList. It maps each activity GUID to a display status
 * from WFACTIVITYSTATUS and flattens one or several nodes into the row's string fields.
 * DeveloperStartProcess inserts the first row built this way. UpdateRecordProcess later finds that
 * row by process instance ID, rebuilds it and saves it, and DeveloperGetProcess only reads a
 * stored row back.
 */
using QuavoTra.Engine.Common;
using QuavoTra.Engine.Core.Result;
using QuavoTra.Engine.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuavoTra.Helper
{
    public partial class DeveloperHelper
    {
        private WFREFER GetWFREFER(int AppInstanceID, string ProcessGUID, string RECORDGUID, int? PARENT_PROCESSINSTANCEID)
        {

            // Passing false takes the first instance for AppInstanceID and ProcessGUID whether or
            // not it is running. When no open or running activity is left, the list holds the
            // end-node instance instead, so an ended process still produces a row.
            List<QuavoTra.Engine.Business.Entity.ActivityInstanceEntity> NodeList = DeveloperGetRunningNodeList(AppInstanceID, ProcessGUID, false);
            // Status rows are matched by comparing ACTIVITYGUID with the activity's
            // Guid.ToString(), which gives lowercase hyphenated text, so stored GUIDs must use
            // that same text form to be found.
            List<WFACTIVITYSTATUS> statuses = new WFACTIVITYSTATUSMethod().GetStatusByProcessGUID(ProcessGUID);
            WFREFER model = new WFREFER();
            model.RECORDGUID = RECORDGUID;
            // Instance-level fields come from the first node, because every node in the list was
            // fetched for a single ProcessInstanceID.
            model.APPINSTANCEID = NodeList.FirstOrDefault().AppInstanceID;
            model.PROCESSGUID = NodeList.FirstOrDefault().ProcessGUID.ToString();
            model.PROCESSINSTANCEID = NodeList.FirstOrDefault().ProcessInstanceID;
            if (NodeList.Count == 1)
            {
                model.ACTIVITYGUID = NodeList.FirstOrDefault().ActivityGUID.ToString();
                model.ACTIVITYINSTANCEID = NodeList.FirstOrDefault().ActivityInstanceID.ToString();
                model.ACTIVITYNAME = NodeList.FirstOrDefault().ActivityName;
                WFACTIVITYSTATUS status = statuses.Where(y => y.ACTIVITYGUID == model.ACTIVITYGUID).FirstOrDefault();
                // Without a status mapping, the activity GUID text is stored as STATUS in its
                // place.
                if (status == null)
                    model.STATUS = NodeList.FirstOrDefault().ActivityGUID.ToString();
                else
                    model.STATUS = status.STATUS;
                model.CREATEDBYUSERID = NodeList.FirstOrDefault().CreatedByUserID.ToString();
                model.CREATEDBYUSERNAME = NodeList.FirstOrDefault().CreatedByUserName.ToString();
                model.CREATEDDATETIME = NodeList.FirstOrDefault().CreatedDateTime.ToString();
                model.ASSIGNEDTOUSERS = NodeList.FirstOrDefault().AssignedToUsers == null ? "" : NodeList.FirstOrDefault().AssignedToUsers;
                model.BACKWARDTYPE = NodeList.FirstOrDefault().BackwardType.ToString();
                model.BACKSRCACTIVITYINSTANCEID = NodeList.FirstOrDefault().BackSrcActivityInstanceID.ToString();
            }
            else
            {
                // Parallel nodes are joined into '#'-terminated lists, one entry per node and in
                // the same order in every field, so entry i of each field describes the same node.
                // For example, nodes A and B with assignees null and u2 give ACTIVITYGUID "A#B#"
                // and ASSIGNEDTOUSERS "#u2#". The fields start out null, and concatenating null
                // with a string yields just the string.
                foreach (var x in NodeList)
                {
                    model.ACTIVITYGUID = model.ACTIVITYGUID + x.ActivityGUID.ToString() + "#";
                    model.ACTIVITYINSTANCEID = model.ACTIVITYINSTANCEID + x.ActivityInstanceID.ToString() + "#";
                    model.ACTIVITYNAME = model.ACTIVITYNAME + x.ActivityName + "#";
                    WFACTIVITYSTATUS status = statuses.Where(y => y.ACTIVITYGUID == x.ActivityGUID.ToString()).FirstOrDefault();
                    if (status == null)
                        model.STATUS = model.STATUS + x.ActivityGUID.ToString() + "#";
                    else
                        model.STATUS = model.STATUS + status.STATUS + "#";
                    model.CREATEDBYUSERID = model.CREATEDBYUSERID + x.CreatedByUserID.ToString() + "#";
                    model.CREATEDBYUSERNAME = model.CREATEDBYUSERNAME + x.CreatedByUserName + "#";
                    model.CREATEDDATETIME = model.CREATEDDATETIME + x.CreatedDateTime.ToString() + "#";
                    model.ASSIGNEDTOUSERS = model.ASSIGNEDTOUSERS + (x.AssignedToUsers == null ? "" : x.AssignedToUsers) + "#";
                    model.BACKWARDTYPE = model.BACKWARDTYPE + x.BackwardType.ToString() + "#";
                    model.BACKSRCACTIVITYINSTANCEID = model.BACKSRCACTIVITYINSTANCEID + x.BackSrcActivityInstanceID.ToString() + "#";
                }
            }
            model.PARENT_PROCESSINSTANCEID = PARENT_PROCESSINSTANCEID;
            // Local time of this rebuild, not of the engine event.
            model.UPDATETIME = DateTime.Now;
            using (IDbSession session = SessionFactory.CreateSession())
            {
                // Process state is read in a separate session after the node list, using the
                // instance ID taken from the first node.
                model.PROCESSSTATE = Related.GetProcessInstanceByProcessInstanceID(model.PROCESSINSTANCEID, session).ProcessState;
            }
            return model;
        }


        /// <summary>
        /// 获取流程状态
        /// </summary>
        /// <param name="RECORDGUID"></param>
        /// <param name="ProcessGUID"></param>
        /// <returns></returns>
        public WFREFER DeveloperGetProcess(string RECORDGUID, string ProcessGUID)
        {
            WFREFERMethod RefMethod = new WFREFERMethod();
            // Returns the stored row as saved; nothing is recomputed from the engine here.
            return RefMethod.GetProcessByRECORDGUID(RECORDGUID, ProcessGUID);
        }

        /// <summary>
        /// 更新WFREFERRECORD表，RECORDGUID和AppInstanceID对应的状态
        /// </summary>
        /// <param name="ProcessInstanceID"></param>
        /// <param name="AppInstanceID"></param>
        /// <param name="ProcessGUID"></param>
        /// <returns></returns>
        public int UpdateRecordProcess(int ProcessInstanceID, int AppInstanceID, string ProcessGUID)
        {
            WFREFERMethod RefMethod = new WFREFERMethod();
            // The stored row is found by process instance ID only, while AppInstanceID and
            // ProcessGUID are used afterwards to rebuild it.
            WFREFER model = RefMethod.GetProcessByPROCESSINSTANCEID(ProcessInstanceID);

            // RECORDGUID and PARENT_PROCESSINSTANCEID are carried over from the stored row, so a
            // refresh keeps the link to the business record and the parent. When no row exists,
            // nothing is written and 0 is returned.
            if (model != null)
                return RefMethod.UpdateProcess(GetWFREFER(AppInstanceID, ProcessGUID, model.RECORDGUID, model.PARENT_PROCESSINSTANCEID));

            return 0;
        }
    }
}
