-- Views read by the product; created after 002_Tables.sql.

-- Employees with department, job, access group, ESD mode, last event and fingerprint summary.
CREATE VIEW [dbo].[VEmployee] AS
SELECT e.*, ISNULL(d.DeptName, '') AS DeptName, ISNULL(d.Deptcode, '') AS Deptcode, ISNULL(j.JobName, '') AS JobName,
  ISNULL(a.AccessName, '') AS AccessName, e.CardNo AS HexCard, e.CardNo AS Card8, e.CardNo AS Card5,
  ISNULL(m.ESDName, '') AS ESDName, ev.EventTime AS EventTime,
  (SELECT COUNT(*) FROM TFingerprint f WHERE f.EmployeeID = e.EmployeeID) AS FPCount,
  (SELECT ISNULL(MAX(f2.IsAdmin), 0) FROM TFingerprint f2 WHERE f2.EmployeeID = e.EmployeeID) AS IsFPAdmin
FROM TEmployee e
LEFT JOIN TDeptA d ON d.DeptID = e.DeptID
LEFT JOIN TJob j ON j.JobID = e.JobID
LEFT JOIN TACCESS a ON a.ACCESSID = e.ACCESSID
LEFT JOIN ESDMode m ON m.Number = e.ESDMode
LEFT JOIN TEvent ev ON ev.EventID = e.LastEventID
GO
-- Doors with their controller and area.
CREATE VIEW [dbo].[VDoor] AS
SELECT d.DoorID, d.ControlID, d.DoorName, d.DoorAddress, d.OpenTime, d.CloseOutTime, d.DoorAlerm2Long, d.PassBack,
  d.DoorEnable, d.AlarmMast, d.AlarmTime, d.isKQ, d.MCardsOpen, d.MCardsOpenInOut, d.InName, d.OutName,
  c.[Name], c.Serial, c.[Type], c.NetID, c.IP, c.port, c.[Enable], c.AreaID, ISNULL(ar.AreaName, '') AS AreaName,
  c.IsPullCmd, c.[Group], c.IsReader, c.[Online], c.DuressPIN, c.LiftDoorJson
FROM TDoor d
JOIN TControl c ON c.ControlID = d.ControlID
LEFT JOIN TArea ar ON ar.AreaID = c.AreaID
GO
-- Controllers with their doors (controllers without doors included).
CREATE VIEW [dbo].[VHardware] AS
SELECT c.ControlID, c.[Name], c.Serial, c.[Type], c.[Enable], c.AreaID, c.IP, d.DoorID, d.DoorAddress, d.DoorName
FROM TControl c
LEFT JOIN TDoor d ON d.ControlID = c.ControlID
GO
-- Doors granted to access groups (one row per door and group).
CREATE VIEW [dbo].[VAccessDoor] AS
SELECT DISTINCT d.DoorID, c.[Name] + '-' + d.DoorName AS [Name], d.DoorName, d.DoorAddress, c.AreaID, c.ControlID, c.[Type], c.[Enable], i.AccessID
FROM TDoor d
JOIN TControl c ON c.ControlID = d.ControlID
JOIN TAccessItems i ON i.DoorID = d.DoorID
GO
-- All doors of enabled controllers.
CREATE VIEW [dbo].[VAcsAllDoor] AS
SELECT d.DoorID, c.[Name] + '-' + d.DoorName AS [Name], d.DoorName, d.DoorAddress, c.AreaID, c.ControlID, c.[Type]
FROM TDoor d
JOIN TControl c ON c.ControlID = d.ControlID
WHERE c.[Enable] = 1
GO
-- Floors (doors) of lift controllers (Type 5).
CREATE VIEW [dbo].[VAcsAllLiftDoor] AS
SELECT d.DoorID, c.[Name] + '-' + d.DoorName AS [Name], d.DoorName, d.DoorAddress, c.AreaID, c.ControlID, c.[Type]
FROM TDoor d
JOIN TControl c ON c.ControlID = d.ControlID
WHERE c.[Type] = 5 AND c.[Enable] = 1
GO
-- Door time zones with door and controller.
CREATE VIEW [dbo].[VDoorTz] AS
SELECT tz.ID AS id, tz.ID, tz.DoorID, tz.ControlID, tz.Item, tz.DoorTimeName, tz.FrmTime, tz.ToTime, tz.Week1, tz.Week2, tz.Week3,
  tz.Week4, tz.Week5, tz.Week6, tz.Week7, tz.Holiday, tz.Indetify, tz.EndDate, tz.PassBack, tz.[Month], tz.[Group], tz.Deleted,
  d.DoorName, d.DoorAddress, c.[Name], c.AreaID, c.[Type]
