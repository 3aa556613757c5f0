-- Stored procedures called by the product.

-- Queue one command for a pull-mode controller; returns the new command ID.
CREATE PROCEDURE [dbo].[Pull_AddEmpCtrl] @EmployeeID int, @ControlID int, @DoorAddress int, @DataIndex int, @Command int,
  @Priority int, @CmdHex varchar(2048) = ''
AS
BEGIN
  INSERT INTO TPullCmd (EmployeeID, ControlID, DoorAddress, DataIndex, Command, Priority, CmdHex, UpTime)
  VALUES (@EmployeeID, @ControlID, @DoorAddress, @DataIndex, @Command, @Priority, @CmdHex, GETDATE())
  RETURN SCOPE_IDENTITY()
END
GO
-- Delete commands whose IDs are in a comma-separated list; returns 1.
CREATE PROCEDURE [dbo].[Pull_CmdDel] @IDStr nvarchar(4000)
AS
BEGIN
  DELETE FROM TPullCmd WHERE CHARINDEX(',' + CAST(ID AS nvarchar(20)) + ',', ',' + @IDStr + ',') > 0
  RETURN 1
END
GO
-- First 100 unsent commands with their controller.
CREATE PROCEDURE [dbo].[QueryVScanPullCmd]
AS
BEGIN
  SELECT TOP 100 p.ID, p.Priority, p.EmployeeID, p.ControlID, p.DoorAddress, p.DataIndex, p.Command, p.CmdHex, p.UpTime,
    p.RunTime, p.RunResult, p.Result, p.Finished, c.Serial, c.[Type], c.[Name], c.IP
  FROM TPullCmd p
  LEFT JOIN TControl c ON c.ControlID = p.ControlID
  WHERE p.Result IS NULL
  ORDER BY p.Priority DESC, p.ID
END
GO
-- All departments below @DeptID (not itself).
CREATE PROCEDURE [dbo].[GetChildDepartments] @DeptID int
AS
BEGIN
  WITH cte AS (
    SELECT DeptID, UpDeptID FROM TDeptA WHERE UpDeptID = @DeptID AND DeptID <> @DeptID
    UNION ALL
    SELECT d.DeptID, d.UpDeptID FROM TDeptA d JOIN cte ON d.UpDeptID = cte.DeptID WHERE d.DeptID <> d.UpDeptID
  )
  SELECT DeptID FROM cte
END
GO
-- Add or replace one fingerprint; returns its TFingerprint ID.
CREATE PROCEDURE [dbo].[TFingerprint_Add] @EmployeeID int, @FPIndex int, @Fingerprint nvarchar(max), @IsAdmin int = 0
AS
BEGIN
  DECLARE @ID int
  SELECT @ID = ID FROM TFingerprint WHERE EmployeeID = @EmployeeID AND FPIndex = @FPIndex
  IF @ID IS NULL
  BEGIN
    INSERT INTO TFingerprint (EmployeeID, FPIndex, Fingerprint, IsAdmin, UpdateTime) VALUES (@EmployeeID, @FPIndex, @Fingerprint, @IsAdmin, GETDATE())
    SET @ID = SCOPE_IDENTITY()
  END
  ELSE
  BEGIN
    UPDATE TFingerprint SET Fingerprint = @Fingerprint, IsAdmin = @IsAdmin, UpdateTime = GETDATE() WHERE ID = @ID
  END
  RETURN @ID
END
GO
-- Set the admin flag of one fingerprint.
CREATE PROCEDURE [dbo].[TFingerprint_UpdateAdmin] @EmployeeID int, @FPIndex int, @IsAdmin int
AS
BEGIN
  UPDATE TFingerprint SET IsAdmin = @IsAdmin, UpdateTime = GETDATE() WHERE EmployeeID = @EmployeeID AND FPIndex = @FPIndex
  RETURN 0
END
GO
-- Add or replace the palm-vein template of an employee.
CREATE PROCEDURE [dbo].[PalmVeinAdd] @EmpID nvarchar(50), @Palm_vein_template nvarchar(max)
AS
BEGIN
  IF EXISTS (SELECT 1 FROM PalmVein WHERE EmpID = @EmpID)
  BEGIN
    UPDATE PalmVein SET Palm_vein_template = @Palm_vein_template, UpdateTime = GETDATE() WHERE EmpID = @EmpID
  END
  ELSE
  BEGIN
    INSERT INTO PalmVein (EmpID, Palm_vein_template, UpdateTime) VALUES (@EmpID, @Palm_vein_template, GETDATE())
  END
  RETURN 0
