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

-- isvalidated: 1 admin, 2 department manager, 3 staff, 4 disabled, 5 deleted (Staff12)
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
-- A department's staff name it: renaming the department carries them along (as a cascading relation would).
CREATE TRIGGER StaffDepartmentRename AFTER UPDATE OF name ON StaffDepartment
BEGIN UPDATE Staff SET department = new.name WHERE department = old.name; END;


-- ==== LogX ====
-- The login log as LogX reads it: one source, the records the login page writes; the name of the account tried.
CREATE VIEW log AS SELECT l.id AS ID, s.Name AS Name, l.workNumber AS WorkNumber, l.department AS Department,
  l.user AS Account, l.ip AS ClientAddr, l.addrs AS Location, l.loginTime AS Time,
  CASE l.isSuccess WHEN '1' THEN '成功' ELSE '失败' END AS Result
FROM login l LEFT JOIN R_Staff s ON l.user IN (s.gz, s.dh, s.sjh);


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
-- Each template has [_<name>] (its download: Xh = the workbook's header line, the upload columns then the test points in
-- order), [<name>] (its test points, as Upld12 reads them) and FieldList_<prjID> (its uploaded rows, a column per test point;
-- FieldListId: the upload batch of FieldList that the row came in).
-- SQLite triggers cannot make tables or views: after each edit the stand-in runs the statements that afterEdit yields,
-- which make what a template lacks and drop the views of a name that no template has any more.
CREATE VIEW afterEdit AS
WITH t AS (SELECT itemName AS name, quote(itemName) AS q, 'FieldList_' || prjID AS tbl FROM setValue WHERE gpsID = 'gtemplateConfigValue'),
  o AS (SELECT lower(name) FROM sqlite_master)
SELECT 'DROP VIEW IF EXISTS [' || name || ']' AS statement FROM sqlite_master WHERE type = 'view' AND name <> 'afterEdit'
  AND sql LIKE '%FROM wesfield WHERE tmplID = %' AND lower(name) NOT IN (SELECT lower(name) FROM t UNION SELECT lower('_' || name) FROM t)
UNION ALL SELECT 'CREATE VIEW IF NOT EXISTS [_' || name || '] AS SELECT ''Department'' || char(9) || ''TestDate'' || char(9) || ''Ws'''
  || ' || char(9) || ''Week'' || char(9) || ''TestPhase'' || ifnull((SELECT group_concat(char(9) || 检测点名称, '''') FROM (SELECT 检测点名称'
  || ' FROM wesfield WHERE tmplID = ' || q || ' ORDER BY 顺序号)), '''') AS Xh' FROM t WHERE lower('_' || name) NOT IN o
UNION ALL SELECT 'CREATE VIEW IF NOT EXISTS [' || name || '] AS SELECT 检测点名称 AS ws_status_level, 顺序号 AS SortPriority'
  || ' FROM wesfield WHERE tmplID = ' || q FROM t WHERE lower(name) NOT IN o
UNION ALL SELECT 'CREATE TABLE IF NOT EXISTS [' || tbl || '] (FieldListId int, Department TEXT, Week int, TestPhase int'
  || ifnull((SELECT group_concat(', [' || 检测点名称 || '] TEXT', '') FROM wesfield WHERE tmplID = name), '') || ')' FROM t WHERE lower(tbl) NOT IN o
UNION ALL SELECT 'ALTER TABLE [' || tbl || '] ADD COLUMN [' || 检测点名称 || '] TEXT' FROM t JOIN wesfield ON tmplID = name
  WHERE lower(tbl) IN o AND lower(检测点名称) NOT IN (SELECT lower(name) FROM pragma_table_info(tbl));