FROM TDoorTime tz
JOIN TDoor d ON d.DoorID = tz.DoorID
JOIN TControl c ON c.ControlID = d.ControlID
WHERE tz.Deleted = 0
GO
-- Time zones of lift controllers (Type 5).
CREATE VIEW [dbo].[VLiftDoorTz] AS
SELECT tz.ID AS id, tz.ID, tz.DoorID, tz.ControlID, tz.Item, tz.DoorTimeName, tz.FrmTime, tz.ToTime, tz.Week1, tz.Week2, tz.Week3,
  tz.Week4, tz.Week5, tz.Week6, tz.Week7, tz.Holiday, tz.Indetify, tz.EndDate, tz.PassBack, tz.[Month], tz.[Group], tz.Deleted,
  d.DoorName, d.DoorAddress, c.[Name], c.AreaID, c.[Type]
FROM TDoorTime tz
JOIN TDoor d ON d.DoorID = tz.DoorID
JOIN TControl c ON c.ControlID = d.ControlID
WHERE tz.Deleted = 0 AND c.[Type] = 5
GO
-- Door time zones granted to access groups (id is the TDoorTime ID; AccessItemsType 0 door, 3 lift time zone).
CREATE VIEW [dbo].[VAllAccessItems] AS
SELECT tz.ID AS id, i.DoorID, i.TzItem, tz.DoorTimeName AS [Name], tz.DoorTimeName, i.[Type] AS AccessItemsType,
  d.DoorAddress, d.DoorName, c.ControlID, c.AreaID, c.[Type], i.AccessID, tz.Deleted
FROM TAccessItems i
JOIN TDoorTime tz ON tz.DoorID = i.DoorID AND tz.Item = i.TzItem
JOIN TDoor d ON d.DoorID = i.DoorID
JOIN TControl c ON c.ControlID = d.ControlID
GO
-- Controllers for pull-mode command distribution.
CREATE VIEW [dbo].[VPullEmpControl] AS
SELECT c.ControlID, c.[Name], c.Serial, c.[Type], c.[Group], c.IsPullCmd, c.[Enable], c.IP, c.AreaID
FROM TControl c
WHERE c.[Enable] = 1
GO
-- Events with employee, department, job, door, controller, area and event name.
CREATE VIEW [dbo].[VEventEmpOn] AS
SELECT ev.EventID, ev.EventTime, ev.SaveTimeStamp, ev.EmployeeID, ev.EmpID, ev.CardNo, ev.ControlID, ev.DoorID, ev.EventType,
  ev.Reader, ev.Modify, ev.UserID, ev.PhotoFileName, ev.Note, ev.ESDValue, ev.ESDResult, ev.ESDResistance, ev.ESDMode, ev.IsUpload,
  ISNULL(tt.[Event], '') AS [Event], ISNULL(d.DoorName, '') AS DoorName, ISNULL(c.[Name], '') AS [Name], c.Serial, c.AreaID,
  ISNULL(ar.AreaName, '') AS AreaName, e.JobID, e.DeptID, e.EmployeeCode, e.EmployeeName, e.EnglishName, e.EmpEnable, e.BeKQ,
  e.Leave, e.Sex, e.Phone, e.PersonCode, e.QRCode, e.PhotoName, ISNULL(dp.DeptName, '') AS DeptName,
  ISNULL(j.JobName, '') AS JobName, ISNULL(a.AccessName, '') AS AccessName
FROM TEvent ev
LEFT JOIN TEmployee e ON e.EmployeeID = ev.EmployeeID
LEFT JOIN TEventType tt ON tt.EventID = ev.EventType
LEFT JOIN TDoor d ON d.DoorID = ev.DoorID
LEFT JOIN TControl c ON c.ControlID = ev.ControlID
LEFT JOIN TArea ar ON ar.AreaID = c.AreaID
LEFT JOIN TDeptA dp ON dp.DeptID = e.DeptID
LEFT JOIN TJob j ON j.JobID = e.JobID
LEFT JOIN TACCESS a ON a.ACCESSID = e.ACCESSID
GO
-- Alarms with controller, door and event name.
CREATE VIEW [dbo].[VAlarm] AS
SELECT al.EventID, al.EventTime, al.PhotoFileName, al.ControlID, al.DoorID, al.AlarmType, al.SaveTimeStamp,
  ISNULL(c.[Name], '') AS [Name], ISNULL(d.DoorName, '') AS DoorName, ISNULL(tt.[Event], '') AS [Event], c.AreaID
