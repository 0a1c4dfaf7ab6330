-- QuameNex database: tables (access control, face devices, people and visitors, system, patrol, meetings, elevator, parking, legacy 683), views, stored procedures, seed rows.

-- Access control
CREATE TABLE AreaList (AreaID int IDENTITY(1,1) NOT NULL PRIMARY KEY, AreaName nvarchar(100), AreaParentID int DEFAULT 0, ServerLocalIp nvarchar(50), ServerInternetIp nvarchar(50), ServerInternetPort int,
  AreaAddress nvarchar(200), AreaContacts nvarchar(50), AreaPhone nvarchar(50), NodeType int, Ids int, AreaParentName nvarchar(100))
GO
CREATE TABLE DeviceList (DeviceID int IDENTITY(1,1) NOT NULL PRIMARY KEY, DeviceName nvarchar(100), DeviceSerialNumber nvarchar(50), DeviceIP nvarchar(50), DeviceMac nvarchar(50), DeviceVersion nvarchar(50),
  AreaID int, DoorType int, LockCount int, UserInCount int, PermServiceCtrlFuncEnable int,
  AdjustClockMode int DEFAULT 0, AlarmDamageEn int DEFAULT 0, AntiPassEnableDLSX int DEFAULT 0, AntiPassbackEnable int DEFAULT 0, AntiPassbackMethod int DEFAULT 0,
  ArmingBtnLongPressSec int DEFAULT 0, ArmingEnable int DEFAULT 0, ArmingHintInterval int DEFAULT 0, ArmingPermOpenDoor int DEFAULT 0, AutoArmingEnable int DEFAULT 0,
  AutoArmingInterval int DEFAULT 0, CheckLockTab int DEFAULT 0, DamageBeepFunc int DEFAULT 0, DisableAllBtn int DEFAULT 0, DisableAllReaderInput int DEFAULT 0,
  DisableAllUserInput int DEFAULT 0, DisableSensorInput int DEFAULT 0, EleInMaxSec int DEFAULT 0, EleLinkEnable int DEFAULT 0, ElecMotorDoorMode int DEFAULT 0,
  GateModeEnable int DEFAULT 0, GlobalPermServerEnable int DEFAULT 0, HardMutualLockEn int DEFAULT 0, InvalidCardInterval int DEFAULT 0, InvalidCardMaxCnt int DEFAULT 0,
  IsPinOnly int DEFAULT 0, LineStateEnable int DEFAULT 0, MultiAntiPassEnable int DEFAULT 0, Net3GEnable int DEFAULT 0, NtpAdjustInterval int DEFAULT 0, NtpServerDomain nvarchar(100),
  NtpServerIP nvarchar(100), PrinterEnable int DEFAULT 0, RS485Port1Type int DEFAULT 0, RS485Port2Type int DEFAULT 0, RS485Port3Type int DEFAULT 0, ReportUserOutputSta int DEFAULT 0,
  SMSPermEnable int DEFAULT 0, SMSValidDura int DEFAULT 0, SensorBtnToUserInEnable int DEFAULT 0, SpecialD4Enable int DEFAULT 0, SpecialWiganOpenDoorFlag int DEFAULT 0,
  UserIn10ValidState int DEFAULT 0, UserIn11ValidState int DEFAULT 0, UserIn12ValidState int DEFAULT 0, UserIn13ValidState int DEFAULT 0, UserIn14ValidState int DEFAULT 0,
  UserIn15ValidState int DEFAULT 0, UserIn16ValidState int DEFAULT 0, UserIn1ValidState int DEFAULT 0, UserIn2ValidState int DEFAULT 0, UserIn3ValidState int DEFAULT 0,
  UserIn4ValidState int DEFAULT 0, UserIn5ValidState int DEFAULT 0, UserIn6ValidState int DEFAULT 0, UserIn7ValidState int DEFAULT 0, UserIn8ValidState int DEFAULT 0,
  UserIn9ValidState int DEFAULT 0, Voice485RepeatReportFlag int DEFAULT 0, VoiceMode int DEFAULT 0, VoiceSpecial int DEFAULT 0, WeigendDynCode int DEFAULT 0,
  humanCtrlNumber int DEFAULT 0, humanCtrlRate int DEFAULT 0, specArmingEnterTime int DEFAULT 0)
GO
CREATE TABLE DoorList (DoorID int IDENTITY(1,1) NOT NULL PRIMARY KEY, DeviceID int, DoorNo int, DoorName nvarchar(100), DoorCode nvarchar(50), DoorType int, LockType int,
  OpenPwd nvarchar(20), OpenPWD1 nvarchar(20), OpenPWD2 nvarchar(20), OpenPWD3 nvarchar(20), OpenPWD4 nvarchar(20), DuressPwd nvarchar(20), DriveTime int, DoorSensorDelay int, DefenseEnable bit,
  D1DynCodeEnable bit, DynCodeValidSec int, DynCodeType int, NoRemoteTime1 nvarchar(20), NoRemoteTime2 nvarchar(20), NoRemoteTime3 nvarchar(20), NoRemoteTime4 nvarchar(20),
  EnablenoRemote bit, EnableOpenTime bit, EnableCloseTime bit, ArmingCount int, ArmingIntervalSec int, ArmingByUserInID int, ArmingByUserInDelay int, BtnArmingDelay int,
  BtnRtConfirmEnable int, BtnValidSec int, MultiCardIntervalSec int, EnterTimeoutMin int, FirstCardNum int, DoorTimeoutSec int, ISJKSecond int, AntiPassHandle int, SenLevel int,
  RS485Addr int, RS485VoiceAddr int, ForceOpenSec int, DoorOpenWarnSec int, humanCtrlDoorFunc int, doorHumanCardVerify int, ISReqConfirm bit,
  VideoIP1 nvarchar(50), VideoIPChannel1 int, VideoIP2 nvarchar(50), VideoIPChannel2 int, VideoMode int, FaceIP nvarchar(50), FacePort int, FingerIP nvarchar(50),
  GateInOut int, IsFirstDoor bit, XFlag nvarchar(20), CheckFlag bit, AttendanceIO int, ModifyBy int, ModifyDate datetime)
GO
CREATE TABLE DoorList_Time (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, DoorID int, Category int, SortOrder int, TimeStart nvarchar(20), TimeEnd nvarchar(20))
GO
CREATE TABLE DoorTimeZone (TimeZoneID int IDENTITY(1,1) NOT NULL PRIMARY KEY, DoorID int, WeekDay int, TimeZoneStart nvarchar(20), TimeZoneEnd nvarchar(20), DoorOption int)
GO
CREATE TABLE DoorMutualLock (LockID int IDENTITY(1,1) NOT NULL PRIMARY KEY, DeviceID int, DoorNo int,
  Door1 bit, Door2 bit, Door3 bit, Door4 bit, Door5 bit, Door6 bit, Door7 bit, Door8 bit)
GO
CREATE TABLE DeviceEventLinkage (EventLinkageID int IDENTITY(1,1) NOT NULL PRIMARY KEY, DeviceID int, DoorNo int, InputEvent int, InputAddr int, OutputEvent int, OutputAddr int,
  ExportTime int, GenRecord bit, ClosingState int)
GO
CREATE TABLE DevicePortList (DevicePortID int IDENTITY(1,1) NOT NULL PRIMARY KEY, DeviceSerialNumber nvarchar(50), PortNo int, InEnable bit, InFunctionID int, InValidState int,
  OutEnable bit, OutFunctionID int)
GO
CREATE TABLE DeviceTask (TaskID int IDENTITY(1,1) NOT NULL PRIMARY KEY, DeviceID int, DeviceSerialNumber nvarchar(50), TaskCommand nvarchar(100), TaskName nvarchar(200),
  ActionType bit, TaskStatus int, TaskSetTime nvarchar(30), TaskContents nvarchar(max))
