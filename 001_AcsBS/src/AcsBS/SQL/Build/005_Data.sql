-- Seed rows needed to start: schema version, admin login, base access group, attendance options, event-type names.

-- Schema version (TCheckDB compares SQL/Update/*.sql names with it).
INSERT INTO TVersion (VersionType, Version, Note) VALUES (1, 20241020, N'AcsBS')
GO
-- Super administrator (UserID 1 = all rights); password 123456, stored as APUser.HashPassword gives it (salt + PBKDF2, Base64).
INSERT INTO TUser (UserCode, UserName, [Password], WebPower, UserPin, DefaultMapID, [Enable]) VALUES (N'admin', N'admin', N'OOlmlWsyKAPrZcRhOqZLYXKMT7N1Qvm8kShlR7BKwzZ6CyeAySzKQ6VDOLGqEQ6t', N'1', N'', 0, 1)
GO
-- Rights of the administrator: all areas and departments (0 = all).
INSERT INTO TUserDept (UserID, DeptID) VALUES (1, 0)
GO
-- Access group 1 is the system group the lists leave out.
INSERT INTO TACCESS (AccessName, UpAccessID, ACCESSNot, AcsSrting) VALUES (N'全部权限', 0, N'', N'')
GO
-- Attendance options (KQHandle reads the first row).
INSERT INTO TKQOption (KQSumID, WorkUnit, JBUnit, KGUnit, QJUnit, CCUnit, WorkFrmStand, JBFrmStand, Work_CDZT, JB_CDZT, DayofStand, WorkIncJB, DayofMinute, WKTDecHalf, JBTDecHalf, KGTDecHalf, QJDecHalf, CHCDecHalf)
VALUES (1, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 480, 0, 0, 0, 0, 0)
GO
-- Event-type names shown by the event pages, as the code numbers them (DataUnpack, BaseAcs, AcsVerificationHandle,
-- EventTypeHandle 11 in / 10 out, ESD 77 = NG); Default* keep the restore values.
INSERT INTO TEventType (EventID, [Event], DefaultEvent, FrontColor, DefaultFrontColor, IsAlarm) VALUES (0, N'无效星期', N'无效星期', N'#FF0000', N'#FF0000', 1)
INSERT INTO TEventType (EventID, [Event], DefaultEvent, FrontColor, DefaultFrontColor, IsAlarm) VALUES (1, N'非法卡', N'非法卡', N'#FF0000', N'#FF0000', 1)
INSERT INTO TEventType (EventID, [Event], DefaultEvent, FrontColor, DefaultFrontColor, IsAlarm) VALUES (2, N'无门权限', N'无门权限', N'#FF0000', N'#FF0000', 1)
INSERT INTO TEventType (EventID, [Event], DefaultEvent, FrontColor, DefaultFrontColor, IsAlarm) VALUES (3, N'无效时段', N'无效时段', N'#FF0000', N'#FF0000', 1)
INSERT INTO TEventType (EventID, [Event], DefaultEvent, FrontColor, DefaultFrontColor, IsAlarm) VALUES (4, N'非法密码', N'非法密码', N'#FF0000', N'#FF0000', 1)
INSERT INTO TEventType (EventID, [Event], DefaultEvent, FrontColor, DefaultFrontColor, IsAlarm) VALUES (5, N'远程开门', N'远程开门', N'', N'', 0)
INSERT INTO TEventType (EventID, [Event], DefaultEvent, FrontColor, DefaultFrontColor, IsAlarm) VALUES (6, N'进门反潜回', N'进门反潜回', N'#FF0000', N'#FF0000', 1)
INSERT INTO TEventType (EventID, [Event], DefaultEvent, FrontColor, DefaultFrontColor, IsAlarm) VALUES (7, N'出门反潜回', N'出门反潜回', N'#FF0000', N'#FF0000', 1)
INSERT INTO TEventType (EventID, [Event], DefaultEvent, FrontColor, DefaultFrontColor, IsAlarm) VALUES (10, N'合法出门', N'合法出门', N'', N'', 0)
INSERT INTO TEventType (EventID, [Event], DefaultEvent, FrontColor, DefaultFrontColor, IsAlarm) VALUES (11, N'合法进门', N'合法进门', N'', N'', 0)
INSERT INTO TEventType (EventID, [Event], DefaultEvent, FrontColor, DefaultFrontColor, IsAlarm) VALUES (14, N'密码开门', N'密码开门', N'', N'', 0)
INSERT INTO TEventType (EventID, [Event], DefaultEvent, FrontColor, DefaultFrontColor, IsAlarm) VALUES (16, N'无效时段', N'无效时段', N'#FF0000', N'#FF0000', 1)
INSERT INTO TEventType (EventID, [Event], DefaultEvent, FrontColor, DefaultFrontColor, IsAlarm) VALUES (34, N'无效二维码', N'无效二维码', N'#FF0000', N'#FF0000', 1)
INSERT INTO TEventType (EventID, [Event], DefaultEvent, FrontColor, DefaultFrontColor, IsAlarm) VALUES (35, N'人数已满', N'人数已满', N'#FF0000', N'#FF0000', 1)
INSERT INTO TEventType (EventID, [Event], DefaultEvent, FrontColor, DefaultFrontColor, IsAlarm) VALUES (88, N'进门次数已满', N'进门次数已满', N'#FF0000', N'#FF0000', 1)
INSERT INTO TEventType (EventID, [Event], DefaultEvent, FrontColor, DefaultFrontColor, IsAlarm) VALUES (89, N'出门次数已满', N'出门次数已满', N'#FF0000', N'#FF0000', 1)
INSERT INTO TEventType (EventID, [Event], DefaultEvent, FrontColor, DefaultFrontColor, IsAlarm) VALUES (55, N'初始权限不合法', N'初始权限不合法', N'#FF0000', N'#FF0000', 1)
INSERT INTO TEventType (EventID, [Event], DefaultEvent, FrontColor, DefaultFrontColor, IsAlarm) VALUES (76, N'门未登记', N'门未登记', N'#FF0000', N'#FF0000', 1)
INSERT INTO TEventType (EventID, [Event], DefaultEvent, FrontColor, DefaultFrontColor, IsAlarm) VALUES (77, N'静电测试不通过', N'静电测试不通过', N'#FF0000', N'#FF0000', 1)
INSERT INTO TEventType (EventID, [Event], DefaultEvent, FrontColor, DefaultFrontColor, IsAlarm) VALUES (87, N'测试次数已到', N'测试次数已到', N'', N'', 0)
INSERT INTO TEventType (EventID, [Event], DefaultEvent, FrontColor, DefaultFrontColor, IsAlarm) VALUES (105, N'卡属性不吻合', N'卡属性不吻合', N'#FF0000', N'#FF0000', 1)
INSERT INTO TEventType (EventID, [Event], DefaultEvent, FrontColor, DefaultFrontColor, IsAlarm) VALUES (107, N'卡年龄属性不吻合', N'卡年龄属性不吻合', N'#FF0000', N'#FF0000', 1)
GO
