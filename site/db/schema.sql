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


-- ==== Upld12 ====


-- ==== Mng12 ====


-- ==== MsgX ====


-- ==== View23 ====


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