GO
CREATE TABLE VideoTasks (SortNo int, DeviceRecNo int)
GO
CREATE TABLE DeviceRecordS (RecordID int IDENTITY(1,1) NOT NULL PRIMARY KEY, DeviceSerialNumber nvarchar(50), DeviceRecNo int, DoorNo int, CardID nvarchar(50), EmpID int,
  EmpName nvarchar(100), DptName nvarchar(100), RecordTime nvarchar(30), EventType int, EventName nvarchar(100), RecordType int, FunctionType int, IoType int,
  OperatorName nvarchar(50), OperatorState nvarchar(50), OperatorTime nvarchar(30), OperatorIP nvarchar(50), OpenDoorReason nvarchar(200),
  PName1 nvarchar(200), PName2 nvarchar(200), VName1 nvarchar(200), VName2 nvarchar(200), Temperature nvarchar(20), TemperatureState bit)
GO
CREATE TABLE DeviceRecordH (RecordID int IDENTITY(1,1) NOT NULL PRIMARY KEY, DeviceSerialNumber nvarchar(50), DeviceRecNo int, DoorNo int, CardID nvarchar(50), EmpID int,
  EmpName nvarchar(100), DptName nvarchar(100), RecordTime nvarchar(30), EventType int, EventName nvarchar(100), RecordType int, FunctionType int, IoType int,
  OperatorName nvarchar(50), OperatorState nvarchar(50), OperatorTime nvarchar(30), OperatorIP nvarchar(50), OpenDoorReason nvarchar(200),
  PName1 nvarchar(200), PName2 nvarchar(200), VName1 nvarchar(200), VName2 nvarchar(200), Temperature nvarchar(20), TemperatureState bit)
GO
CREATE TABLE DeviceScanningList (DeviceID int NOT NULL PRIMARY KEY, DeviceName nvarchar(100), DeviceSerialNumber nvarchar(50), DeviceIP nvarchar(50), DeviceMac nvarchar(50), DeviceVersion nvarchar(50))
GO
CREATE TABLE DeviceUpgradeFile (FileID int IDENTITY(1,1) NOT NULL PRIMARY KEY, [FileName] nvarchar(200))
GO
CREATE TABLE DeviceCompetenceList (DeviceID int, CompetenceGroupID int)
GO
CREATE TABLE ARResults (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, Remark nvarchar(200))
GO
CREATE TABLE ChestRecords (ChestID int IDENTITY(1,1) NOT NULL PRIMARY KEY, DeviceSerialNumber nvarchar(50), DoorNo int, INTime nvarchar(30), OutTime nvarchar(30), [TimeOut] nvarchar(30),
  DealStatus nvarchar(50), IsEnd bit)
GO
CREATE TABLE CompetenceGroup (CompetenceGroupID int IDENTITY(1,1) NOT NULL PRIMARY KEY, CompetenceGroupCode int, CompetenceGroupName nvarchar(200), Remark nvarchar(200))
GO
CREATE TABLE CompetenceGroupD (CompetenceGroupDID int IDENTITY(1,1) NOT NULL PRIMARY KEY, CompetenceGroupDName nvarchar(200), IsHidden int DEFAULT 0, IsVisitors int DEFAULT 0,
  Remark nvarchar(200), CompetenceGroupID int, VisitorsPermID int)
GO
CREATE TABLE CompetenceListD (CompetenceListDID int IDENTITY(1,1) NOT NULL PRIMARY KEY, CompetenceGroupDID int, CompetenceGroupID int, DeviceID int)
GO
CREATE TABLE CompetenceList (CompetenceListID int IDENTITY(1,1) NOT NULL PRIMARY KEY, CompetenceGroupID int, ObjectID int DEFAULT 0, Category int DEFAULT 0, DeviceID int, ValidDoorNo int,
  VerifyMode int, VerifyPasswd int, WeekID int, HolidayID int, GroupID int, SameGroup bit, GroupMethod1 int, GroupMethod2 int, GroupMethod3 int, GroupMethodOffDuty nvarchar(50),
  OfflineOpenModeEnable int, RemoteConfirmSms bit, RemoteConfirmNetwork bit, RequestConfirm bit, PermChild1 nvarchar(50), PermChild2 nvarchar(50), PermChild3 nvarchar(50),
  PermChild4 nvarchar(50), PermChild5 nvarchar(50), PermChild6 nvarchar(50), PermServiceCtrl int)
GO
CREATE TABLE CompetenceListAuthority (Id int IDENTITY(1,1) NOT NULL PRIMARY KEY, ObjectID int, DeviceID int, ValidDoorNo int, VerifyMode int, VerifyPasswd int, WeekID int, HolidayID int,
  GroupID int, SameGroup bit, GroupMethod1 int, GroupMethod2 int, GroupMethod3 int, GroupMethodOffDuty nvarchar(50), OfflineOpenModeEnable int, RemoteConfirmSms bit,
  RemoteConfirmNetwork bit, PermChild1 nvarchar(50), PermChild2 nvarchar(50), PermChild3 nvarchar(50), PermChild4 nvarchar(50), PermChild5 nvarchar(50), PermChild6 nvarchar(50),
  PermServiceCtrl int, CreateBy int, CreateDate datetime DEFAULT(getdate()))
GO
CREATE TABLE CompetenceListAuthorityGroup (Id int IDENTITY(1,1) NOT NULL PRIMARY KEY, Name nvarchar(200), IsSingleDoor bit DEFAULT 0, ParentId int DEFAULT 0)
GO
CREATE TABLE CompetenceListAuthorityEmployee (Id int IDENTITY(1,1) NOT NULL PRIMARY KEY, EmployeeId int, CardNo nvarchar(50), UserState int DEFAULT 0, Arming int, ValidTimes int,
  ValidPeriodStart nvarchar(30), ValidPeriodEnd nvarchar(30), OpenDoorTime int, IsDownload int, CreateBy int, CreateDate datetime)
GO
CREATE TABLE CompetenceListAuthorityRight (Id nvarchar(50) NOT NULL PRIMARY KEY, EmployeeRightId int, PermID int, CompetenceListAuthorityGroupId int)
GO
CREATE TABLE CompetenceListAuthorityLog (Id int IDENTITY(1,1) NOT NULL PRIMARY KEY, Content nvarchar(max), CreateBy int, CreateDate datetime)
GO
CREATE TABLE CompetenceGroupD_TK (CompetenceGroupDID int, TKCompetenceGroupID int)
GO
CREATE TABLE EmpCompetenceList (EmpCompetenceID int IDENTITY(1,1) NOT NULL PRIMARY KEY, EmployeeID int, CompetenceGroupDID int, CardNo nvarchar(50), PassWord nvarchar(20),
  DuressPwd nvarchar(20), UserState int DEFAULT 0, Arming int, ValidTimes int, ValidPeriodStart nvarchar(30), ValidPeriodEnd nvarchar(30), OpenDoorTime int,
  Category int DEFAULT 0, PresonPrmID int, IsDownload bit)
GO
CREATE TABLE VisitorCompetenceList (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, EmployeeID int, CompetenceGroupDID int, CardNo nvarchar(50), PassWord nvarchar(20), UserState int DEFAULT 0,
  Arming int, ValidTimes nvarchar(20), ValidPeriodEnd nvarchar(30), OpenDoorTime nvarchar(20))