END
GO
-- Attendance inputs of one employee: shifts, shift days, rules, options, punches, holidays, leave, trips.
CREATE PROCEDURE [dbo].[QueryObjectKQ] @ID int, @JobID int = 0, @DeptID int = 0, @KQObject int = 4, @STime datetime, @ETime datetime
AS
BEGIN
  SELECT s.KQSystemID, s.KQObject, s.DeptLevel, s.ID, s.BeginDate, s.EndDate, s.TimeStandID, s.IndexFirst, s.SPSelect,
    ISNULL(ts.TimeStandName, '') AS TimeStandName
  FROM TKQTimeSystem s
  LEFT JOIN TKQTimeStand ts ON ts.TimeStandID = s.TimeStandID
  WHERE s.BeginDate <= @ETime AND s.EndDate >= @STime
    AND ((s.KQObject = @KQObject AND s.ID = @ID) OR (s.KQObject = 3 AND s.ID = @JobID) OR (s.KQObject = 2 AND s.ID = @DeptID) OR s.KQObject = 0)
  ORDER BY s.KQObject, s.BeginDate

  SELECT f.TimeFieldID, f.TimeStandID, f.Item, f.FieldName, f.FrmTime1, f.ToTime1, f.FrmTime2, f.ToTime2, f.FrmTime3, f.ToTime3,
    f.Enable1, f.Enable2, f.Enable3, f.JB1, f.JB2, f.JB3, f.Ev1, f.Ev2, f.Ev3, f.Only2, f.before1, f.before2, f.before3,
    f.After1, f.After2, f.After3, f.IsnotWorkDay, f.AsField1, f.ASJBDay,
    CONVERT(varchar(8), f.FrmTime1, 108) + '-' + CONVERT(varchar(8), f.ToTime1, 108) AS Time1,
    CONVERT(varchar(8), f.FrmTime2, 108) + '-' + CONVERT(varchar(8), f.ToTime2, 108) AS Time2,
    CONVERT(varchar(8), f.FrmTime3, 108) + '-' + CONVERT(varchar(8), f.ToTime3, 108) AS Time3
  FROM TKQTimeField f
  WHERE f.TimeStandID IN (SELECT s.TimeStandID FROM TKQTimeSystem s WHERE s.BeginDate <= @ETime AND s.EndDate >= @STime
    AND ((s.KQObject = @KQObject AND s.ID = @ID) OR (s.KQObject = 3 AND s.ID = @JobID) OR (s.KQObject = 2 AND s.ID = @DeptID) OR s.KQObject = 0))
  ORDER BY f.TimeStandID, f.Item

  SELECT r.* FROM VTKQRuleBindObject r
  WHERE r.BeginDate <= @ETime AND r.EndDate >= @STime
    AND ((r.KQObject = @KQObject AND r.ID = @ID) OR (r.KQObject = 3 AND r.ID = @JobID) OR (r.KQObject = 2 AND r.ID = @DeptID) OR r.KQObject = 0)
  ORDER BY r.KQObject, r.BeginDate

  SELECT * FROM TKQOption

  SELECT ev.EventID, ev.EventTime, ev.EventType, ev.DoorID, ev.Reader FROM TEvent ev
  WHERE ev.EmployeeID = @ID AND ev.EventTime BETWEEN @STime AND DATEADD(day, 2, @ETime)
  ORDER BY ev.EventTime

  SELECT h.HolidayID, h.HolidayName, h.FrmTime, h.ToTime FROM THoliday h
  WHERE h.ISEnableKQ = 1 AND h.FrmTime <= @ETime AND h.ToTime >= @STime
  ORDER BY h.FrmTime

  SELECT k.GID, k.EmployeeID, k.FrmTime, k.ToTime, k.Source, k.isAsKQ FROM TKQEvect k
  WHERE k.EvectType = 0 AND k.EmployeeID = @ID AND k.FrmTime <= @ETime AND k.ToTime >= @STime
  ORDER BY k.FrmTime

  SELECT k.GID, k.EmployeeID, k.FrmTime, k.ToTime, k.Source, k.isAsKQ FROM TKQEvect k
  WHERE k.EvectType = 1 AND k.EmployeeID = @ID AND k.FrmTime <= @ETime AND k.ToTime >= @STime
  ORDER BY k.FrmTime
