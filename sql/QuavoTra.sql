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
create table WFSORT (
  SORT_ID varchar(100) primary key, SORT_NAME varchar(200), SORT_DSCR varchar(500), SEQ_NO int,
  REMARK varchar(500), PARENT_ID varchar(100), SORT_TYPE varchar(100));
create table WFFORMINSTANCE (
  ProcessInstanceID int, FORM_ID int, activityGUID varchar(100), AppInstanceID int, ProcessGUID varchar(100),
  FORM_VALUE text, UPDATETIME timestamp, CREATETIME timestamp, primary key (ProcessInstanceID, FORM_ID));

-- Helper: the teaching pages' demo data
create table WF_DEMO_TEST (
  ID serial primary key, ProcessGUID varchar(100), Title varchar(200), InstrumentName varchar(200),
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
