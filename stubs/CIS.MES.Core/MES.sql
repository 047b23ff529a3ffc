-- Stand-in for the host MES site's tables, which are not part of this product: the orders, products,
-- accessories, MMS orders and deliveries that the business layer stand-in (Bussiness.cs) reads, and the
-- user directory (EIP_*) that QuavoTra.Helper.Product.CisUserHelper reads. Identifiers stay unquoted.

create table MKM_ORDER (
  ORDER_ID varchar(50) primary key, BATCH_CODE varchar(50), CUSTOMER varchar(200),
  PROJECT_NAME varchar(200), CREATE_USER varchar(50), CREATE_DATE timestamp);
create table MKM_ORDER_DETAIL (
  P_ID varchar(50) primary key, ORDER_ID varchar(50), MATERIAL_ID varchar(50), MATERIAL_NAME varchar(200),
  MATERIAL_DSCR varchar(500), MATERIAL_NUM numeric(18,2), CREATE_DATE timestamp, REMARK varchar(500),
  DELIVERY_FLAG numeric(1));
create table MKM_ORDER_ACCESSORY (
  ORDER_ID varchar(50), MATERIAL_NAME varchar(200), MATERIAL_NUM numeric(18,2), SPEC_DSCR varchar(500),
  STATUS numeric(1));
-- An MMS order made for a product: PARENT_ID is the product's P_ID for its own orders, the parent MMS
-- order's ORDER_ID below them; ORDER_DETAIL_ID is the product's P_ID on all of them.
create table MMS_ORDER (ORDER_ID varchar(50) primary key, PARENT_ID varchar(50), ORDER_DETAIL_ID varchar(50));
-- A delivery instruction of the order MKM_ORDER_ID for its product whose P_ID is ORDER_ID.
create table MKM_DELIVERY_LIST (
  MKM_ORDER_ID varchar(50), ORDER_ID varchar(50), CREATE_DATE timestamp, CREATE_USER varchar(50));

create table EIP_USERINFO (USER_ID varchar(50) primary key, USER_NAME varchar(100), USER_TAG int);
create table EIP_POSITION (P_ID varchar(50) primary key, POSITION_NAME varchar(100), SEQ_NO int);
create table EIP_USER_POSITION (USER_ID varchar(50), POSITION_ID varchar(50), primary key (USER_ID, POSITION_ID));
-- A few people of the host's directory: USER_TAG is their user id in QuavoTra (the demo users'),
-- and a person may hold several positions.
insert into EIP_USERINFO values ('U01', '管理员', 1), ('U02', '张三', 2), ('U03', '李四', 3), ('U04', '王五', 4);
insert into EIP_POSITION values ('P01', '总经理', 1), ('P02', '部门经理', 2), ('P03', '员工', 3);
insert into EIP_USER_POSITION values ('U01', 'P01'), ('U02', 'P02'), ('U02', 'P03'), ('U03', 'P03'), ('U04', 'P03');