GO
CREATE TABLE Visitor_PublicPermDevPermRelation (CompetenceGroupDId int, CompetenceListAuthorityGroupId int)
GO
CREATE TABLE Visitor_OtherDoors (VisitorID int, DoorID int)
GO
CREATE TABLE [Week] (WeekID int IDENTITY(1,1) NOT NULL PRIMARY KEY, WeekCode int, WeekName nvarchar(100), IsDefault bit DEFAULT 0, Remark nvarchar(200))
GO
CREATE TABLE WeekList (WeekListID int IDENTITY(1,1) NOT NULL PRIMARY KEY, WeekID int, WeekDay int, StartTime nvarchar(20), EndTime nvarchar(20))
GO
CREATE TABLE Holiday (HolidayID int IDENTITY(1,1) NOT NULL PRIMARY KEY, HolidayCode int, HolidayName nvarchar(100), IsDefault bit DEFAULT 0, Remark nvarchar(200))
GO
CREATE TABLE HolidayList (HolidayListID int IDENTITY(1,1) NOT NULL PRIMARY KEY, HolidayID int, HolidayDate nvarchar(20), StartTime nvarchar(20), EndTime nvarchar(20), IsLoop bit)
GO
CREATE TABLE AntiPassback (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, GroupID int, DeviceID int, ReaderID int, Direction nvarchar(20), CreateBy int, CreateDate datetime)
GO
CREATE TABLE AntiPassArea (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, GroupID int, GroupLinkID nvarchar(50), GroupLevel int)
GO
CREATE TABLE AlarmByPass (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, DeviceID int, DoorID int, EventType nvarchar(20), ByPass int)
GO
CREATE TABLE TimeInterval (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, DeviceID int, DoorNo int, Category int, SortOrder int, TimeStart nvarchar(20), TimeEnd nvarchar(20),
  CreateBy int, CreateDate datetime)
GO
CREATE TABLE InnerDev (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, DeviceID int, InnerIndex int, Name nvarchar(100))
GO
CREATE TABLE ActionPath (PathID int IDENTITY(1,1) NOT NULL PRIMARY KEY, DoorID int)
GO
CREATE TABLE EmpActPath (EmpID int, IsTemp int DEFAULT 0, IsInValid int DEFAULT 0, OpenPaths nvarchar(200))
GO
CREATE TABLE StayAreas (AreaID int IDENTITY(1,1) NOT NULL PRIMARY KEY, AreaNo nvarchar(50), AreaName nvarchar(100), Remark nvarchar(200))
GO
CREATE TABLE StayDoors (AreaID int, DoorID int, IOFlag int)
GO
CREATE TABLE StayIORecord (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, AreaID int, EmpID int, CardID nvarchar(50), InDoorID int, INTime datetime, OutDoorID int, OutTime datetime)
GO
CREATE TABLE EmpDutyDay (DutyID int IDENTITY(1,1) NOT NULL PRIMARY KEY, Empid int, Doorid int, StartDate nvarchar(30), EndDate nvarchar(30), CardID nvarchar(50), CardNum nvarchar(50), SN nvarchar(50))
GO
CREATE TABLE EmpIOData (IOID int IDENTITY(1,1) NOT NULL PRIMARY KEY, EmpID int, CardID nvarchar(50), IOFlag int, INTime datetime, OUTTime datetime, INCount int, OutCount int)
GO
CREATE TABLE IgnoreDoors (OperatorId int, DoorId int)
GO
CREATE TABLE AttenceHoliday (Id int NOT NULL PRIMARY KEY, HolidayDate char(10))
GO
CREATE TABLE AskForLeave (Id int IDENTITY(1,1) NOT NULL PRIMARY KEY, EmpNo nvarchar(50), StartTime datetime, EndTime datetime)
GO
CREATE TABLE FP1Device (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, DevIP nvarchar(50), AreaCode int, MacID nvarchar(50))
GO
CREATE TABLE FP1UserList (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, DevID int, UserID int)
GO
CREATE TABLE OpenDoorReason (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, SysUserId int, Reason nvarchar(200))
GO
CREATE TABLE RollCallArea (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, Name nvarchar(100))
GO
CREATE TABLE EmergeGroup (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, Name nvarchar(100))
GO
CREATE TABLE ExtraHour (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, EmpID int, [Date] datetime, StartTime nvarchar(20), EndTime nvarchar(20))
GO
CREATE TABLE BlackList (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, ObjectId nvarchar(50), CardID nvarchar(50), Remark nvarchar(200), CreateBy int, CreateDate datetime)
GO
CREATE TABLE LockStatusPort (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, DoorNo int, PortAddr int)
GO
CREATE TABLE ZD_UpdateStatus (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, Updatekey nvarchar(50), empno nvarchar(50), CardID nvarchar(50), [Status] int)
GO

-- Face and finger devices
CREATE TABLE QuameNex_FaceDevList (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, DevIP nvarchar(50), DevName nvarchar(100), DevType nvarchar(20), CommunicatePwd nvarchar(50),
  HQDevId int, NetMask nvarchar(50), NetGate nvarchar(50))
GO
CREATE TABLE QuameNex_FaceTask (TaskID int IDENTITY(1,1) NOT NULL PRIMARY KEY, TaskCommand nvarchar(100), TaskName nvarchar(200), FaceIP nvarchar(50), FacePort int, MsgID int,
  TaskStatus int, TaskSetTime nvarchar(30), TaskContents nvarchar(max), RunCount int, RunTime nvarchar(30), TaskResult nvarchar(max), EmpName nvarchar(100), CardID nvarchar(50), EmpID int)
GO
CREATE TABLE QuameNex_FaceRecMsg (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, TaskID int, EmpID int, RecMsg nvarchar(max), RecTime nvarchar(30), IsSuccess bit, ErrorMessage nvarchar(max))
GO
CREATE TABLE QuameNex_FingerInfo (UserID int NOT NULL PRIMARY KEY, EmpID int, DevID int,
  LeftCode1 nvarchar(max) DEFAULT '', LeftCode2 nvarchar(max) DEFAULT '', LeftCode3 nvarchar(max) DEFAULT '', LeftCode4 nvarchar(max) DEFAULT '', LeftCode5 nvarchar(max) DEFAULT '',
  RightCode1 nvarchar(max) DEFAULT '', RightCode2 nvarchar(max) DEFAULT '', RightCode3 nvarchar(max) DEFAULT '', RightCode4 nvarchar(max) DEFAULT '', RightCode5 nvarchar(max) DEFAULT '',
  Left1IsForce int DEFAULT 0, Left2IsForce int DEFAULT 0, Left3IsForce int DEFAULT 0, Left4IsForce int DEFAULT 0, Left5IsForce int DEFAULT 0,
  Right1IsForce int DEFAULT 0, Right2IsForce int DEFAULT 0, Right3IsForce int DEFAULT 0, Right4IsForce int DEFAULT 0, Right5IsForce int DEFAULT 0)
GO
CREATE TABLE QuameNex_FingerInfo_ZhiAn (EmpID int NOT NULL PRIMARY KEY,
  LeftCode1 nvarchar(max), LeftCode2 nvarchar(max), LeftCode3 nvarchar(max), LeftCode4 nvarchar(max), LeftCode5 nvarchar(max),
  RightCode1 nvarchar(max), RightCode2 nvarchar(max), RightCode3 nvarchar(max), RightCode4 nvarchar(max), RightCode5 nvarchar(max),
  Column2_LeftCode1 nvarchar(max), Column2_LeftCode2 nvarchar(max), Column2_LeftCode3 nvarchar(max), Column2_LeftCode4 nvarchar(max), Column2_LeftCode5 nvarchar(max),
  Column2_RightCode1 nvarchar(max), Column2_RightCode2 nvarchar(max), Column2_RightCode3 nvarchar(max), Column2_RightCode4 nvarchar(max), Column2_RightCode5 nvarchar(max),
  Left1IsForce bit DEFAULT 0, Left2IsForce bit DEFAULT 0, Left3IsForce bit DEFAULT 0, Left4IsForce bit DEFAULT 0, Left5IsForce bit DEFAULT 0,
  Right1IsForce bit DEFAULT 0, Right2IsForce bit DEFAULT 0, Right3IsForce bit DEFAULT 0, Right4IsForce bit DEFAULT 0, Right5IsForce bit DEFAULT 0, FaceUserPwd nvarchar(50))