-- a template's uploaded data (FieldList_<prjID>)
CREATE TABLE FieldList_2 (FieldListId int, Department TEXT, Week int, TestPhase int, PM25 TEXT, SO2 TEXT);
INSERT INTO FieldList_2 VALUES (1, 'RD', 19, 1, '35', '8');
-- cDeleteGaTable prjID: the template, its test points and its data table go (afterEdit then drops its views)
INSERT INTO procedures VALUES ('cDeleteGaTable',
  'DELETE FROM wesfield WHERE tmplID = (SELECT itemName FROM setValue WHERE prjID = @1 AND gpsID = ''gtemplateConfigValue'');
   DELETE FROM templateNode WHERE prjID = @1; DELETE FROM setValue WHERE prjID = @1 AND gpsID = ''gtemplateConfigValue'';
   DROP TABLE IF EXISTS [FieldList_@1];');


-- ==== Upld12 ====
-- Data templates: [Template] (the Tmpl section's view) lists them; [<name>] lists a template's test points (ws_status_level),
-- `_<name>` is its download, uploaded rows go to FieldList_<id> (all made per template: Tmpl section).
-- upload batches (UploadTime: yyyy-MM-dd HH:mm:ss)
CREATE TABLE FieldList (FieldListId int PRIMARY KEY, ApplicationId int, Explorer TEXT, BatchName TEXT, TemplateId int,
  UploadTime TEXT, Note TEXT);
-- Department: the departments of StaffDepartment (sdid, name, parentid) with their workbook code and date format;
-- Ws is the department's name.
CREATE TABLE DepartmentData (sdid int PRIMARY KEY, Department TEXT, DateTimeFormat TEXT);
INSERT INTO DepartmentData VALUES (1, 'HQ', 'yyyy-MM-dd'), (2, 'RD', 'yyyy-MM-dd'), (3, 'DEV1', 'yyyy-MM-dd'), (4, 'MKT', 'yyyy/MM/dd');
CREATE VIEW Department AS SELECT s.sdid, s.name, s.parentid, s.orderid, d.Department, d.DateTimeFormat, s.name AS Ws
  FROM StaffDepartment s LEFT JOIN DepartmentData d ON d.sdid = s.sdid;


-- ==== Mng12 ====
-- Staff data and departments as the enquiry page reads them: one source, the staff and department tables.
CREATE VIEW INI_STAFF_DATA AS SELECT gz AS STAFF_ID, Name AS STAFF_NAME, DeptCode AS DEPT_CODE FROM R_Staff;
CREATE VIEW INI_DEPT_CATEGORY_REL AS SELECT sdid, name, parentid, orderid, '7' AS CATEGORY_ID FROM StaffDepartment;
-- Item groups (a tree under the root, PARENT_NO 0), their items (one column each in ENQUIRY_DATA_TEMPLATE_<GROUP_NO>).
CREATE TABLE INI_ITEM_GROUP (GROUP_NO int PRIMARY KEY, GROUP_CODE TEXT, PARENT_NO int);
INSERT INTO INI_ITEM_GROUP VALUES (1, '全部項目', 0), (2, '質量', 1), (3, '安全', 1);
-- ITEM_TYPE: Number or Text (the footer sums the numeric items)
CREATE TABLE INI_ITEM_DATA (ITEM_CODE TEXT PRIMARY KEY, ITEM_GROUP TEXT, ITEM_NAME TEXT, ITEM_TYPE TEXT, SHOW_SEQ int);
INSERT INTO INI_ITEM_DATA VALUES ('Q_DEFECT', '質量', '不良數', 'Number', 1), ('Q_NOTE', '質量', '備註', 'Text', 3),
  ('Q_RETURN', '質量', '退貨數', 'Number', 2), ('S_CHECK', '安全', '巡檢次數', 'Number', 1);
CREATE TABLE ENQUIRY_DATA_TEMPLATE_2 (INQUIRY_ID int PRIMARY KEY, STAFF_ID TEXT, GEN_QTY int, TEMP_QTY int,
  INQUIRY_YEAR TEXT DEFAULT (strftime('%Y', 'now', 'localtime')), INQUIRY_MONTH TEXT DEFAULT (strftime('%m', 'now', 'localtime')),
  ENQUIRY_LAST_UPDATER TEXT, Q_DEFECT TEXT, Q_RETURN TEXT, Q_NOTE TEXT);
INSERT INTO ENQUIRY_DATA_TEMPLATE_2 VALUES (1, '0001', 10, 2, '2024', '01', '0001', '3', '1', '正常'),
  (2, '0002', 8, 1, '2024', '03', '0001', '2', '0', '抽檢'), (3, '0003', 12, 3, '2024', '06', '0002', '5', '2', '返工'),
  (4, '0004', 6, 0, '2023', '12', '0001', '1', '0', '');
CREATE TABLE ENQUIRY_DATA_TEMPLATE_3 (INQUIRY_ID int PRIMARY KEY, STAFF_ID TEXT, GEN_QTY int, TEMP_QTY int,
  INQUIRY_YEAR TEXT DEFAULT (strftime('%Y', 'now', 'localtime')), INQUIRY_MONTH TEXT DEFAULT (strftime('%m', 'now', 'localtime')),
  ENQUIRY_LAST_UPDATER TEXT, S_CHECK TEXT);
INSERT INTO ENQUIRY_DATA_TEMPLATE_3 VALUES (1, '0002', 4, 0, '2024', '02', '0001', '2'), (2, '0003', 5, 1, '2024', '02', '0001', '未查');


-- ==== MsgX ====
-- Messages (userID = Staff.sdid); feedback and its time stay NULL until answered; adminDeleted = 1: removed from the admin's list.
CREATE TABLE message (ID int PRIMARY KEY, userID int, messageTime TEXT, message TEXT, feedbackTime TEXT, feedback TEXT,
  adminDeleted int NOT NULL DEFAULT 0);
INSERT INTO message (ID, userID, messageTime, message, feedbackTime, feedback) VALUES
  (1, 3, '2024-05-06 09:15:00', '打印机经常卡纸，请安排维修', '2024-05-06 14:20:00', '已联系厂家，明天上门维修'),
  (2, 2, '2024-05-07 10:30:00', '研发部申请增加一台测试服务器', NULL, NULL),
  (3, 3, '2024-05-08 16:45:00', '内网登录偶尔很慢', NULL, NULL);
-- the page's list: the message with its author's work number, name and department (from R_Staff)
CREATE VIEW R_Message AS SELECT m.ID, s.workNumber, s.Name, s.department, m.messageTime, m.message, m.feedbackTime,
  m.feedback, m.userID, m.adminDeleted
FROM message m JOIN R_Staff s ON s.ID = m.userID;


-- ==== View23 ====
-- Query templates: each enabled row's Condition (SQL over the order view) selects order rows.
CREATE TABLE [T00-10WG_TaiQueryTemplate] (RowGUID TEXT PRIMARY KEY, TemplateName TEXT, Condition TEXT, Enabled int);
INSERT INTO [T00-10WG_TaiQueryTemplate] VALUES
  ('7C1E2A40-0B6D-4F5E-9A31-2D8F6C4B1A01', '全受注', '1=1', 1),
  ('7C1E2A40-0B6D-4F5E-9A31-2D8F6C4B1A02', '未出荷', '出荷完了日 IS NULL', 1),
  ('7C1E2A40-0B6D-4F5E-9A31-2D8F6C4B1A03', '出荷済', '出荷完了日 IS NOT NULL', 1),
  ('7C1E2A40-0B6D-4F5E-9A31-2D8F6C4B1A04', '旧テンプレート', '金額 > 0', 0);
-- Orders; 担当者コード is the staff's work number. Sales year/month come from 売上登録日.
CREATE TABLE [T00-10WG_OrderSheet] (ID int PRIMARY KEY, 受注番号 TEXT, 得意先名 TEXT, 品名 TEXT, 担当者コード TEXT,
  売上登録日 TEXT, 出荷完了日 TEXT, 数量 int, 金額 int);
INSERT INTO [T00-10WG_OrderSheet] VALUES
  (1, 'SO-2401', '東和商事', 'ボルト M8', '0001', '2024-01-15', '2024-01-20', 100, 12000),
  (2, 'SO-2402', '大成工業', 'ナット M8', '0001', '2024-02-03', '2024-02-10', 200, 8000),
  (3, 'SO-2403', '東和商事', 'ワッシャー', '0001', '2024-03-12', '2024-03-18', 500, 5000),
  (4, 'SO-2404', '北辰電機', '端子台', '0001', '2024-04-08', '2024-04-15', 30, 45000),
  (5, 'SO-2405', '大成工業', 'ボルト M10', '0001', '2024-05-21', '2024-05-28', 150, 21000),
  (6, 'SO-2406', '北辰電機', 'リレー', '0001', '2024-06-02', '2024-06-09', 40, 36000),
  (7, 'SO-2407', '東和商事', 'ケーブル 2m', '0001', '2024-07-17', '2024-07-25', 80, 16000),
  (8, 'SO-2408', '三協精密', 'ベアリング', '0001', '2024-08-05', '2024-08-12', 60, 27000),
  (9, 'SO-2409', '三協精密', 'シャフト', '0001', '2024-09-19', NULL, 20, 30000),
  (10, 'SO-2410', '大成工業', 'ナット M10', '0001', '2024-10-07', NULL, 300, 15000),
  (11, 'SO-2411', '北辰電機', 'ヒューズ', '0001', '2024-11-11', NULL, 90, 9000),
  (12, 'SO-2501', '東和商事', 'スイッチ', '0001', '2025-01-09', NULL, 25, 20000),
  (13, 'SO-2412', '三協精密', 'ギア', '0003', '2024-12-01', NULL, 10, 18000),
  (14, 'SO-2413', '東和商事', 'ボルト M6', '0003', '2024-05-10', '2024-05-15', 400, 10000);
CREATE VIEW [Q00-10WG_OrderSheet全受注] AS SELECT ID, 受注番号, 得意先名, 品名, 担当者コード, 売上登録日, 出荷完了日,
  CAST(substr(売上登録日, 1, 4) AS TEXT) AS 売上年度, CAST(substr(売上登録日, 6, 2) AS int) AS 売上月度, 数量, 金額
FROM [T00-10WG_OrderSheet];

-- ==== PwdChX ====


-- ==== Role ====
-- Rights (ID is RightID: the grids key on ID). xwsl_Role holds department (xm) + the right's row; 'BaiGuo' lists the rights that can be added.
CREATE TABLE xwsl_UnRole (RightID int PRIMARY KEY, Code TEXT, Name TEXT, ID int AS (RightID));
INSERT INTO xwsl_UnRole VALUES (1, 'A01', '登录日志'), (2, 'A02', '部门与员工'), (3, 'A03', '部门权限'), (4, 'A04', '监测模板'),
  (5, 'A05', '数据上传'), (6, 'A06', '查询数据'), (7, 'A07', '受注データ'), (8, 'A08', '留言反馈'), (9, 'A09', '修改密码'),
  (10, 'A10', '数据备份'), (11, 'A11', '系统信息'), (12, 'A12', '主页');
CREATE TABLE xwsl_Role (xm TEXT, RightID int, Code TEXT, Name TEXT, ID int);
INSERT INTO xwsl_Role SELECT 'BaiGuo', * FROM xwsl_UnRole;
INSERT INTO xwsl_Role SELECT '研发部', * FROM xwsl_UnRole WHERE RightID IN (1, 9);


-- ==== Backup ====