END
GO
-- Schedule inputs of one object: shifts, shift days, rules (first three sets of QueryObjectKQ).
CREATE PROCEDURE [dbo].[QueryObjectTimeSystem] @ID int, @JobID int = 0, @DeptID int = 0, @KQObject int = 4, @STime datetime, @ETime datetime
AS
BEGIN
  SELECT s.KQSystemID, s.KQObject, s.DeptLevel, s.ID, s.BeginDate, s.EndDate, s.TimeStandID, s.IndexFirst, s.SPSelect,
    ISNULL(ts.TimeStandName, '') AS TimeStandName
  FROM TKQTimeSystem s
  LEFT JOIN TKQTimeStand ts ON ts.TimeStandID = s.TimeStandID
  WHERE s.BeginDate <= @ETime AND s.EndDate >= @STime
    AND ((s.KQObject = @KQObject AND s.ID = @ID) OR (s.KQObject = 3 AND s.ID = @JobID) OR (s.KQObject = 2 AND s.ID = @DeptID) OR s.KQObject = 0)
  ORDER BY s.KQObject, s.BeginDate

  SELECT f.TimeFieldID, f.TimeStandID, f.Item, f.FieldName, f.Enable1, f.Enable2, f.Enable3,
    CASE WHEN f.Enable1 = 1 THEN CONVERT(varchar(8), f.FrmTime1, 108) + '-' + CONVERT(varchar(8), f.ToTime1, 108) ELSE '' END AS Time1,
    CASE WHEN f.Enable2 = 1 THEN CONVERT(varchar(8), f.FrmTime2, 108) + '-' + CONVERT(varchar(8), f.ToTime2, 108) ELSE '' END AS Time2,
    CASE WHEN f.Enable3 = 1 THEN CONVERT(varchar(8), f.FrmTime3, 108) + '-' + CONVERT(varchar(8), f.ToTime3, 108) ELSE '' END AS Time3
  FROM TKQTimeField f
  WHERE f.TimeStandID IN (SELECT s.TimeStandID FROM TKQTimeSystem s WHERE s.BeginDate <= @ETime AND s.EndDate >= @STime
    AND ((s.KQObject = @KQObject AND s.ID = @ID) OR (s.KQObject = 3 AND s.ID = @JobID) OR (s.KQObject = 2 AND s.ID = @DeptID) OR s.KQObject = 0))
  ORDER BY f.TimeStandID, f.Item

  SELECT r.* FROM VTKQRuleBindObject r
  WHERE r.BeginDate <= @ETime AND r.EndDate >= @STime
    AND ((r.KQObject = @KQObject AND r.ID = @ID) OR (r.KQObject = 3 AND r.ID = @JobID) OR (r.KQObject = 2 AND r.ID = @DeptID) OR r.KQObject = 0)
  ORDER BY r.KQObject, r.BeginDate
END
GO
-- Days already calculated for an employee in a period.
CREATE PROCEDURE [dbo].[DistinctTKQInfo] @ID int, @STime datetime, @ETime datetime
AS
BEGIN
  SELECT DISTINCT KQDate FROM TKQInfo WHERE EmployeeID = @ID AND KQDate BETWEEN @STime AND @ETime
END
GO
-- Drop counted entries of a map item whose employee is gone or disabled.
CREATE PROCEDURE [dbo].[TestingMapCount] @MapObjID nvarchar(50)
AS
BEGIN
  DELETE FROM TMapCountTemp WHERE MapObjID = @MapObjID AND EmpID IS NOT NULL
    AND EmpID NOT IN (SELECT EmpID FROM TEmployee WHERE Deleted = 0 AND EmpEnable = 1 AND EmpID IS NOT NULL)
  RETURN 0
END
GO
-- Move a shift day up (@Type 0) or down (@Type 1) within its shift.
CREATE PROCEDURE [dbo].[TimeFieldNodeMove] @ID int, @Type int
AS
BEGIN
  DECLARE @StandID int
  DECLARE @Item int
  DECLARE @Other int
  SELECT @StandID = TimeStandID, @Item = Item FROM TKQTimeField WHERE TimeFieldID = @ID
  IF @Type = 0
  BEGIN
    SELECT @Other = TimeFieldID FROM TKQTimeField WHERE TimeStandID = @StandID AND Item = @Item - 1
    IF @Other IS NOT NULL
    BEGIN
      UPDATE TKQTimeField SET Item = @Item WHERE TimeFieldID = @Other
      UPDATE TKQTimeField SET Item = @Item - 1 WHERE TimeFieldID = @ID
    END
  END
  ELSE
  BEGIN
    SELECT @Other = TimeFieldID FROM TKQTimeField WHERE TimeStandID = @StandID AND Item = @Item + 1
    IF @Other IS NOT NULL
    BEGIN
      UPDATE TKQTimeField SET Item = @Item WHERE TimeFieldID = @Other
      UPDATE TKQTimeField SET Item = @Item + 1 WHERE TimeFieldID = @ID
    END
  END
  RETURN 0
END
GO
