-- QuavoTra's schema for PostgreSQL: the engine's tables and views, the helper's tables,
-- the sequence WFAPP_SQ and the demo users and roles. Identifiers stay unquoted.

-- Data layer
create sequence WFAPP_SQ;

-- Helper: process links, forms and categories
create table WFREFER (
  RECORDGUID varchar(100), APPINSTANCEID int, PROCESSGUID varchar(100),
  PROCESSINSTANCEID int primary key, ACTIVITYGUID varchar(100), ACTIVITYINSTANCEID varchar(100),
  ACTIVITYNAME varchar(200), STATUS varchar(100), PARENT_PROCESSINSTANCEID int, UPDATETIME timestamp,
  CREATEDBYUSERID varchar(100), CREATEDBYUSERNAME varchar(100), CREATEDDATETIME varchar(50),
  ASSIGNEDTOUSERS varchar(1000), BACKWARDTYPE varchar(20), BACKSRCACTIVITYINSTANCEID varchar(100), PROCESSSTATE int);
create table WFREFER_History (like WFREFER);
create table WFFORM (
  FORM_ID int primary key, FORM_NAME varchar(200), FORM_DESC varchar(200),
  FORM_UPDATETIME timestamp, FORM_CREATETIME timestamp);
create table WFFORMROLE (
  FORM_ID int, PROCESSGUID varchar(100), ACTIVITYGUID varchar(100), ISREADONLY int, ISHIDE int,
  ISELSE int, ISOTHER int, REGULAREX varchar(500), CONTROLID varchar(200),
  primary key (FORM_ID, PROCESSGUID, ACTIVITYGUID, CONTROLID));
create table WFFORMDS (FORM_ID int, DS_NAME varchar(100), DS_SQL varchar(4000), DS_OTHER varchar(1000), primary key (FORM_ID, DS_NAME));
create table WFACTIVITYSTATUS (ACTIVITYGUID varchar(100) primary key, STATUS varchar(100), PROCESSGUID varchar(100), CONDITIONS varchar(2000));
create table WFSORT (
  SORT_ID varchar(100) primary key, SORT_NAME varchar(200), SORT_DSCR varchar(500), SEQ_NO int,
  REMARK varchar(500), PARENT_ID varchar(100), SORT_TYPE varchar(100));
create table WFFORMINSTANCE (
  ProcessInstanceID int, FORM_ID int, activityGUID varchar(100), AppInstanceID int, ProcessGUID varchar(100),
  FORM_VALUE text, UPDATETIME timestamp, CREATETIME timestamp, primary key (ProcessInstanceID, FORM_ID));

-- Helper: the teaching pages' demo data. StartProcess keys a row by its app instance from WFAPP_SQ and
-- FlowStartProcess takes an inserted row's identity: one sequence gives both, so neither meets the other's.
create table WF_DEMO_TEST (
  ID int default nextval('WFAPP_SQ') primary key, ProcessGUID varchar(100), Title varchar(200), InstrumentName varchar(200),
  Price numeric(18,2), Detail varchar(2000));

-- Helper: the demo user directory (ProductUser = UserHelper)
create table Wf_Demo_Role (rId varchar(50) primary key, rName varchar(100));
create table Wf_Demo_User (uBID int primary key, uName varchar(100), uRoleId varchar(50));
insert into Wf_Demo_Role values ('1', '管理员'), ('2', '部门经理'), ('3', '员工');
insert into Wf_Demo_User values (1, '管理员', '1'), (2, '张三', '2'), (3, '李四', '3'), (4, '王五', '3');

-- Engine: process definitions
create table WfProcess (
  ProcessGUID uuid primary key, ProcessName varchar(100), PageUrl varchar(200),
  XmlFileName varchar(200), XmlFilePath varchar(200), Description varchar(1000),
  CreatedDateTime timestamp, LastUpdatedDateTime timestamp);

-- Engine: running processes
create table WfProcessInstance (
  ProcessInstanceID int primary key, ProcessGUID uuid, ProcessName varchar(200), AppName varchar(200),
  AppInstanceID int, ProcessState smallint,
  CreatedByUserID int, CreatedByUserName varchar(100), CreatedDateTime timestamp,
  LastUpdatedByUserID int, LastUpdatedByUserName varchar(100), LastUpdatedDateTime timestamp,
  EndedByUserID int, EndedByUserName varchar(100), EndedDateTime timestamp);