GO
CREATE TABLE FaceEmpImageTask (TaskID int IDENTITY(1,1) NOT NULL PRIMARY KEY, EmpID int, EmpType int, SourceFaceIP nvarchar(50), TaskStatus int, TaskRemark nvarchar(max), RunTime datetime)
GO
CREATE TABLE LinuxFaceDeleteTask (Id int IDENTITY(1,1) NOT NULL PRIMARY KEY, FaceIP nvarchar(50), EmpID int, LastDeleteTime nvarchar(30), LastError nvarchar(max))
GO
CREATE TABLE FaceDevAuthenticateLog (Id int IDENTITY(1,1) NOT NULL PRIMARY KEY, recordId nvarchar(50), [user_name] nvarchar(100), user_sex nvarchar(10), [user_id] nvarchar(50),
  user_nation nvarchar(50), user_birth nvarchar(30), validity_time nvarchar(50), user_address nvarchar(200), verity_type nvarchar(20), verity_result nvarchar(20), verity_time nvarchar(30),
  user_photo nvarchar(max), verity_photo nvarchar(max), deviceName nvarchar(100), doorName nvarchar(100))
GO
CREATE TABLE FaceDevAreas (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, Name nvarchar(100), PID int, TreeLevel int)
GO
CREATE TABLE FaceDevAdvSchedule (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, Name nvarchar(100), StartDate nvarchar(30), EndDate nvarchar(30), ContentType int, [Text] nvarchar(max), [Image] nvarchar(max))
GO

-- People, cards, visitors
CREATE TABLE Employee (EmpID int IDENTITY(1,1) NOT NULL PRIMARY KEY, EmpNo nvarchar(50), EmpName nvarchar(100), DptID int, DptName nvarchar(100),
  CardID nvarchar(50), CardID2 nvarchar(50), CardID3 nvarchar(50), CardID4 nvarchar(50), CardNo nvarchar(50), CardType int, IDCode nvarchar(50), Pwd nvarchar(20), DuressPwd nvarchar(20),
  UserNo int, IsCheck bit DEFAULT 0, AntiPassEnable bit DEFAULT 0, FaceFeature nvarchar(max), MaskFaceFeature nvarchar(max), FP3UserId int, FaceUserType int DEFAULT 0,
  IsTerminated bit DEFAULT 0, TerminateDate datetime, IsOutSource int, Sex nvarchar(10), IDCard nvarchar(50), NationName nvarchar(50), BirthDay nvarchar(30), Address nvarchar(200),
  Phone nvarchar(50), Photo varbinary(max), Photo1 varbinary(max), WorkComp nvarchar(100), WorkPos nvarchar(100), CarNo nvarchar(50),
  IsDoor bit, IsPark bit, IsPatrol bit, IsTK bit, IsVisitors bit, IsShortTerm bit, Remark nvarchar(500))
GO
CREATE TABLE Department (DptID int IDENTITY(1,1) NOT NULL PRIMARY KEY, DptNo nvarchar(50), DptName nvarchar(100), DptParntID int DEFAULT 0, DptParntNo nvarchar(50),
  DptParntName nvarchar(100), DptMngr nvarchar(50), DptPhone nvarchar(50), LimitCount int DEFAULT 0, CompetenceGroupDID int DEFAULT 0, dgmid int, PermPeriod nvarchar(30), PermType int DEFAULT 0)
GO
CREATE TABLE Employee_History (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, EmpID int, EmpNo nvarchar(50), EmpName nvarchar(100), DptID int, DptName nvarchar(100),
  CardID nvarchar(50), CardID2 nvarchar(50), CardID3 nvarchar(50), CardID4 nvarchar(50), UpdateType int, UpdateTime datetime)
GO
CREATE TABLE ADOUMapping (objectGUID nvarchar(64) NOT NULL, DepartmentID int)
GO
CREATE TABLE Cardlist (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, CardID nvarchar(50), CardNo nvarchar(50), CardType int DEFAULT 0, IsSend bit DEFAULT 0, IsLoss bit DEFAULT 0,
  IsDmg bit DEFAULT 0, ISAccess bit DEFAULT 0, IsTKSended bit DEFAULT 0, LockDate nvarchar(30), UnlockDate nvarchar(30))
GO
CREATE TABLE AllocateGrd (EmpID int, CardID nvarchar(50), CardFlag int, CardOld nvarchar(50), dgmID int)
GO
CREATE TABLE DGDetail (dgmID int, CtrlID int)
GO
CREATE TABLE T_Employee (EmpID int IDENTITY(1,1) NOT NULL PRIMARY KEY, EmpNo nvarchar(50), EmpName nvarchar(100), Sex nvarchar(10), Pnum int, CardType nvarchar(50), IDCard nvarchar(50),
  Phone nvarchar(50), Photo varbinary(max), USBPhoto varbinary(max), CardID nvarchar(50), CardNo nvarchar(50), CarNo nvarchar(50), DptName nvarchar(100), Remarks nvarchar(500),
  Carriedby nvarchar(200), Workaddr nvarchar(200), UG_Phone nvarchar(50), AccessDepartment nvarchar(100), AccessPerson nvarchar(100), EnterDate datetime DEFAULT(getdate()),
  ReturnDate datetime, EndTime datetime, CompetenceGroupId int, CompetenceGroupName nvarchar(200), CompetenceGroupType int)
GO
CREATE TABLE VisitorSynchronize (VisitorID int IDENTITY(1,1) NOT NULL PRIMARY KEY, CardID nvarchar(50), SynchronizeType nvarchar(20), ISSynchronizeDT bit DEFAULT 0,
  ISSynchronizeDoor bit DEFAULT 0, PDTime nvarchar(30), createTime datetime, dgmID int)
GO
CREATE TABLE VisitorTypes (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, Name nvarchar(100), IsDefault bit DEFAULT 0)
GO
CREATE TABLE QuameNex_VisitorReservation (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, EmpID nvarchar(50), EmpName nvarchar(100), Sex nvarchar(10), IDCard nvarchar(50), Workaddr nvarchar(200),
  Phone nvarchar(50), DptName nvarchar(100), Remarks nvarchar(500), CarNo nvarchar(50), EndTime nvarchar(30), Pnum int, Carriedby nvarchar(200), AccessDepartment nvarchar(100),
  AccessPerson nvarchar(100), AccessPhone nvarchar(50), AccessTel nvarchar(50), AccessAddr nvarchar(200), ReservationTime nvarchar(30), ReservationUser nvarchar(100), CardType nvarchar(50),
  IsComing int DEFAULT 0)
GO
CREATE TABLE QuameNex_VisitorReservationWeiXin (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, EmpID nvarchar(50), EmpName nvarchar(100), Phone nvarchar(50), IDCard nvarchar(50),
  ReservationTime nvarchar(30), IsComing int DEFAULT 0)
GO
CREATE TABLE Visitor_IDCardSign (IDCard nvarchar(50), Name nvarchar(100), SignTime nvarchar(30))
GO
CREATE TABLE Employee_OAuth (Id nvarchar(50) NOT NULL PRIMARY KEY, EmpID int, WeXinOAuth nvarchar(100), Audit int)
GO
CREATE TABLE PhoneRecord (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, EmpID int, Phone nvarchar(50), CreateDate nvarchar(30))
GO

