-- BridaNix database (SQLite). The start command creates db/db.db3 from this file when it is absent.
-- Demo accounts: see README.md. Passwords are stored as Utils.GetSign(password).

-- ==== Site: titles, announcement, settings, trial start ====
CREATE TABLE additional (item TEXT PRIMARY KEY, text TEXT, value TEXT);
INSERT INTO additional (item, text, value) VALUES
  ('title1', 'BridaNix 内部网', NULL),
  ('title2', '员工登录', NULL),
  ('announcement', '欢迎使用 BridaNix 内部网。', NULL),
  ('TrustClientAddr', NULL, '127.0.0.1'),
  ('TrialStart', NULL, datetime('now', 'localtime'));
-- the login page reads its titles and announcement as one row
CREATE VIEW title AS SELECT
  (SELECT text FROM additional WHERE item = 'title1') AS title1,
  (SELECT text FROM additional WHERE item = 'title2') AS title2,
  (SELECT text FROM additional WHERE item = 'announcement') AS announcement;

-- ==== Departments and staff ====
CREATE TABLE StaffDepartment (sdid int PRIMARY KEY, name TEXT, parentid int, orderid int);
INSERT INTO StaffDepartment VALUES (1, '总公司', 0, 1), (2, '研发部', 1, 1), (3, '开发一组', 2, 1), (4, '市场部', 1, 2);

-- isvalidated: 1 admin, 2 department manager, 3 staff, 4 disabled
CREATE TABLE Staff (sdid int PRIMARY KEY, name TEXT, title TEXT, department TEXT, officeplace TEXT,
  telephone TEXT, mobile TEXT, sign TEXT, isvalidated int);
INSERT INTO Staff VALUES
  (1, '管理员', '系统管理员', '总公司', 'A101', '010-1001', '13800000001', 'kbC9WcY9fh+ZVqeWlSIVYky0eck=', 1),
  (2, '张经理', '部门经理', '研发部', 'B201', '010-1002', '13800000002', 'noeix0Vujd7W0aQ5qdcwPakw0LQ=', 2),
  (3, '李员工', '工程师', '开发一组', 'B202', '010-1003', '13800000003', 'Zm1IACSz/Cmo2plOdchncxzKnmA=', 3),
  (4, '王停用', '专员', '市场部', 'C301', '010-1004', '13800000004', 'Zm1IACSz/Cmo2plOdchncxzKnmA=', 4);

-- The logged-in staff row as every page reads it (Auth): one fact, the names the pages use for it.
-- Work number: the staff id as four digits. User level (isvalidated) is auth, Power, Position, flag, AdminLevel, CategoryID.
CREATE VIEW R_Staff AS SELECT
  sdid AS ID, sdid, sdid AS ApplicationId,
  printf('%04d', sdid) AS gz, printf('%04d', sdid) AS workNumber, printf('%04d', sdid) AS StaffNum,
  name AS Name, name AS DisplayName, title, department, department AS C_Code, department AS DeptCode, officeplace,
  telephone AS dh, telephone AS Tel, mobile AS sjh, mobile, '' AS Email, sign, sign AS pwdSign,
  isvalidated, isvalidated AS auth, isvalidated AS Power, isvalidated AS Position, isvalidated AS flag,
  isvalidated AS AdminLevel, isvalidated AS CategoryID
FROM Staff;

-- ==== Login records (Default writes, LogX reads) ====
CREATE TABLE login (id int PRIMARY KEY, user TEXT, workNumber TEXT, department TEXT, ip TEXT, addrs TEXT,
  loginTime TEXT, isSuccess TEXT);

-- ==== Procedure stand-ins: "execute name args" runs body with @1, @2, ... replaced by the arguments ====
CREATE TABLE procedures (name TEXT PRIMARY KEY, body TEXT);


-- ==== Staff12 ====


-- ==== LogX ====


-- ==== Tmpl ====
-- Monitoring templates: setValue rows of gpsID 'gtemplateConfigValue' name them (itemName; itemValue = tmplID = prjID);
-- templateNode holds their place in the tree (parentID: the root, prjID 4, has 0), order and test point count.
-- The view template is what the pages read: Tmpl by prjID/tmplID, Upld12 as [Template] (TemplateId = prjID, TemplateName).
CREATE TABLE setValue (prjID int, remark TEXT, gpsID TEXT, itemName TEXT, itemValue int, itemGPara TEXT, setType TEXT);
INSERT INTO setValue VALUES (1, NULL, 'gtemplateConfigValue', '水质监测', 1, 'int', 'sys'),
  (2, NULL, 'gtemplateConfigValue', '空气监测', 2, 'int', 'sys'), (3, NULL, 'gtemplateConfigValue', '噪声监测', 3, 'int', 'sys'),
  (4, NULL, 'gtemplateConfigValue', '监测模板', 4, 'int', 'sys');
