-- Tables of the AcsBS database (AXData). Run after 001 against the new database.

-- Schema version read by TCheckDB (VersionType=1).
CREATE TABLE [dbo].[TVersion] (
  [VersionType] int NOT NULL PRIMARY KEY,
  [Version] int NULL DEFAULT(0),
  [Note] nvarchar(100) NULL
)
GO
-- Software users (login, rights, default map).
CREATE TABLE [dbo].[TUser] (
  [UserID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [UserCode] nvarchar(50) NOT NULL DEFAULT(''),
  [UserName] nvarchar(50) NULL DEFAULT(''),
  [Password] nvarchar(100) NULL DEFAULT(''),
  [WebPower] nvarchar(10) NULL DEFAULT('0'),
  [UserPower] nvarchar(max) NULL,
  [UserPin] nvarchar(50) NULL DEFAULT(''),
  [DefaultMapID] int NULL DEFAULT(0),
  [Enable] bit NULL DEFAULT(1),
  [LastLoginTime] datetime NULL,
  [LastLoginIP] nvarchar(50) NULL,
  [Note] nvarchar(200) NULL
)
GO
-- Areas a user may see (no rows = all areas).
CREATE TABLE [dbo].[TUserArea] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [UserID] int NOT NULL,
  [AreaID] int NOT NULL
)
GO
-- Departments a user may see (DeptID 0 = all).
CREATE TABLE [dbo].[TUserDept] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [UserID] int NOT NULL,
  [DeptID] int NOT NULL
)
GO
-- Operation log.
CREATE TABLE [dbo].[TLog] (
  [LogID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [LogDateTime] datetime NULL DEFAULT(getdate()),
  [UserCode] nvarchar(50) NULL,
  [Event] nvarchar(200) NULL,
  [msg] nvarchar(max) NULL,
  [Computer] nvarchar(100) NULL,
  [Result] int NULL DEFAULT(1)
)
GO
-- Departments (three-level tree through UpDeptID).
CREATE TABLE [dbo].[TDeptA] (
  [DeptID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [DeptName] nvarchar(100) NULL DEFAULT(''),
  [UpDeptID] int NULL DEFAULT(0),
  [DeptLevel] int NULL DEFAULT(1),
  [Deptcode] nvarchar(50) NULL DEFAULT('')
)
GO
-- Jobs (positions).
CREATE TABLE [dbo].[TJob] (
  [JobID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [JobName] nvarchar(100) NULL DEFAULT(''),
  [ACCESSID] int NULL DEFAULT(0),
  [AccessName] nvarchar(100) NULL DEFAULT('')
)
GO
-- Access groups (tree through UpAccessID).
CREATE TABLE [dbo].[TACCESS] (
  [ACCESSID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [AccessName] nvarchar(100) NULL DEFAULT(''),
  [UpAccessID] int NULL DEFAULT(0),
  [ACCESSNot] nvarchar(200) NULL DEFAULT(''),
  [AcsSrting] nvarchar(max) NULL
)
GO
-- Doors/time zones granted to an access group.
CREATE TABLE [dbo].[TAccessItems] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [AccessID] int NULL DEFAULT(0),
  [AccessNID] int NULL DEFAULT(0),
  [ControlID] int NULL DEFAULT(0),
  [DoorID] int NULL DEFAULT(0),
  [DoorIndex] int NULL DEFAULT(0),
  [TzItem] int NULL DEFAULT(0),
  [AreaID] int NULL DEFAULT(0),
  [Type] int NULL DEFAULT(0),
  [STDoor] nvarchar(max) NULL
)
GO
-- Employees and visitors (rows are soft-deleted with Deleted=1 and reused).
CREATE TABLE [dbo].[TEmployee] (
  [EmployeeID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [EmpID] nvarchar(50) NULL DEFAULT(''),
  [EmployeeCode] nvarchar(50) NULL DEFAULT(''),
  [EmployeeName] nvarchar(100) NULL DEFAULT(''),
  [EnglishName] nvarchar(100) NULL DEFAULT(''),
  [CardNo] nvarchar(50) NULL DEFAULT(''),
  [pin] nvarchar(50) NULL DEFAULT(''),
  [EmpEnable] bit NULL DEFAULT(1),
  [Sex] bit NULL DEFAULT(0),
  [Birthday] datetime NULL,
  [PersonCode] nvarchar(50) NULL DEFAULT(''),
  [Home] nvarchar(200) NULL DEFAULT(''),
  [Phone] nvarchar(50) NULL DEFAULT(''),
  [Email] nvarchar(100) NULL DEFAULT(''),
  [Car] nvarchar(50) NULL DEFAULT(''),
  [JobID] int NULL DEFAULT(0),
  [DeptID] int NULL DEFAULT(0),
  [Photo] varbinary(max) NULL,
  [RegDate] datetime NULL DEFAULT(getdate()),
  [EndDate] datetime NULL,
  [ACCESSID] int NULL DEFAULT(0),
  [OLDACCESSID] int NULL DEFAULT(0),
  [Deleted] bit NULL DEFAULT(0),
  [Leave] bit NULL DEFAULT(0),
  [LeaveDate] datetime NULL,
  [BeKQ] bit NULL DEFAULT(1),
  [Password] nvarchar(50) NULL DEFAULT(''),
  [MapID] int NULL DEFAULT(0),
  [XPoint] int NULL DEFAULT(0),
  [YPoint] int NULL DEFAULT(0),
  [MapVisible] int NULL DEFAULT(0),
  [OwnerDoor] int NULL DEFAULT(0),
  [LastEventID] int NULL DEFAULT(0),
  [Event2EmpID] int NULL DEFAULT(0),
  [Status] int NULL DEFAULT(0),
  [TimeStampx] nvarchar(50) NULL,
  [TimeStamp] nvarchar(50) NULL,
  [ShowCardNo] nvarchar(50) NULL DEFAULT(''),
  [Note1] nvarchar(200) NULL DEFAULT(''),
  [Note2] nvarchar(200) NULL DEFAULT(''),
  [Note3] nvarchar(200) NULL DEFAULT(''),
  [Note4] nvarchar(200) NULL DEFAULT(''),
  [Note5] nvarchar(200) NULL DEFAULT(''),
  [Remark1] nvarchar(200) NULL DEFAULT(''),
  [Remark2] nvarchar(200) NULL DEFAULT(''),
  [Remark3] nvarchar(200) NULL DEFAULT(''),
  [Remark4] nvarchar(200) NULL DEFAULT(''),
  [Remark5] nvarchar(200) NULL DEFAULT(''),
  [Remark6] nvarchar(200) NULL DEFAULT(''),
  [Remark7] nvarchar(200) NULL DEFAULT(''),
  [Remark8] nvarchar(200) NULL DEFAULT(''),
  [Remark9] nvarchar(200) NULL DEFAULT(''),
  [Remark10] nvarchar(200) NULL DEFAULT(''),
  [Remark11] nvarchar(200) NULL DEFAULT(''),
  [Remark12] nvarchar(200) NULL DEFAULT(''),
  [isBlackCard] int NULL DEFAULT(0),
  [AcsString] nvarchar(max) NULL,
  [PhotoName] nvarchar(200) NULL DEFAULT(''),
  [PhotoName2] nvarchar(200) NULL DEFAULT(''),
  [MaxCardTimes] int NULL DEFAULT(0),
  [CardTimesNow] int NULL DEFAULT(0),
  [BeInt] int NULL DEFAULT(0),
  [QRCode] nvarchar(200) NULL DEFAULT(''),
  [ESDMode] int NULL DEFAULT(0),
  [IsSpecial] int NULL DEFAULT(0),
  [isVisitor] int NULL DEFAULT(0),
  [InAndOut] int NULL DEFAULT(1),
  [IsUpload] int NULL DEFAULT(0),
  [LastUpdate] datetime NULL DEFAULT(getdate()),
  [EmpStrategyID] int NULL DEFAULT(0),
  [IsAdmin] int NULL DEFAULT(0)
)
GO
-- Copies of deleted employees.
CREATE TABLE [dbo].[TEmpDeleted] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [EmployeeID] int NULL,
  [EmpID] nvarchar(50) NULL,
  [EmployeeCode] nvarchar(50) NULL,
  [EmployeeName] nvarchar(100) NULL,
  [EnglishName] nvarchar(100) NULL,
  [CardNo] nvarchar(50) NULL,
  [pin] nvarchar(50) NULL,
  [EmpEnable] bit NULL,
  [Sex] bit NULL,
  [Birthday] datetime NULL,
  [PersonCode] nvarchar(50) NULL,
  [Home] nvarchar(200) NULL,
  [Phone] nvarchar(50) NULL,
  [Email] nvarchar(100) NULL,
  [Car] nvarchar(50) NULL,
  [JobID] int NULL,
  [DeptID] int NULL,
  [RegDate] datetime NULL,
  [EndDate] datetime NULL,
  [Deleted] bit NULL DEFAULT(1),
  [Leave] bit NULL,
  [LeaveDate] datetime NULL,
  [BeKQ] bit NULL,
  [ACCESSID] int NULL,
  [Note1] nvarchar(200) NULL,
  [Note2] nvarchar(200) NULL,
  [Note3] nvarchar(200) NULL,
  [Note4] nvarchar(200) NULL,
  [Note5] nvarchar(200) NULL,
  [PhotoName] nvarchar(200) NULL,
  [PhotoName2] nvarchar(200) NULL,
  [MapVisible] int NULL,
  [ShowCardNo] nvarchar(50) NULL,
  [DeletedTime] datetime NULL DEFAULT(getdate())
)
GO
-- Blacklisted people (copy of the employee row).
CREATE TABLE [dbo].[Blcklist] (
  [BlcklistId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [UserID] int NULL,
  [EmployeeID] int NULL,
  [EmpID] nvarchar(50) NULL,
  [EmployeeCode] nvarchar(50) NULL,
  [EmployeeName] nvarchar(100) NULL,
  [EnglishName] nvarchar(100) NULL,
  [CardNo] nvarchar(50) NULL,
  [pin] nvarchar(50) NULL,
  [EmpEnable] bit NULL,
  [Sex] bit NULL,
  [Birthday] datetime NULL,
  [PersonCode] nvarchar(50) NULL,
  [Home] nvarchar(200) NULL,
  [Phone] nvarchar(50) NULL,
  [Email] nvarchar(100) NULL,
  [Car] nvarchar(50) NULL,
  [JobID] int NULL,
  [DeptID] int NULL,
  [RegDate] datetime NULL,
  [EndDate] datetime NULL,
  [Deleted] bit NULL,
  [Leave] bit NULL,
  [LeaveDate] datetime NULL,
  [BeKQ] bit NULL,
  [ACCESSID] int NULL,
  [Note1] nvarchar(200) NULL,
  [Note2] nvarchar(200) NULL,
  [Note3] nvarchar(200) NULL,
  [Note4] nvarchar(200) NULL,
  [Note5] nvarchar(200) NULL,
  [PhotoName] nvarchar(200) NULL,
  [PhotoName2] nvarchar(200) NULL,
  [MapVisible] int NULL,
  [ShowCardNo] nvarchar(50) NULL,
  [JobName] nvarchar(100) NULL,
  [DeptName] nvarchar(100) NULL,
  [AccessName] nvarchar(100) NULL,
  [BlcklistTime] datetime NULL DEFAULT(getdate())
)
GO
-- Visitor details beside the TEmployee row (isVisitor=1).
CREATE TABLE [dbo].[TVisitor] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [EmpID] nvarchar(50) NULL,
  [EmployeeCode] nvarchar(50) NULL,
  [EmployeeName] nvarchar(100) NULL,
  [CardNo] nvarchar(50) NULL,
  [QRCode] nvarchar(200) NULL,
  [Sex] bit NULL,
  [PersonCode] nvarchar(50) NULL,
  [Phone] nvarchar(50) NULL,
  [RegDate] datetime NULL,
  [EndDate] datetime NULL,
  [MaxCardTimes] int NULL DEFAULT(0),
  [VisitorPerson] nvarchar(100) NULL,
  [VisitorPhone] nvarchar(50) NULL,
  [VisitorSex] nvarchar(10) NULL,
  [VisitorDept] nvarchar(100) NULL,
  [VisitorJob] nvarchar(100) NULL,
  [VisitorPersonEmpID] nvarchar(50) NULL,
  [Note1] nvarchar(200) NULL,
  [EntryTime] datetime NULL,
  [OutTime] datetime NULL,
  [BetweenTime] nvarchar(50) NULL
)
GO
-- Access groups offered to visitors.
CREATE TABLE [dbo].[TVisitorAcs] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [ACCESSID] int NOT NULL
)
GO
-- Visitor registrations from the visitor interface.
CREATE TABLE [dbo].[Visitor] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [EmpID] nvarchar(50) NULL,
  [Name] nvarchar(100) NULL,
  [Phone] nvarchar(50) NULL,
  [LicensePlate] nvarchar(50) NULL,
  [Department] nvarchar(100) NULL,
  [Entourage] nvarchar(100) NULL,
  [STime] datetime NULL,
  [ETime] datetime NULL,
  [RespondentsPosition] nvarchar(100) NULL,
  [RespondentsPhone] nvarchar(50) NULL,
  [RespondentsName] nvarchar(100) NULL,
  [Sex] nvarchar(10) NULL,
  [Nation] nvarchar(50) NULL,
  [Person] nvarchar(50) NULL,
  [Issue] nvarchar(100) NULL,
  [Birthday] nvarchar(50) NULL,
  [TermOfValidity] nvarchar(100) NULL,
  [Address] nvarchar(200) NULL,
  [RegTime] datetime NULL DEFAULT(getdate())
)
GO
-- Per-employee door rights (groups, doors and time zones).
CREATE TABLE [dbo].[TEmpAccess] (
  [EmpAcsID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [EmployeeID] int NULL,
  [AreaID] int NULL DEFAULT(0),
  [ControlID] int NULL DEFAULT(0),
  [DoorID] int NULL DEFAULT(0),
  [DoorIndex] int NULL DEFAULT(0),
  [TzItem] int NULL,
  [AccessNID] int NULL DEFAULT(0),
  [STDoor] nvarchar(max) NULL,
  [Type] int NULL DEFAULT(0)
)
GO
-- Areas (controller groups).
CREATE TABLE [dbo].[TArea] (
  [AreaID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [AreaName] nvarchar(100) NULL DEFAULT(''),
  [UpAreaID] int NULL DEFAULT(0)
)
GO
-- Controllers and devices.
CREATE TABLE [dbo].[TControl] (
  [ControlID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [NetID] int NULL DEFAULT(0),
  [Code] nvarchar(50) NULL DEFAULT(''),
  [Name] nvarchar(100) NULL DEFAULT(''),
  [IsReader] int NULL DEFAULT(0),
  [Address] nvarchar(100) NULL DEFAULT(''),
  [Serial] nvarchar(50) NULL DEFAULT(''),
  [Type] int NULL DEFAULT(0),
  [Enable] bit NULL DEFAULT(1),
  [DuressPIN] nvarchar(20) NULL DEFAULT(''),
  [AreaID] int NULL DEFAULT(0),
  [www] nvarchar(100) NULL DEFAULT(''),
  [IP] nvarchar(50) NULL DEFAULT(''),
  [port] int NULL DEFAULT(0),
  [ByIP] int NULL DEFAULT(0),
  [LockEach] int NULL DEFAULT(0),
  [fireTime] int NULL DEFAULT(0),
  [AlarmTime] int NULL DEFAULT(0),
  [AlarmMast] int NULL DEFAULT(0),
  [Group] int NULL DEFAULT(0),
  [TimeTamp] nvarchar(50) NULL DEFAULT(''),
  [LocalSetup] int NULL DEFAULT(0),
  [MapIDDooNum] int NULL DEFAULT(0),
  [XPoint] int NULL DEFAULT(0),
  [YPoint] int NULL DEFAULT(0),
  [MapVisible] int NULL DEFAULT(0),
  [Online] int NULL DEFAULT(0),
  [DoorOpen] int NULL DEFAULT(0),
  [FuntionMast] int NULL DEFAULT(0),
  [OutPut] int NULL DEFAULT(0),
  [Input] int NULL DEFAULT(0),
  [is16] int NULL DEFAULT(0),
  [OpenTime] int NULL DEFAULT(0),
  [CloseTime] int NULL DEFAULT(0),
  [FloorDelay] int NULL DEFAULT(0),
  [OtherFunction] int NULL DEFAULT(0),
  [MXOutPort] int NULL DEFAULT(0),
  [AESPin] nvarchar(100) NULL DEFAULT(''),
  [UseAES] int NULL DEFAULT(0),
  [ICAddress] int NULL DEFAULT(0),
  [ICisST] int NULL DEFAULT(0),
  [ConnModel] int NULL DEFAULT(0),
  [IsPullCmd] int NULL DEFAULT(0),
  [ESDSetValues] nvarchar(max) NULL,
  [CardsOpenInOut] int NULL DEFAULT(0),
  [LiftDoorJson] nvarchar(max) NULL,
  [CaptureDeviceID] nvarchar(100) NULL DEFAULT(''),
  [DeviceKey] nvarchar(200) NULL DEFAULT(''),
  [ObjectParameter] nvarchar(max) NULL
)
GO
-- Doors of a controller (DoorAddress = door number on it).
CREATE TABLE [dbo].[TDoor] (
  [DoorID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [ControlID] int NULL DEFAULT(0),
  [DoorName] nvarchar(100) NULL DEFAULT(''),
  [DoorAddress] int NULL DEFAULT(0),
  [OpenTime] int NULL DEFAULT(5),
  [CloseOutTime] int NULL DEFAULT(0),
  [DoorAlerm2Long] int NULL DEFAULT(0),
  [PassBack] int NULL DEFAULT(0),
  [DoorEnable] bit NULL DEFAULT(1),
  [AlarmMast] int NULL DEFAULT(0),
  [AlarmTime] int NULL DEFAULT(0),
  [isKQ] int NULL DEFAULT(0),
  [MCardsOpen] int NULL DEFAULT(0),
  [MCardsOpenInOut] int NULL DEFAULT(0),
  [InName] nvarchar(100) NULL DEFAULT(''),
  [OutName] nvarchar(100) NULL DEFAULT('')
)
GO
-- Door time zones (Item = zone number on the door).
CREATE TABLE [dbo].[TDoorTime] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [ControlID] int NULL DEFAULT(0),
  [DoorID] int NULL DEFAULT(0),
  [Deleted] bit NULL DEFAULT(0),
  [Item] int NULL DEFAULT(0),
  [DoorTimeName] nvarchar(100) NULL DEFAULT(''),
  [FrmTime] datetime NULL,
  [ToTime] datetime NULL,
  [Week1] bit NULL DEFAULT(1),
  [Week2] bit NULL DEFAULT(1),
  [Week3] bit NULL DEFAULT(1),
  [Week4] bit NULL DEFAULT(1),
  [Week5] bit NULL DEFAULT(1),
  [Week6] bit NULL DEFAULT(1),
  [Week7] bit NULL DEFAULT(1),
  [Holiday] bit NULL DEFAULT(0),
  [Indetify] int NULL DEFAULT(0),
  [EndDate] datetime NULL,
  [PassBack] bit NULL DEFAULT(0),
  [Month] nvarchar(50) NULL DEFAULT(''),
  [Group] int NULL DEFAULT(0)
)
GO
-- Card/face events.
CREATE TABLE [dbo].[TEvent] (
  [EventID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [EventTime] datetime NULL,
  [EmployeeID] int NULL DEFAULT(0),
  [EmpID] nvarchar(50) NULL DEFAULT(''),
  [CardNo] nvarchar(50) NULL DEFAULT(''),
  [DoorID] int NULL DEFAULT(0),
  [ControlID] int NULL DEFAULT(0),
  [Reader] int NULL DEFAULT(0),
  [EventType] int NULL DEFAULT(0),
  [Modify] int NULL DEFAULT(0),
  [UserID] int NULL DEFAULT(0),
  [ArformTime] datetime NULL,
  [PhotoFileName] nvarchar(200) NULL DEFAULT(''),
  [VideoFile1] nvarchar(200) NULL,
  [VideoFile2] nvarchar(200) NULL,
  [ESDValue] nvarchar(max) NULL,
  [SaveTimeStamp] nvarchar(50) NULL,
  [Note] nvarchar(500) NULL,
  [ESDResistance] nvarchar(50) NULL,
  [ESDResult] nvarchar(50) NULL,
  [ESDMode] nvarchar(50) NULL,
  [IsUpload] int NULL,
  [IsFinish] int NULL,
  [requestSerialCode] nvarchar(100) NULL,
  [ReturnMessage] nvarchar(500) NULL,
  [RecordTime] datetime NULL DEFAULT(getdate())
)
GO
-- Raw events waiting to be saved into TEvent.
CREATE TABLE [dbo].[TmpCardEvent] (
  [ID] nvarchar(50) NOT NULL PRIMARY KEY,
  [Serial] nvarchar(50) NULL,
  [EventTime] nvarchar(50) NULL,
  [CardNo] nvarchar(50) NULL,
  [Reader] int NULL DEFAULT(0),
  [EventType] int NULL DEFAULT(0),
  [Other] nvarchar(max) NULL,
  [PhotoFileName] nvarchar(200) NULL,
  [HTMP] nvarchar(50) NULL,
  [HttpEventType] int NULL DEFAULT(0),
  [ESD] nvarchar(max) NULL,
  [DoorIndex] int NULL DEFAULT(0),
  [SysTime] datetime NULL DEFAULT(getdate())
)
GO
-- Event types and their display names/colours (Default* restore them).
CREATE TABLE [dbo].[TEventType] (
  [EventID] int NOT NULL PRIMARY KEY,
  [Event] nvarchar(100) NULL DEFAULT(''),
  [DefaultEvent] nvarchar(100) NULL DEFAULT(''),
  [FrontColor] nvarchar(20) NULL DEFAULT(''),
  [DefaultFrontColor] nvarchar(20) NULL DEFAULT(''),
  [IsAlarm] int NULL DEFAULT(0),
  [IsNotify] int NULL DEFAULT(1),
  [Voice] nvarchar(200) NULL DEFAULT('')
)
GO
-- Door/controller alarms.
CREATE TABLE [dbo].[TAlarm] (
  [EventID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [ControlID] int NULL DEFAULT(0),
  [DoorID] int NULL DEFAULT(0),
  [EventTime] datetime NULL,
  [AlarmType] int NULL DEFAULT(0),
  [PhotoFileName] nvarchar(200) NULL,
  [SaveTimeStamp] nvarchar(50) NULL,
  [IsDeal] int NULL DEFAULT(0)
)
GO
-- ESD (antistatic) test modes.
CREATE TABLE [dbo].[ESDMode] (
  [Number] int NOT NULL PRIMARY KEY,
  [TestValue] nvarchar(50) NULL DEFAULT(''),
  [ESDName] nvarchar(100) NULL DEFAULT('')
)
GO
-- Fingerprint templates.
CREATE TABLE [dbo].[TFingerprint] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [EmployeeID] int NOT NULL,
  [FPIndex] int NOT NULL DEFAULT(0),
  [Fingerprint] nvarchar(max) NULL,
  [IsAdmin] int NULL DEFAULT(0),
  [UpdateTime] datetime NULL DEFAULT(getdate())
)
GO
-- Palm-vein templates.
CREATE TABLE [dbo].[PalmVein] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [EmpID] nvarchar(50) NOT NULL,
  [Palm_vein_template] nvarchar(max) NULL,
  [UpdateTime] datetime NULL DEFAULT(getdate())
)
GO
-- Holidays (Group 0 = all).
CREATE TABLE [dbo].[THoliday] (
  [HolidayID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [HolidayName] nvarchar(100) NULL DEFAULT(''),
  [HolidayNote] nvarchar(200) NULL DEFAULT(''),
  [FrmTime] datetime NULL,
  [ToTime] datetime NULL,
  [Group] int NULL DEFAULT(0),
  [ISEnableKQ] int NULL DEFAULT(1),
  [ISEnableAC] int NULL DEFAULT(0)
)
GO
-- Pending commands for pull-mode controllers (Result NULL = not sent).
CREATE TABLE [dbo].[TPullCmd] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [Priority] int NULL DEFAULT(0),
  [EmployeeID] int NULL DEFAULT(0),
  [ControlID] int NULL DEFAULT(0),
  [DoorAddress] int NULL DEFAULT(0),
  [DataIndex] int NULL DEFAULT(0),
  [Command] int NULL DEFAULT(0),
  [CmdHex] varchar(2048) NULL,
  [UpTime] datetime NULL DEFAULT(getdate()),
  [RunTime] datetime NULL,
  [RunResult] nvarchar(200) NULL,
  [Result] int NULL,
  [Finished] int NULL DEFAULT(0)
)
GO
-- Controllers collected for China-card readers.
CREATE TABLE [dbo].[TCollectControl] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [ControlID] int NULL,
  [Serial] nvarchar(50) NULL,
  [Name] nvarchar(100) NULL,
  [IP] nvarchar(50) NULL,
  [Type] int NULL DEFAULT(0)
)
GO
-- Controllers whose status is uploaded.
CREATE TABLE [dbo].[UploadDeviceStatusControl] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [ControlID] int NULL,
  [Serial] nvarchar(50) NULL,
  [Name] nvarchar(100) NULL,
  [IP] nvarchar(50) NULL,
  [Type] int NULL DEFAULT(0)
)
GO
-- Controller changes queued for the GS upload.
CREATE TABLE [dbo].[GScontrolUpload] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [ControlID] int NULL,
  [Serial] nvarchar(50) NULL,
  [operflag] nvarchar(20) NULL,
  [devicename] nvarchar(100) NULL,
  [CreateTime] datetime NULL DEFAULT(getdate())
)
GO
-- AK/SK tokens of cloud controllers (ID = controller).
CREATE TABLE [dbo].[TokenAKSK] (
  [ID] int NOT NULL PRIMARY KEY,
  [AK] nvarchar(200) NULL DEFAULT(''),
  [SK] nvarchar(200) NULL DEFAULT(''),
  [Serial] nvarchar(50) NULL DEFAULT(''),
  [UpdateTime] datetime NULL DEFAULT(getdate())
)
GO
-- Controller types excluded from connection checks.
CREATE TABLE [dbo].[FilterControllerConnect] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [TypeID] int NOT NULL
)
GO
-- Maps (floor plans).
CREATE TABLE [dbo].[TMap] (
  [MapID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [id] nvarchar(50) NULL,
  [MapName] nvarchar(100) NULL DEFAULT(''),
  [Image] nvarchar(max) NULL,
  [MapSize] nvarchar(100) NULL,
  [Config] nvarchar(max) NULL
)
GO
-- User rights on maps.
CREATE TABLE [dbo].[TMapAcs] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [UserID] int NULL,
  [UserName] nvarchar(50) NULL,
  [MapID] int NULL,
  [EditAcs] int NULL DEFAULT(0),
  [DeleteAcs] int NULL DEFAULT(0),
  [LookAcs] int NULL DEFAULT(0),
  [ClearAcs] int NULL DEFAULT(0)
)
GO
-- Items placed on maps/dashboards (labels, lists, counters).
CREATE TABLE [dbo].[TUserMap] (
  [id] nvarchar(50) NOT NULL PRIMARY KEY,
  [UserID] int NULL DEFAULT(0),
  [MapID] int NULL DEFAULT(0),
  [Name] nvarchar(100) NULL DEFAULT(''),
  [MapType] nvarchar(50) NULL DEFAULT(''),
  [MapSize] nvarchar(100) NULL,
  [MapString] nvarchar(max) NULL,
  [Filter] nvarchar(max) NULL,
  [Result] nvarchar(max) NULL,
  [ResultTime] datetime NULL,
  [Image] nvarchar(max) NULL,
  [ZIndex] int NULL DEFAULT(0),
  [ShareUser] nvarchar(max) NULL DEFAULT(''),
  [UpdateStamp] nvarchar(50) NULL
)
GO
-- People currently counted by a map item.
CREATE TABLE [dbo].[TMapCountTemp] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [MapObjID] nvarchar(50) NULL,
  [isAlarm] int NULL DEFAULT(0),
  [EmpID] nvarchar(50) NULL,
  [EventType] int NULL,
  [EventStamp] nvarchar(50) NULL,
  [EventTime] datetime NULL,
  [SysTime] datetime NULL DEFAULT(getdate()),
  [ControlID] int NULL,
  [DoorID] int NULL,
  [Reader] int NULL,
  [Field] nvarchar(100) NULL,
  [ByGroup] nvarchar(100) NULL,
  [Name] nvarchar(200) NULL,
  [Format] nvarchar(100) NULL,
  [css] nvarchar(max) NULL
)
GO
-- LED screens.
CREATE TABLE [dbo].[LedConfig] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [Name] nvarchar(100) NULL DEFAULT(''),
  [IP] nvarchar(50) NULL DEFAULT(''),
  [Port] int NULL DEFAULT(0),
  [Width] int NULL DEFAULT(0),
  [Height] int NULL DEFAULT(0),
  [Scale] float NULL DEFAULT(1),
  [Type] int NULL DEFAULT(0),
  [Enable] int NULL DEFAULT(1),
  [JsonData] nvarchar(max) NULL
)
GO
-- Labels laid out on an LED screen.
CREATE TABLE [dbo].[LedConfigLabel] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [LedID] int NULL,
  [MapOID] nvarchar(50) NULL,
  [MoveType] int NULL DEFAULT(0),
  [top] int NULL DEFAULT(0),
  [left] int NULL DEFAULT(0),
  [Key] nvarchar(100) NULL,
  [Width] int NULL DEFAULT(0),
  [Height] int NULL DEFAULT(0),
  [FontSize] int NULL DEFAULT(12),
  [ColWidth] nvarchar(200) NULL,
  [RowHeight] int NULL DEFAULT(0),
  [TimeFormat] nvarchar(50) NULL
)
GO
-- Upload gateways.
CREATE TABLE [dbo].[UploadConfig] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [Name] nvarchar(100) NULL DEFAULT(''),
  [Ikey] nvarchar(max) NULL
)
GO
-- Upload gateway detail per data type.
CREATE TABLE [dbo].[UploadConfigDetailed] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [UploadID] int NULL,
  [IsUpload] int NULL DEFAULT(0),
  [Type] int NULL DEFAULT(0),
  [MaxUploadCount] int NULL DEFAULT(0),
  [PollingInterval] int NULL DEFAULT(0),
  [UploadIntervalTime] int NULL DEFAULT(0),
  [ModelName] nvarchar(100) NULL
)
GO
-- Third-party API keys.
CREATE TABLE [dbo].[InterfaceConfig] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [Name] nvarchar(100) NULL DEFAULT(''),
  [Ikey] nvarchar(max) NULL
)
GO
-- Employee strategies (JSON rules).
CREATE TABLE [dbo].[EmpStrategy] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [SType] int NULL DEFAULT(0),
  [JsonData] nvarchar(max) NULL
)
GO
-- Scheduled mail tasks.
CREATE TABLE [dbo].[EmailTask] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [Type] int NULL DEFAULT(0),
  [JsonText] nvarchar(max) NULL,
  [LastUploadTime] datetime NULL
)
GO
-- Punch-record edits (attendance audit).
CREATE TABLE [dbo].[RecordUpdateLog] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [UserID] int NULL,
  [UpdateTime] datetime NULL DEFAULT(getdate()),
  [OldTime] datetime NULL,
  [NewTime] datetime NULL,
  [OTpye] int NULL DEFAULT(0),
  [EmpID] nvarchar(50) NULL,
  [Remarks] nvarchar(500) NULL,
  [DoorID] int NULL
)
GO
-- Employees whose cache entry must be refreshed.
CREATE TABLE [dbo].[CacheEmpUpdate] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [EmpID] nvarchar(50) NULL,
  [EmployeeID] int NULL
)
GO
-- Face-photo check results.
CREATE TABLE [dbo].[FaceAbnormal] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [EmpID] nvarchar(50) NULL,
  [Result] nvarchar(max) NULL,
  [CreateTime] datetime NULL DEFAULT(getdate())
)
GO
-- Customized #1: blacklisted employees.
CREATE TABLE [dbo].[ACSBlacklist] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [EmpID] nvarchar(50) NULL
)
GO
-- Customized #1: open entry passes.
CREATE TABLE [dbo].[AcsInOut1] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [EmpID] nvarchar(50) NULL,
  [STime] datetime NULL,
  [DoorID] int NULL,
  [Reader] int NULL
)
GO
-- Customized #1: finished in/out records.
CREATE TABLE [dbo].[AcsInOutRecord1] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [EmpID] nvarchar(50) NULL,
  [STime] datetime NULL,
  [ETime] datetime NULL,
  [JudgeResult] int NULL,
  [ResultTime] datetime NULL,
  [SDoorID] int NULL,
  [EDoorID] int NULL,
  [SReader] int NULL,
  [EReader] int NULL
)
GO
-- ACS1 door-order filter.
CREATE TABLE [dbo].[DZAcsFilter1] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [EmpID] nvarchar(50) NULL,
  [Door1Time] datetime NULL,
  [Door3Time] datetime NULL,
  [Door4Time] datetime NULL
)
GO
-- WeChat official-account followers.
CREATE TABLE [dbo].[WXUser] (
  [OpenID] nvarchar(100) NOT NULL PRIMARY KEY,
  [Sex] int NULL DEFAULT(0),
  [NickName] nvarchar(100) NULL,
  [FollowTime] datetime NULL
)
GO
-- WeChat followers bound to employees.
CREATE TABLE [dbo].[BindWXUser] (
  [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [EmpID] nvarchar(50) NULL,
  [OpenID] nvarchar(100) NULL
)
GO
-- WeChat mini-program users.
CREATE TABLE [dbo].[WXAppletUser] (
  [UserID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [EmpID] nvarchar(50) NULL,
  [OpenID] nvarchar(100) NULL,
  [NickName] nvarchar(100) NULL,
  [Phone] nvarchar(50) NULL,
  [RegTime] datetime NULL DEFAULT(getdate())
)
GO
-- Attendance shift definitions.
CREATE TABLE [dbo].[TKQTimeStand] (
  [TimeStandID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [TimeStandName] nvarchar(100) NULL DEFAULT(''),
  [isAuto] int NULL DEFAULT(0)
)
GO
-- Days of a shift (Item 1..n, three work periods each).
CREATE TABLE [dbo].[TKQTimeField] (
  [TimeFieldID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [TimeStandID] int NULL,
  [Item] int NULL DEFAULT(1),
  [FieldName] nvarchar(100) NULL DEFAULT(''),
  [FrmTime1] datetime NULL,
  [ToTime1] datetime NULL,
  [FrmTime2] datetime NULL,
  [ToTime2] datetime NULL,
  [FrmTime3] datetime NULL,
  [ToTime3] datetime NULL,
  [Enable1] bit NULL DEFAULT(1),
  [Enable2] bit NULL DEFAULT(0),
  [Enable3] bit NULL DEFAULT(0),
  [JB1] bit NULL DEFAULT(0),
  [JB2] bit NULL DEFAULT(0),
  [JB3] bit NULL DEFAULT(0),
  [Ev1] bit NULL DEFAULT(0),
  [Ev2] bit NULL DEFAULT(0),
  [Ev3] bit NULL DEFAULT(0),
  [Only2] bit NULL DEFAULT(0),
  [before1] int NULL DEFAULT(0),
  [before2] int NULL DEFAULT(0),
  [before3] int NULL DEFAULT(0),
  [After1] int NULL DEFAULT(0),
  [After2] int NULL DEFAULT(0),
  [After3] int NULL DEFAULT(0),
  [IsnotWorkDay] bit NULL DEFAULT(0),
  [AsField1] bit NULL DEFAULT(0),
  [ASJBDay] bit NULL DEFAULT(0)
)
GO
-- Shift assignments (KQObject: 1 company, 2 department, 3 job, 4 employee; ID = that object).
CREATE TABLE [dbo].[TKQTimeSystem] (
  [KQSystemID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [KQObject] int NULL DEFAULT(0),
  [DeptLevel] int NULL DEFAULT(0),
  [ID] int NULL DEFAULT(0),
  [BeginDate] datetime NULL,
  [EndDate] datetime NULL,
  [TimeStandID] int NULL,
  [IndexFirst] int NULL DEFAULT(1),
  [SPSelect] int NULL DEFAULT(0)
)
GO
-- Attendance rules (late/early/absent/overtime).
CREATE TABLE [dbo].[TKQPo] (
  [KQPoID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [PoName] nvarchar(100) NULL DEFAULT(''),
  [KQObject] int NULL DEFAULT(0),
  [ID] int NULL DEFAULT(0),
  [BeginDate] datetime NULL,
  [EndDate] datetime NULL,
  [CD_MM] int NULL DEFAULT(0),
  [JBCD_MM] int NULL DEFAULT(0),
  [JRCD_MM] int NULL DEFAULT(0),
  [EvCanCD] int NULL DEFAULT(0),
  [CDAsKG_MM] int NULL DEFAULT(0),
  [ZT_MM] int NULL DEFAULT(0),
  [JBZT_MM] int NULL DEFAULT(0),
  [JRZT_MM] int NULL DEFAULT(0),
  [EvCanZT] int NULL DEFAULT(0),
  [ZTAsKG_MM] int NULL DEFAULT(0),
  [CanKG] bit NULL DEFAULT(0),
  [JBCanKG] bit NULL DEFAULT(0),
  [JRCanKG] bit NULL DEFAULT(0),
  [NotFullAsKG] bit NULL DEFAULT(0),
  [EVCanKG] bit NULL DEFAULT(0),
  [BeforeAsJB] int NULL DEFAULT(0),
  [AfterAsJB] int NULL DEFAULT(0),
  [NotWTAsJB] int NULL DEFAULT(0),
  [HldAsJB] bit NULL DEFAULT(0),
  [EvAsJB] bit NULL DEFAULT(0),
  [HldAsWorkDay] bit NULL DEFAULT(0)
)
GO
-- Attendance rules bound to departments/jobs/employees.
CREATE TABLE [dbo].[TKQRuleBindObject] (
  [TID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [KQPoID] int NULL,
  [KQObject] int NULL DEFAULT(0),
  [ID] int NULL DEFAULT(0),
  [BeginDate] datetime NULL,
  [EndDate] datetime NULL
)
GO
-- Attendance options (one row, KQSumID=1).
CREATE TABLE [dbo].[TKQOption] (
  [KQSumID] int NOT NULL PRIMARY KEY,
  [WorkUnit] int NULL DEFAULT(0),
  [JBUnit] int NULL DEFAULT(0),
  [KGUnit] int NULL DEFAULT(0),
  [QJUnit] int NULL DEFAULT(0),
  [CCUnit] int NULL DEFAULT(0),
  [WorkFrmStand] bit NULL DEFAULT(0),
  [JBFrmStand] bit NULL DEFAULT(0),
  [Work_CDZT] bit NULL DEFAULT(0),
  [JB_CDZT] bit NULL DEFAULT(0),
  [DayofStand] bit NULL DEFAULT(0),
  [WorkIncJB] bit NULL DEFAULT(0),
  [DayofMinute] int NULL DEFAULT(480),
  [WKTDecHalf] bit NULL DEFAULT(0),
  [JBTDecHalf] bit NULL DEFAULT(0),
  [KGTDecHalf] bit NULL DEFAULT(0),
  [QJDecHalf] bit NULL DEFAULT(0),
  [CHCDecHalf] bit NULL DEFAULT(0)
)
GO
-- Leave (EvectType 0) and business trips (EvectType 1).
CREATE TABLE [dbo].[TKQEvect] (
  [GID] nvarchar(50) NOT NULL PRIMARY KEY,
  [EvectType] int NULL DEFAULT(0),
  [EmployeeID] int NULL,
  [FrmTime] datetime NULL,
  [ToTime] datetime NULL,
  [Source] nvarchar(200) NULL DEFAULT(''),
  [isAsKQ] bit NULL DEFAULT(0),
  [IsPass] int NULL DEFAULT(0),
  [PassDate] datetime NULL,
  [UserID] int NULL,
  [RegDate] datetime NULL DEFAULT(getdate())
)
GO
-- Daily attendance results (one row per employee and day).
CREATE TABLE [dbo].[TKQInfo] (
  [KQInfoID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [KQDate] datetime NULL,
  [EmployeeID] int NULL,
  [FrmTime1] datetime NULL,
  [ToTime1] datetime NULL,
  [FrmTime2] datetime NULL,
  [ToTime2] datetime NULL,
  [FrmTime3] datetime NULL,
  [ToTime3] datetime NULL,
  [CD] int NULL DEFAULT(0),
  [CDNum] int NULL DEFAULT(0),
  [ZT] int NULL DEFAULT(0),
  [ZTNum] int NULL DEFAULT(0),
  [KG] real NULL DEFAULT(0),
  [KGNum] int NULL DEFAULT(0),
  [JB] real NULL DEFAULT(0),
  [JBNum] int NULL DEFAULT(0),
  [WorkTime] real NULL DEFAULT(0),
  [RecessGID] nvarchar(50) NULL,
  [QJ] real NULL DEFAULT(0),
  [EvectGID] nvarchar(50) NULL,
  [CHC] real NULL DEFAULT(0),
  [TimeFieldID] int NULL,
  [TimeisAuto] int NULL DEFAULT(0),
  [KQSystemID] int NULL,
  [ResultType1] nvarchar(50) NULL,
  [ResultType2] nvarchar(50) NULL,
  [ResultType3] nvarchar(50) NULL,
  [WorkTime1] int NULL,
  [WorkTime2] int NULL,
  [WorkTime3] int NULL,
  [JB1] int NULL,
  [JB2] int NULL,
  [JB3] int NULL,
  [CD1] int NULL,
  [CD2] int NULL,
  [CD3] int NULL,
  [ZT1] int NULL,
  [ZT2] int NULL,
  [ZT3] int NULL,
  [KG1] int NULL,
  [KG2] int NULL,
  [KG3] int NULL,
  [CC1] int NULL,
  [CC2] int NULL,
  [CC3] int NULL,
  [QJ1] int NULL,
  [QJ2] int NULL,
  [QJ3] int NULL,
  [PoID] int NULL,
  [Modify] int NULL DEFAULT(0),
  [Note] nvarchar(500) NULL
)
GO
-- Video devices (cameras) for event snapshots (VideoType 0 Hikvision, 1 Dahua).
CREATE TABLE [dbo].[TVideo] (
  [VideoID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [VideoName] nvarchar(100) NULL DEFAULT(''),
  [VideoType] int NULL DEFAULT(0),
  [IP] nvarchar(50) NULL DEFAULT(''),
  [Port] int NULL DEFAULT(8000),
  [UserName] nvarchar(50) NULL DEFAULT(''),
  [Password] nvarchar(50) NULL DEFAULT(''),
  [Enable] bit NULL DEFAULT(1),
  [Note] nvarchar(200) NULL DEFAULT('')
)
GO