-- System, menus, dictionaries, options
CREATE TABLE Sys_Users (KeyId int IDENTITY(1,1) NOT NULL PRIMARY KEY, UserName nvarchar(50), Password nvarchar(100), PassSalt nvarchar(50), Email nvarchar(100), IsAdmin bit DEFAULT 0,
  IsDisabled bit DEFAULT 0, TrueName nvarchar(50), DepartmentId int, Mobile nvarchar(50), QQ nvarchar(50), Remark nvarchar(200), AddTime datetime DEFAULT(getdate()),
  MenusJson nvarchar(max), ConfigJson nvarchar(max), UserOperatorID int DEFAULT 0, AllowLockCount int DEFAULT 0, FGPhoto varbinary(max), UserCardID nvarchar(50))
GO
CREATE TABLE Sys_UserRoles (KeyId int IDENTITY(1,1) NOT NULL PRIMARY KEY, UserID int, RoleID int)
GO
CREATE TABLE Sys_Roles (KeyId int IDENTITY(1,1) NOT NULL PRIMARY KEY, RoleOperatorID int DEFAULT 0, RoleName nvarchar(50), IsDefault int DEFAULT 0, Remark nvarchar(200), Sortnum int)
GO
CREATE TABLE Sys_Roles_Area (KeyId int IDENTITY(1,1) NOT NULL PRIMARY KEY, RoleID int, AreaID int)
GO
CREATE TABLE Sys_Roles_Map (KeyId int IDENTITY(1,1) NOT NULL PRIMARY KEY, RoleID int, MapID int)
GO
CREATE TABLE Sys_Roles_Departments (KeyId int IDENTITY(1,1) NOT NULL PRIMARY KEY, RoleID int, DepID int)
GO
CREATE TABLE Sys_Users_Departments (KeyId int IDENTITY(1,1) NOT NULL PRIMARY KEY, UserID int, DepID int)
GO
CREATE TABLE Sys_Roles_Monitor (KeyId int IDENTITY(1,1) NOT NULL PRIMARY KEY, RoleID int, BatchRemoteDoor int, RequestDoor int, RemoteConfirmationDoor int, MapFunction int, IsMonitor int)
GO
CREATE TABLE Sys_Buttons (KeyId int IDENTITY(1,1) NOT NULL PRIMARY KEY, ButtonText nvarchar(50), ButtonTag nvarchar(50), Sortnum int, IconCls nvarchar(50), Remark nvarchar(200))
GO
CREATE TABLE Sys_NavButtons (KeyId int IDENTITY(1,1) NOT NULL PRIMARY KEY, NavID int, ButtonID int, Sortnum int)
GO
CREATE TABLE Sys_UserNavBtns (KeyId int IDENTITY(1,1) NOT NULL PRIMARY KEY, UserID int, NavID int, BtnID int)
GO
CREATE TABLE Sys_RoleNavBtns (KeyId int IDENTITY(1,1) NOT NULL PRIMARY KEY, RoleID int, NavID int, BtnID int)
GO
CREATE TABLE Sys_Navigations (KeyId int IDENTITY(1,1) NOT NULL PRIMARY KEY, NavTitle nvarchar(50), NavTag nvarchar(50), Linkurl nvarchar(200), Sortnum int, iconCls nvarchar(50),
  IsVisible bit DEFAULT 1, ParentID int DEFAULT 0)
GO
CREATE TABLE Sys_DicCategory (KeyId int IDENTITY(1,1) NOT NULL PRIMARY KEY, Code nvarchar(50), Title nvarchar(100), Sortnum int, Remark nvarchar(200))
GO
CREATE TABLE Sys_Dics (KeyId int IDENTITY(1,1) NOT NULL PRIMARY KEY, CategoryId int, Code nvarchar(50), Title nvarchar(100), Value nvarchar(200), Sortnum int, [Status] int DEFAULT 1,
  ParentId int DEFAULT 0, Remark nvarchar(200))
GO
CREATE TABLE Sys_Dics_en (KeyId int IDENTITY(1,1) NOT NULL PRIMARY KEY, CategoryId int, Code nvarchar(50), Title nvarchar(100), Value nvarchar(200), Sortnum int, [Status] int DEFAULT 1,
  ParentId int DEFAULT 0, Remark nvarchar(200))
GO
CREATE TABLE Sys_Logs (KeyId int IDENTITY(1,1) NOT NULL PRIMARY KEY, UserId int, BusinessName nvarchar(200), OperationType int, OperationTime datetime DEFAULT(getdate()),
  OperationIp nvarchar(50), PrimaryKey nvarchar(100), TableName nvarchar(100), SqlText nvarchar(max), Remark nvarchar(max))
GO
CREATE TABLE Sys_LogDetails (KeyId int IDENTITY(1,1) NOT NULL PRIMARY KEY, LogId int, FieldName nvarchar(100), FieldText nvarchar(100), OldValue nvarchar(max), NewValue nvarchar(max), Remark nvarchar(200))
GO
CREATE TABLE Sys_PhoneDoors (id int IDENTITY(1,1) NOT NULL PRIMARY KEY, phonenum nvarchar(50), DoorID int)
GO
CREATE TABLE Options (f_option nvarchar(100) NOT NULL PRIMARY KEY, f_Value nvarchar(max))
GO
CREATE TABLE QuameNex_MenuGroup (KeyId int IDENTITY(1,1) NOT NULL PRIMARY KEY, MenuGroupName nvarchar(100), MenuGroupEName nvarchar(100), SortNum int, [Status] int DEFAULT 1)
GO
CREATE TABLE QuameNex_MenuList (KeyId int IDENTITY(1,1) NOT NULL PRIMARY KEY, GroupID int, MenuName nvarchar(100), MenuEName nvarchar(100), SortNum int, [Status] int DEFAULT 1)
GO
CREATE TABLE QuameNex_Buttons (KeyId int IDENTITY(1,1) NOT NULL PRIMARY KEY, ButtonName nvarchar(100), ButtonEName nvarchar(100))
GO
CREATE TABLE QuameNex_MenuButtons (KeyId int IDENTITY(1,1) NOT NULL PRIMARY KEY, MenuId int, ButtonId int)
GO
CREATE TABLE QuameNex_MenuGrant (KeyId int IDENTITY(1,1) NOT NULL PRIMARY KEY, RoleID int, GroupID int, MenuID int, ButtonID int)
GO
CREATE TABLE QuameNex_AlarmSets (AlarmID int NOT NULL PRIMARY KEY, Color nvarchar(20), Sound nvarchar(200), Guidance nvarchar(500), [Level] int)
GO
CREATE TABLE EmapTreeCai (MapID int IDENTITY(1,1) NOT NULL PRIMARY KEY, Mapno int, Mapname nvarchar(100), Mapbackfile nvarchar(200), MapparentID int DEFAULT 0, Mapparentname nvarchar(100), SortNum int)
GO
CREATE TABLE EmapDeviceCai (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, m_iNo_map int, name nvarchar(100), m_iType int, m_iX int, m_iY int)
GO
CREATE TABLE WarnInfo (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, WarnTime nvarchar(30), Content nvarchar(500))
GO
CREATE TABLE Vlogs (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, LogTime nvarchar(30), Content nvarchar(500))
GO
CREATE TABLE Print_Template (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, Name nvarchar(100), Content nvarchar(max))
GO
CREATE TABLE Print_ItemList (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, TemplateID int, Name nvarchar(100), Content nvarchar(max))
GO