CREATE TABLE templateNode (prjID int PRIMARY KEY, parentID int, tmplOrder int, num int, reportRemark TEXT);
INSERT INTO templateNode VALUES (1, 4, 1, 2, ''), (2, 4, 2, 2, ''), (3, 4, 3, 0, ''), (4, 0, 4, 0, '');
CREATE VIEW template AS SELECT n.prjID, n.prjID AS tmplID, n.parentID, n.tmplOrder, n.num, n.reportRemark,
  n.prjID AS TemplateId, s.itemName AS TemplateName
  FROM templateNode n LEFT JOIN setValue s ON s.prjID = n.prjID AND s.gpsID = 'gtemplateConfigValue';
-- a new template goes under the root, last
CREATE TRIGGER template_insert INSTEAD OF INSERT ON template BEGIN
  INSERT INTO templateNode VALUES (new.prjID, ifnull(new.parentID, (SELECT prjID FROM templateNode WHERE parentID = 0)),
    ifnull(new.tmplOrder, new.prjID), ifnull(new.num, 0), new.reportRemark); END;
CREATE TRIGGER template_update INSTEAD OF UPDATE ON template BEGIN
  UPDATE templateNode SET tmplOrder = new.tmplOrder, num = new.num, reportRemark = new.reportRemark WHERE prjID = old.prjID; END;
-- test points: tmplID is the template's name (renaming a template carries its test points along); gtID, gTable are 检测点ID, 检测点名称
CREATE TABLE wesfield (检测点ID int PRIMARY KEY, gtID int AS (检测点ID), tmplID TEXT, 检测点名称 TEXT, gTable TEXT AS (检测点名称),
  是否考核项目 int, 顺序号 int, fillTime TEXT DEFAULT (datetime('now', 'localtime')));
INSERT INTO wesfield (检测点ID, tmplID, 检测点名称, 是否考核项目, 顺序号, fillTime) VALUES
  (1, '水质监测', 'PH', 1, 1, '2024-05-06 09:30:00'), (2, '水质监测', 'Turbidity', 0, 2, '2024-05-06 09:31:00'),
  (3, '空气监测', 'PM25', 1, 1, '2024-05-07 10:00:00'), (4, '空气监测', 'SO2', 0, 2, '2024-05-07 10:01:00');
CREATE TRIGGER template_rename AFTER UPDATE OF itemName ON setValue WHEN new.gpsID = 'gtemplateConfigValue' BEGIN
  UPDATE wesfield SET tmplID = new.itemName WHERE tmplID = old.itemName; END;
-- `_<template>`: the download, Xh = the workbook's header line (upload columns, then the test points in order)
CREATE VIEW [_水质监测] AS SELECT 'Department' || char(9) || 'TestDate' || char(9) || 'Ws' || char(9) || 'Week' || char(9) || 'TestPhase'
  || ifnull((SELECT group_concat(char(9) || 检测点名称, '') FROM (SELECT 检测点名称 FROM wesfield WHERE tmplID = '水质监测' ORDER BY 顺序号)), '') AS Xh;
CREATE VIEW [_空气监测] AS SELECT 'Department' || char(9) || 'TestDate' || char(9) || 'Ws' || char(9) || 'Week' || char(9) || 'TestPhase'
  || ifnull((SELECT group_concat(char(9) || 检测点名称, '') FROM (SELECT 检测点名称 FROM wesfield WHERE tmplID = '空气监测' ORDER BY 顺序号)), '') AS Xh;
CREATE VIEW [_噪声监测] AS SELECT 'Department' || char(9) || 'TestDate' || char(9) || 'Ws' || char(9) || 'Week' || char(9) || 'TestPhase'
  || ifnull((SELECT group_concat(char(9) || 检测点名称, '') FROM (SELECT 检测点名称 FROM wesfield WHERE tmplID = '噪声监测' ORDER BY 顺序号)), '') AS Xh;
-- a template's uploaded data (FieldList_<prjID>)
CREATE TABLE FieldList_2 (FieldListId int PRIMARY KEY, Department TEXT, Week int, TestPhase int, PM25 TEXT, SO2 TEXT);
INSERT INTO FieldList_2 VALUES (1, 'RD', 19, 1, '35', '8');
-- cDeleteGaTable prjID: the template, its test points and its data table go
INSERT INTO procedures VALUES ('cDeleteGaTable',
  'DELETE FROM wesfield WHERE tmplID = (SELECT itemName FROM setValue WHERE prjID = @1 AND gpsID = ''gtemplateConfigValue'');
   DELETE FROM templateNode WHERE prjID = @1; DELETE FROM setValue WHERE prjID = @1 AND gpsID = ''gtemplateConfigValue'';
   DROP TABLE IF EXISTS [FieldList_@1];');


-- ==== Upld12 ====


-- ==== Mng12 ====


-- ==== MsgX ====


-- ==== View23 ====


-- ==== PwdChX ====


-- ==== Role ====


-- ==== Backup ====