create table WfActivityInstance (
  ActivityInstanceID int primary key, ProcessInstanceID int, AppInstanceID int, ProcessGUID uuid,
  ActivityGUID uuid, ActivityName varchar(200), ActivityType smallint, ActivityState smallint,
  IsActivityCompleted smallint, AssignedToUserIDs varchar(1000), AssignedToUsers varchar(1000),
  BackwardType smallint, BackSrcActivityInstanceID int,
  CreatedByUserID int, CreatedByUserName varchar(100), CreatedDateTime timestamp,
  LastUpdatedByUserID int, LastUpdatedByUserName varchar(100), LastUpdatedDateTime timestamp,
  EndedByUserID int, EndedByUserName varchar(100), EndedDateTime timestamp);
create table WfTasks (
  TaskID int primary key, ActivityInstanceID int, ProcessInstanceID int, TaskType smallint, TaskState smallint,
  AssignedToUserID int, AssignedToUserName varchar(100), RecordStatusInvalid smallint, WebURL varchar(500),
  CreatedByUserID int, CreatedByUserName varchar(100), CreatedDateTime timestamp,
  LastUpdatedByUserID int, LastUpdatedByUserName varchar(100), LastUpdatedDateTime timestamp,
  EndedByUserID int, EndedByUserName varchar(100), EndedDateTime timestamp);
create table WfTasks_History (like WfTasks);
create table WfTransitionInstance (
  TransitionInstanceID int primary key, TransitionGUID uuid, ProcessInstanceID int,
  FromActivityInstanceID int, FromActivityGUID uuid, ToActivityInstanceID int, ToActivityGUID uuid,
  TransitionType smallint, FlyingType smallint,
  CreatedByUserID int, CreatedByUserName varchar(100), CreatedDateTime timestamp);
create view vwWfActivityInstanceTasks as
select T.TaskID, T.TaskType, T.TaskState, T.AssignedToUserID, T.AssignedToUserName, T.RecordStatusInvalid, T.WebURL,
  T.CreatedByUserID as TACreatedByUserID, T.CreatedByUserName as TACreatedByUserName, T.CreatedDateTime as TACreatedDateTime,
  T.LastUpdatedByUserID as TALastUpdatedByUserID, T.LastUpdatedByUserName as TALastUpdatedByUserName,
  T.LastUpdatedDateTime as TALastUpdatedDateTime,
  T.EndedByUserID as TAEndedByUserID, T.EndedByUserName as TAEndedByUserName, T.EndedDateTime as TAEndedDateTime,
  A.ActivityGUID, A.ActivityInstanceID, A.ActivityName, A.ActivityType, A.ActivityState, A.IsActivityCompleted,
  A.CreatedByUserID as AICreatedByUserID, A.CreatedByUserName as AICreatedByUserName, A.CreatedDateTime as AICreatedDateTime,
  A.LastUpdatedByUserID as AILastUpdatedByUserID, A.LastUpdatedByUserName as AILastUpdatedByUserName,
  A.LastUpdatedDateTime as AILastUpdatedDateTime,
  A.EndedByUserID as AIEndedByUserID, A.EndedByUserName as AIEndedByUserName, A.EndedDateTime as AIEndedDateTime,
  A.BackwardType, A.BackSrcActivityInstanceID,
  P.AppName, P.AppInstanceID, P.ProcessInstanceID, P.ProcessState, P.CreatedByUserID, P.CreatedByUserName,
  P.CreatedDateTime, P.LastUpdatedByUserID, P.LastUpdatedByUserName, P.LastUpdatedDateTime,
  P.EndedByUserID, P.EndedByUserName, P.EndedDateTime, P.ProcessGUID, P.ProcessName, D.PageUrl
from WfTasks T
  inner join WfActivityInstance A on A.ActivityInstanceID = T.ActivityInstanceID
  inner join WfProcessInstance P on P.ProcessInstanceID = A.ProcessInstanceID
  left join WfProcess D on D.ProcessGUID = P.ProcessGUID;

-- Web: reminders to users (MessageAlert)
create table WfUserMessage (
  MessageID int generated by default as identity primary key, UserID int, Title varchar(200),
  Content varchar(2000), Url varchar(500), CreatedDateTime timestamp);