-- Patrol
CREATE TABLE XLineName (LineID int NOT NULL PRIMARY KEY, LineName nvarchar(100), FirstName nvarchar(100), PointTeen int, AllTime int)
GO
CREATE TABLE XLinePoint (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, LineID int, LineName nvarchar(100), PointName nvarchar(100), PointTime int)
GO
CREATE TABLE XClassSet (ClassID int NOT NULL PRIMARY KEY, ClassName nvarchar(100), LineName nvarchar(100), StartTime nvarchar(20), EndTime nvarchar(20), LineAllTime int, ReturnTime nvarchar(20))
GO
CREATE TABLE XWeekPlan (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, PlanName nvarchar(100), W0 int, W1 int, W2 int, W3 int, W4 int, W5 int, W6 int)
GO
CREATE TABLE XsearchPoint (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, PointName nvarchar(100), ContrlID int, ReaderID int, Adr nvarchar(200))
GO
CREATE TABLE XCheckTime (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, CheckTime nvarchar(30))
GO
CREATE TABLE Xundata (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, EmpName nvarchar(100), CardID nvarchar(50), LineName nvarchar(100), PointName nvarchar(100), XTime nvarchar(30), [state] nvarchar(20))
GO
CREATE TABLE XundataX (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, EmpName nvarchar(100), CardID nvarchar(50), LineName nvarchar(100), PointName nvarchar(100), XTime nvarchar(30), [state] nvarchar(20))
GO
CREATE TABLE DBrushRecordX (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, CardID nvarchar(50), ContrlID int, ReaderID int, BrushTime nvarchar(30))
GO
CREATE TABLE DBrushRecordXD (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, CardID nvarchar(50), ContrlID int, ReaderID int, BrushTime nvarchar(30))
GO
CREATE TABLE QuameNex_PatrolRoute (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, PR_Name nvarchar(100), PR_Code nvarchar(50), PR_Remark nvarchar(200))
GO
CREATE TABLE QuameNex_PatrolRouteDetail (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, PR_ID int, PointID int, SortNo int)
GO
CREATE TABLE QuameNex_ScheduleInfo (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, Schedule_Name nvarchar(100), Schedule_MON nvarchar(10), Schedule_TUE nvarchar(10), Schedule_WED nvarchar(10),
  Schedule_THU nvarchar(10), Schedule_FRI nvarchar(10), Schedule_SAT nvarchar(10), Schedule_SUN nvarchar(10), W_OR_D nvarchar(10))
GO
CREATE TABLE QuameNex_ScheduleInfoDetail (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, Schedule_ID int, PR_ID int, Begin_Day int, Begin_Time nvarchar(20), End_Day int, End_Time nvarchar(20),
  Route_Time int, Patrol_Count int)
GO
CREATE TABLE QuameNex_ScheduleDate (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, Schedule_ID int, Schedule_Date nvarchar(20))
GO

-- Meetings
CREATE TABLE m_Meet (MeetID int IDENTITY(1,1) NOT NULL PRIMARY KEY, MeetNo int, MeetTitle nvarchar(200), Talker nvarchar(100), Addr nvarchar(200), StartTime datetime, EndTime datetime,
  CtrlID int, Readerno int, Readername nvarchar(100), Remarks nvarchar(500))
GO
CREATE TABLE m_Reasons (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, MeetNo nvarchar(50), EmpNo nvarchar(50), Reason nvarchar(500), [Status] nvarchar(20))
GO
CREATE TABLE m_Holiday (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, MeetNo nvarchar(50), EmpNo nvarchar(50))
GO
CREATE TABLE m_Employee (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, MeetNo nvarchar(50), EmpNo nvarchar(50), EmpName nvarchar(100), CardID nvarchar(50))
GO
CREATE TABLE m_LogList (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, MeetNo nvarchar(50), EmpNo nvarchar(50), CardID nvarchar(50), LogTime datetime)
GO
CREATE TABLE m_MeetCard (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, MeetNo nvarchar(50), CardID nvarchar(50))
GO

-- Elevator
CREATE TABLE TKCompetenceGroup (CompetenceGroupID int IDENTITY(1,1) NOT NULL PRIMARY KEY, CompetenceGroupName nvarchar(200), Remark nvarchar(200))
GO
CREATE TABLE TKCompetenceList (CompetenceListID int IDENTITY(1,1) NOT NULL PRIMARY KEY, CompetenceGroupID int, DeviceID int, DeviceName nvarchar(100), ElevatorMode nvarchar(10),
  FloorMode nvarchar(10), BalanceMode nvarchar(10), UsedTimes int, AvailableFloor nvarchar(500), EndValidity datetime)
GO
CREATE TABLE TKCardList (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, CardNo nvarchar(50), DeviceID int, CompetenceGroupID int)
GO
CREATE TABLE TK_Card_PermGroup (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, CardNo nvarchar(50), GroupID int)
GO
CREATE TABLE TKDevList (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, ContrlID nvarchar(10), DevName nvarchar(100), DevIP nvarchar(50), MacID nvarchar(50))
GO
CREATE TABLE TKDWMaster (dwmID int IDENTITY(1,1) NOT NULL PRIMARY KEY, dwmName nvarchar(100))
GO
CREATE TABLE TKDWDetail (dwdID int IDENTITY(1,1) NOT NULL PRIMARY KEY, dwmID int, dwmName nvarchar(100), dwNo int,
  dw01 nvarchar(20), dw02 nvarchar(20), dw03 nvarchar(20), dw04 nvarchar(20), dw05 nvarchar(20), dw06 nvarchar(20), dw07 nvarchar(20), dw08 nvarchar(20))
GO
CREATE TABLE TKRecordList (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, CardID nvarchar(50), DptName nvarchar(100), EmpName nvarchar(100), DevID nvarchar(50), DevName nvarchar(100), EventType nvarchar(20),
  EventTime datetime, EventName nvarchar(100))
GO
CREATE TABLE TKConfig (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, ConfigName nvarchar(100), ConfigValue nvarchar(200))
GO
CREATE TABLE TKDHDetail (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, ContrlID nvarchar(10), FloorNo int, FloorName nvarchar(50))
GO
CREATE TABLE TKFFloor (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, FloorNo int, FloorName nvarchar(50))
GO
CREATE TABLE TKZFloor (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, FloorNo int, FloorName nvarchar(50))
GO
CREATE TABLE TKLogList (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, LogTime nvarchar(30), Content nvarchar(500))
GO

-- Parking and LCD
CREATE TABLE Park_ParkList (parkid nvarchar(50) NOT NULL PRIMARY KEY, park_name nvarchar(100), ukey nvarchar(100), IP nvarchar(100), [State] int DEFAULT 0, total_lots int, empty_lots int,
  park_type int, park_address nvarchar(200), park_manager nvarchar(50), mobile nvarchar(50), Creator nvarchar(50), CreateTime nvarchar(30), Picture varbinary(max))
GO
CREATE TABLE Park_Channel (channelid nvarchar(50) NOT NULL PRIMARY KEY, parkId nvarchar(50), channelname nvarchar(100), channelno nvarchar(50), lcd nvarchar(50), iosign nvarchar(10),
  Operator nvarchar(50), OperateTime nvarchar(30))
GO
CREATE TABLE Park_ChannelOperateRecord (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, ChannelId nvarchar(50), OperateType int, Reason nvarchar(200), Operator nvarchar(50), OperateTime nvarchar(30))
GO
CREATE TABLE Park_CarType (CarType int NOT NULL PRIMARY KEY, TypeName nvarchar(50))
GO
CREATE TABLE Park_EmployeeCar (Id int IDENTITY(1,1) NOT NULL PRIMARY KEY, EmpId int, ParkId nvarchar(50), CarNo nvarchar(50), CarType int, StartTime nvarchar(30), Period nvarchar(30),
  Operator nvarchar(50), OperateTime nvarchar(30))