FROM TAlarm al
LEFT JOIN TControl c ON c.ControlID = al.ControlID
LEFT JOIN TDoor d ON d.DoorID = al.DoorID
LEFT JOIN TEventType tt ON tt.EventID = al.AlarmType
GO
-- First and last card event of each employee per day.
CREATE VIEW [dbo].[VFLEvent] AS
SELECT e.EmployeeID, e.EmployeeCode, e.EmployeeName, e.Sex, e.CardNo, f.KQDay, ISNULL(dp.DeptName, '') AS DeptName,
  ISNULL(j.JobName, '') AS JobName, ISNULL(a.AccessName, '') AS AccessName,
  f.FrmID, fe.EventTime AS FrmTime, ISNULL(fd.DoorName, '') AS FrmDoor, ISNULL(ft.[Event], '') AS FrmEvent, fe.EventType AS FrmEventType,
  f.ToID, te.EventTime AS ToTime, ISNULL(td.DoorName, '') AS ToDoor, ISNULL(tt.[Event], '') AS ToEvent, te.EventType AS ToEventType,
  DATEDIFF(minute, fe.EventTime, te.EventTime) AS [datediff]
FROM (SELECT x.EmployeeID, CONVERT(varchar(10), x.EventTime, 120) AS KQDay, MIN(x.EventID) AS FrmID, MAX(x.EventID) AS ToID
      FROM TEvent x WHERE x.EmployeeID > 0 GROUP BY x.EmployeeID, CONVERT(varchar(10), x.EventTime, 120)) f
JOIN TEmployee e ON e.EmployeeID = f.EmployeeID
JOIN TEvent fe ON fe.EventID = f.FrmID
JOIN TEvent te ON te.EventID = f.ToID
LEFT JOIN TDoor fd ON fd.DoorID = fe.DoorID
LEFT JOIN TDoor td ON td.DoorID = te.DoorID
LEFT JOIN TEventType ft ON ft.EventID = fe.EventType
LEFT JOIN TEventType tt ON tt.EventID = te.EventType
LEFT JOIN TDeptA dp ON dp.DeptID = e.DeptID
LEFT JOIN TJob j ON j.JobID = e.JobID
LEFT JOIN TACCESS a ON a.ACCESSID = e.ACCESSID
GO
-- People counted by a map item, with employee details.
CREATE VIEW [dbo].[VCountEmp] AS
SELECT m.MapObjID, m.EventTime, m.SysTime, m.EventType, m.DoorID, m.ControlID, m.Reader, m.Field, m.ByGroup, m.isAlarm,
  e.EmployeeID, e.EmpID, e.EmployeeCode, e.EmployeeName, e.CardNo, e.Sex, e.Phone, e.PhotoName, e.Deleted, e.DeptID, e.JobID,
  ISNULL(dp.DeptName, '') AS DeptName, ISNULL(j.JobName, '') AS JobName
FROM TMapCountTemp m
JOIN TEmployee e ON e.EmpID = m.EmpID
LEFT JOIN TDeptA dp ON dp.DeptID = e.DeptID
LEFT JOIN TJob j ON j.JobID = e.JobID
GO
-- Punch records for attendance (card events with door and event name).
CREATE VIEW [dbo].[VKQCardRec] AS
SELECT ev.EventID, ev.EventTime, ev.Modify, ev.EmployeeID, ev.EmpID, ev.CardNo, ev.EventType, ev.DoorID, ev.ControlID, ev.Reader,
  ISNULL(tt.[Event], '') AS [Event], ISNULL(d.DoorName, '') AS DoorName
FROM TEvent ev
LEFT JOIN TEventType tt ON tt.EventID = ev.EventType
LEFT JOIN TDoor d ON d.DoorID = ev.DoorID
WHERE ev.EmployeeID > 0
GO
-- Leave and business trips.
CREATE VIEW [dbo].[VKQEvect] AS
SELECT k.GID, k.EvectType, k.EmployeeID, k.FrmTime, k.ToTime, k.Source, k.isAsKQ, k.IsPass, k.PassDate, k.UserID, k.RegDate
FROM TKQEvect k
GO
-- Shift assignments with shift name, first day name and object name.
CREATE VIEW [dbo].[VKQSystem] AS
SELECT s.KQSystemID, s.KQObject, s.SPSelect, s.ID, s.DeptLevel, s.BeginDate, s.EndDate, s.TimeStandID, s.IndexFirst,
  ISNULL(ts.TimeStandName, '') AS TimeStandName, ISNULL(tf.FieldName, '') AS FieldName,
  CASE s.KQObject WHEN 2 THEN dp.DeptName WHEN 3 THEN j.JobName ELSE e.EmployeeName END AS ObjectName