GO
CREATE TABLE Park_EmpCarDelayLog (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, ParkId nvarchar(50), CarNo nvarchar(50), StartTime nvarchar(30), OldEndTime nvarchar(30), NewEndTime nvarchar(30),
  Operator nvarchar(50), OperateTime nvarchar(30))
GO
CREATE TABLE Park_VisitorCar (Id int IDENTITY(1,1) NOT NULL PRIMARY KEY, ParkId nvarchar(50), CarNo nvarchar(50), VisitorName nvarchar(100), VisitorPhone nvarchar(50), SignTime nvarchar(30),
  StartTime nvarchar(30), EndTime nvarchar(30), IsSended bit DEFAULT 0, EmpName nvarchar(100), VisitReason nvarchar(200), ReleaseType int, AllowManyTimes bit, AllowOverHour int)
GO
CREATE TABLE Park_BlackListCar (Id int IDENTITY(1,1) NOT NULL PRIMARY KEY, ParkId nvarchar(50), CarNo nvarchar(50), OwnerName nvarchar(100), OwnerPhone nvarchar(50), StartTime nvarchar(30),
  EndTime nvarchar(30), DefriendTime nvarchar(30), DefriendReason nvarchar(200), IsSended bit DEFAULT 0, Operator nvarchar(50))
GO
CREATE TABLE Park_InOutRecord (Id int IDENTITY(1,1) NOT NULL PRIMARY KEY, park_id nvarchar(50), car_number nvarchar(50), car_type int, in_time nvarchar(30), in_channel nvarchar(100),
  in_channel_id nvarchar(50), in_optname nvarchar(50), in_Remark nvarchar(200), in_image nvarchar(500), out_time nvarchar(30), out_channel nvarchar(100), out_Remark nvarchar(200), out_image nvarchar(500))
GO
CREATE TABLE Park_LCDDev (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, Name nvarchar(100), IP nvarchar(50), Port int, NetMask nvarchar(50), MAC nvarchar(50), DevVer nvarchar(50),
  ChannelId nvarchar(50), Location nvarchar(200), City nvarchar(50), WeatherUrl nvarchar(500), CreateTime nvarchar(30))
GO
CREATE TABLE Park_LCDAdv (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, LCDDevID int, HasAdv bit DEFAULT 0, UpdateTime nvarchar(30), Text1 nvarchar(500), Text2 nvarchar(500), Text3 nvarchar(500),
  Text4 nvarchar(500), File1 nvarchar(500), File2 nvarchar(500), File3 nvarchar(500))
GO

-- Legacy 683 access system
CREATE TABLE CommonRights (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, GName nvarchar(100), ReaderID int)
GO
CREATE TABLE DReaderList (ReaderID int NOT NULL PRIMARY KEY, DriveID int, ReaderNo int, ReaderName nvarchar(100), EmpID int)
GO
CREATE TABLE DDriveList (DriveID int NOT NULL PRIMARY KEY, DriveName nvarchar(100), DriveIP nvarchar(50))
GO
CREATE TABLE EmpRDoors (EmpID int, ReaderID int)
GO
CREATE TABLE EmpRGroups (EmpID int, GName nvarchar(100))
GO
CREATE TABLE RightDown683 (EmpID int, EmpNo nvarchar(50), CardID nvarchar(50), [Status] int, CreateTime nvarchar(30))
GO

-- Views
CREATE VIEW vDeviceRecordS684 AS
SELECT R.RecordID, R.DeviceSerialNumber, R.DoorNo, R.EmpID, R.EventType, R.RecordType, R.FunctionType, ISNULL(R.OperatorState, '') AS RecordStatusName,
  E.EmpNo, R.EmpName, R.DptName, R.CardID, DE.DeviceName, DO.DoorName, R.RecordTime, ISNULL(DC.Title, R.EventName) AS RecordTypeName, R.EventName,
  R.OperatorName, R.OperatorTime, R.OperatorState, R.IoType, R.Temperature, R.TemperatureState, E.IDCard, E.Phone
FROM DeviceRecordS R
LEFT JOIN Employee E ON E.EmpID = R.EmpID
LEFT JOIN DeviceList DE ON DE.DeviceSerialNumber = R.DeviceSerialNumber
LEFT JOIN DoorList DO ON DO.DeviceID = DE.DeviceID AND DO.DoorNo = R.DoorNo
LEFT JOIN (SELECT D.Code, D.Title FROM Sys_Dics D INNER JOIN Sys_DicCategory C ON C.KeyId = D.CategoryId WHERE C.Code = 'InputEvent') DC ON DC.Code = CAST(R.EventType AS nvarchar(50))
GO
CREATE VIEW vDeviceRecordH684 AS
SELECT R.RecordID, R.DeviceSerialNumber, R.DoorNo, R.EmpID, R.EventType, R.RecordType, R.FunctionType, ISNULL(R.OperatorState, '') AS RecordStatusName,
  R.EmpName, R.DptName, R.CardID, DE.DeviceName, DO.DoorName, R.RecordTime, ISNULL(DC.Title, R.EventName) AS RecordTypeName, R.EventName,
  R.OperatorName, R.OperatorTime, R.IoType, E.IDCard, E.Phone
FROM DeviceRecordH R
LEFT JOIN Employee E ON E.EmpID = R.EmpID
LEFT JOIN DeviceList DE ON DE.DeviceSerialNumber = R.DeviceSerialNumber
LEFT JOIN DoorList DO ON DO.DeviceID = DE.DeviceID AND DO.DoorNo = R.DoorNo
LEFT JOIN (SELECT D.Code, D.Title FROM Sys_Dics D INNER JOIN Sys_DicCategory C ON C.KeyId = D.CategoryId WHERE C.Code = 'InputEvent') DC ON DC.Code = CAST(R.EventType AS nvarchar(50))
GO
CREATE VIEW V_StayAreaRecord AS
SELECT E.EmpNo, E.EmpName, D.DptName AS Dptname, S.CardID, A.AreaName, DI.DoorName AS InDoorName, S.INTime, DX.DoorName AS OutDoorName, S.OutTime
FROM StayIORecord S
LEFT JOIN Employee E ON E.EmpID = S.EmpID
LEFT JOIN Department D ON D.DptID = E.DptID
LEFT JOIN StayAreas A ON A.AreaID = S.AreaID
LEFT JOIN DoorList DI ON DI.DoorID = S.InDoorID
LEFT JOIN DoorList DX ON DX.DoorID = S.OutDoorID
GO
CREATE VIEW vEmpCarDelayLog AS
SELECT E.EmpName, P.park_name, L.CarNo, T.TypeName, L.StartTime, L.OldEndTime, L.NewEndTime, L.Operator, L.OperateTime
FROM Park_EmpCarDelayLog L
LEFT JOIN Park_EmployeeCar C ON C.ParkId = L.ParkId AND C.CarNo = L.CarNo
LEFT JOIN Employee E ON E.EmpID = C.EmpId
LEFT JOIN Park_ParkList P ON P.parkid = L.ParkId
LEFT JOIN Park_CarType T ON T.CarType = C.CarType
GO
CREATE VIEW vEmployeeDetails AS
SELECT E.EmpID, E.EmpNo, E.EmpName, E.DptID, D.DptNo, D.DptName, E.CardID, E.CardID2, E.CardID3, E.CardID4, E.Sex, E.IDCard, E.Phone, E.IsCheck, E.IsTerminated, E.TerminateDate
FROM Employee E
LEFT JOIN Department D ON D.DptID = E.DptID
GO
CREATE VIEW vPersonToDoor AS
SELECT DISTINCT E.EmpID, E.EmpNo, E.EmpName, E.DptName, EC.CardNo, DO.DoorID, DO.DoorName, DE.DeviceID, DE.DeviceName
FROM Employee E
INNER JOIN EmpCompetenceList EC ON EC.EmployeeID = E.EmpID
INNER JOIN CompetenceListD CD ON CD.CompetenceGroupDID = EC.CompetenceGroupDID
INNER JOIN CompetenceList CL ON CL.CompetenceGroupID = CD.CompetenceGroupID
INNER JOIN DoorList DO ON DO.DeviceID = CD.DeviceID AND DO.DoorNo = CL.ValidDoorNo
INNER JOIN DeviceList DE ON DE.DeviceID = DO.DeviceID
GO
CREATE VIEW vSys_Users AS
SELECT U.KeyId, U.UserName, U.Password, U.Email, U.IsAdmin, U.IsDisabled, U.TrueName, U.DepartmentId, U.Mobile, U.QQ, U.Remark, U.AddTime, U.MenusJson, U.ConfigJson,
  U.UserOperatorID, U.AllowLockCount, O.UserName AS UserOperatorName, UR.RoleID, R.RoleOperatorID