FROM TKQTimeSystem s
LEFT JOIN TKQTimeStand ts ON ts.TimeStandID = s.TimeStandID
LEFT JOIN TKQTimeField tf ON tf.TimeStandID = s.TimeStandID AND tf.Item = s.IndexFirst
LEFT JOIN TDeptA dp ON dp.DeptID = s.ID
LEFT JOIN TJob j ON j.JobID = s.ID
LEFT JOIN TEmployee e ON e.EmployeeID = s.ID
GO
-- Attendance rules: each saved rule (TKQPo) for its own object, and each binding of a rule to another object.
CREATE VIEW [dbo].[VTKQRuleBindObject] AS
SELECT NULL AS TID, p.KQPoID, p.PoName, p.KQObject, p.ID, p.BeginDate, p.EndDate, p.CD_MM, p.JBCD_MM, p.JRCD_MM, p.EvCanCD, p.CDAsKG_MM,
  p.ZT_MM, p.JBZT_MM, p.JRZT_MM, p.EvCanZT, p.ZTAsKG_MM, p.CanKG, p.JBCanKG, p.JRCanKG, p.NotFullAsKG, p.EVCanKG, p.BeforeAsJB,
  p.AfterAsJB, p.NotWTAsJB, p.HldAsJB, p.EvAsJB, p.HldAsWorkDay
FROM TKQPo p
UNION ALL
SELECT b.TID, p.KQPoID, p.PoName, b.KQObject, b.ID, b.BeginDate, b.EndDate, p.CD_MM, p.JBCD_MM, p.JRCD_MM, p.EvCanCD, p.CDAsKG_MM,
  p.ZT_MM, p.JBZT_MM, p.JRZT_MM, p.EvCanZT, p.ZTAsKG_MM, p.CanKG, p.JBCanKG, p.JRCanKG, p.NotFullAsKG, p.EVCanKG, p.BeforeAsJB,
  p.AfterAsJB, p.NotWTAsJB, p.HldAsJB, p.EvAsJB, p.HldAsWorkDay
FROM TKQRuleBindObject b
JOIN TKQPo p ON p.KQPoID = b.KQPoID
GO
-- Daily attendance results with employee, department, job and shift day.
CREATE VIEW [dbo].[VQueryKQInfo] AS
SELECT k.*, e.EmployeeCode, e.EmployeeName, e.EnglishName, e.Sex, e.Home, e.EmpEnable, e.DeptID, e.JobID, e.CardNo,
  ISNULL(dp.DeptName, '') AS DeptName, ISNULL(j.JobName, '') AS JobName, ISNULL(tf.FieldName, '') AS FieldName,
  ISNULL(CONVERT(varchar(8), k.FrmTime1, 108), '') + '-' + ISNULL(CONVERT(varchar(8), k.ToTime1, 108), '') AS clock1,
  ISNULL(CONVERT(varchar(8), k.FrmTime2, 108), '') + '-' + ISNULL(CONVERT(varchar(8), k.ToTime2, 108), '') AS clock2,
  ISNULL(CONVERT(varchar(8), k.FrmTime3, 108), '') + '-' + ISNULL(CONVERT(varchar(8), k.ToTime3, 108), '') AS clock3,
  rq.UserID AS KQRecessUserID, ev.UserID AS KQEvectUserID, ts.KQObject
FROM TKQInfo k
JOIN TEmployee e ON e.EmployeeID = k.EmployeeID
LEFT JOIN TDeptA dp ON dp.DeptID = e.DeptID
LEFT JOIN TJob j ON j.JobID = e.JobID
LEFT JOIN TKQTimeField tf ON tf.TimeFieldID = k.TimeFieldID
LEFT JOIN TKQEvect rq ON rq.GID = k.RecessGID
LEFT JOIN TKQEvect ev ON ev.GID = k.EvectGID
LEFT JOIN TKQTimeSystem ts ON ts.KQSystemID = k.KQSystemID
GO