FROM Sys_Users U
LEFT JOIN Sys_Users O ON O.KeyId = U.UserOperatorID
LEFT JOIN Sys_UserRoles UR ON UR.UserID = U.KeyId
LEFT JOIN Sys_Roles R ON R.KeyId = UR.RoleID
GO

-- Stored procedures
CREATE PROCEDURE proc_AddDepartment @name nvarchar(100), @parentName nvarchar(100), @newId int OUTPUT
AS
BEGIN
  DECLARE @parentId int, @parentNo nvarchar(50), @no int
  SET @newId = 0
  SELECT @newId = DptID FROM Department WHERE DptName = @name
  IF @newId = 0
  BEGIN
    SET @parentId = 0
    SELECT @parentId = DptID, @parentNo = DptNo FROM Department WHERE DptName = @parentName
    SELECT @no = ISNULL(MAX(CASE WHEN ISNUMERIC(DptNo) = 1 THEN CAST(DptNo AS int) END), 0) + 1 FROM Department
    INSERT INTO Department (DptNo, DptName, DptParntID, DptParntNo, DptParntName, LimitCount, CompetenceGroupDID, PermType)
    VALUES (CAST(@no AS nvarchar(50)), @name, @parentId, @parentNo, CASE WHEN @parentId > 0 THEN @parentName END, 0, 0, 0)
    SET @newId = @@IDENTITY
  END
END
GO
CREATE PROCEDURE proc_AddSingleDoorPublicCompetenceGroup @DoorIDs nvarchar(max), @UserID int
AS
BEGIN
  DECLARE @ids nvarchar(max), @pos int, @id nvarchar(20), @name nvarchar(200), @devId int, @doorNo int, @gid int, @weekId int, @holidayId int
  SELECT @weekId = ISNULL(MAX(WeekID), 0) FROM [Week] WHERE IsDefault = 1
  SELECT @holidayId = ISNULL(MAX(HolidayID), 0) FROM Holiday WHERE IsDefault = 1
  SET @ids = ISNULL(@DoorIDs, '') + ','
  WHILE CHARINDEX(',', @ids) > 0
  BEGIN
    SET @pos = CHARINDEX(',', @ids)
    SET @id = LTRIM(RTRIM(SUBSTRING(@ids, 1, @pos - 1)))
    SET @ids = SUBSTRING(@ids, @pos + 1, 100000)
    SET @name = NULL
    IF ISNUMERIC(@id) = 1
    BEGIN
      SELECT @name = DoorName, @devId = DeviceID, @doorNo = DoorNo FROM DoorList WHERE DoorID = CAST(@id AS int)
    END
    IF @name IS NOT NULL
    BEGIN
      SET @gid = NULL
      SELECT @gid = Id FROM CompetenceListAuthorityGroup WHERE Name = @name AND IsSingleDoor = 1
      IF @gid IS NULL
      BEGIN
        INSERT INTO CompetenceListAuthorityGroup (Name, IsSingleDoor, ParentId) VALUES (@name, 1, 0)
        SET @gid = @@IDENTITY
      END
      IF NOT EXISTS (SELECT 1 FROM CompetenceListAuthority WHERE ObjectID = @gid AND DeviceID = @devId AND ValidDoorNo = @doorNo)
      BEGIN
        INSERT INTO CompetenceListAuthority (ObjectID, DeviceID, ValidDoorNo, VerifyMode, VerifyPasswd, WeekID, HolidayID, GroupID, SameGroup, GroupMethod1, GroupMethod2, GroupMethod3,
          GroupMethodOffDuty, OfflineOpenModeEnable, RemoteConfirmSms, RemoteConfirmNetwork, PermChild1, PermChild2, PermChild3, PermChild4, PermChild5, PermChild6, PermServiceCtrl, CreateBy)
        VALUES (@gid, @devId, @doorNo, 0, 0, @weekId, @holidayId, 0, 0, 0, 0, 0, '0', 0, 0, 0, '0', '0', '0', '0', '0', '0', 0, @UserID)
      END
    END
  END
END
GO
CREATE PROCEDURE ProcCustomPage @TableName nvarchar(200), @Fields nvarchar(1000) = '*', @OrderField nvarchar(200), @OrderType nvarchar(10) = 'asc',
  @WhereString nvarchar(max) = '', @PageIndex int = 1, @PageSize int = 20, @RecordCount int OUTPUT
AS
BEGIN
  DECLARE @sql nvarchar(max), @first int, @last int
  IF ISNULL(@Fields, '') = '' SET @Fields = '*'
  IF ISNULL(@OrderField, '') = '' SET @OrderField = '(SELECT 0)'
  IF ISNULL(@OrderType, '') = '' SET @OrderType = 'asc'
  SET @WhereString = ISNULL(@WhereString, '')
  IF ISNULL(@PageIndex, 0) < 1 SET @PageIndex = 1
  IF ISNULL(@PageSize, 0) < 1 SET @PageSize = 20
  SET @first = (@PageIndex - 1) * @PageSize + 1
  SET @last = @PageIndex * @PageSize
  CREATE TABLE #PageCount (n int)
  SET @sql = 'INSERT INTO #PageCount SELECT COUNT(1) FROM ' + @TableName + ' WHERE 1=1 ' + @WhereString
  EXEC(@sql)
  SELECT @RecordCount = n FROM #PageCount
  DROP TABLE #PageCount
  SET @sql = 'SELECT * FROM (SELECT ' + @Fields + ', ROW_NUMBER() OVER(ORDER BY ' + @OrderField + ' ' + @OrderType + ') AS RowNumber FROM ' + @TableName
    + ' WHERE 1=1 ' + @WhereString + ') T WHERE RowNumber BETWEEN ' + CAST(@first AS varchar(20)) + ' AND ' + CAST(@last AS varchar(20)) + ' ORDER BY RowNumber'
  EXEC(@sql)
END
GO

-- Seed rows
INSERT INTO Sys_Users (UserName, Password, PassSalt, IsAdmin, IsDisabled, TrueName, UserOperatorID, AllowLockCount) VALUES ('admin', 'admin', '', 1, 0, 'admin', 0, 0)
GO
INSERT INTO Options (f_option, f_Value) VALUES ('defaultAsForLeaveGroupId', '0')
INSERT INTO VisitorTypes (Name, IsDefault) VALUES (N'普通访客', 1)
GO
SET IDENTITY_INSERT Sys_DicCategory ON
INSERT INTO Sys_DicCategory (KeyId, Code, Title) VALUES (10, 'InputEvent', N'输入事件')
INSERT INTO Sys_DicCategory (KeyId, Code, Title) VALUES (15, 'AuthMode', N'授权模式')
SET IDENTITY_INSERT Sys_DicCategory OFF
GO
