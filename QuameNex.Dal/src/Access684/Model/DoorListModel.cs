/*
 * Row of DoorList holding every per-door setting, keyed by DoorID and placed on its device by
 * DeviceID and DoorNo. Most settings are ints or bools, while passwords, time windows and video,
 * face and finger addresses are strings. ModifyBy and ModifyDate record the last change.
 */
using QuameNex.Common.Data;
using System;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 门列表
    /// </summary>
    [TableName("DoorList")]
    public class DoorListModel
    {
        /// <summary>
        /// With no KeyId property, LogBll&lt;T&gt; called without a primaryKey argument falls back
        /// to the first property reflection returns.
        /// </summary>
        public int DoorID { get; set; }
        public int DeviceID { get; set; }
        public int DoorNo { get; set; }
        public string DoorName { get; set; }
        public string DoorCode { get; set; }
        public int DoorType { get; set; }
        public int LockType { get; set; }
        public string OpenPwd { get; set; }
        /// <summary>
        /// Spelled OpenPWD1 to OpenPWD4, unlike OpenPwd above. Case-sensitive name lookups must use
        /// these exact spellings, while LogBll's IgnoreFields matches either form.
        /// </summary>
        public string OpenPWD1 { get; set; }
        public string OpenPWD2 { get; set; }
        public string OpenPWD3 { get; set; }
        public string OpenPWD4 { get; set; }
        public string DuressPwd { get; set; }
        public int DriveTime { get; set; }
        public int DoorSensorDelay { get; set; }
        public bool DefenseEnable { get; set; }
        public bool D1DynCodeEnable { get; set; }
        public int DynCodeValidSec { get; set; }
        public int DynCodeType { get; set; }
        /// <summary>
        /// NoRemoteTime1 to NoRemoteTime4 are plain strings, and nothing here checks their format.
        /// </summary>
        public string NoRemoteTime1 { get; set; }
        public string NoRemoteTime2 { get; set; }
        public string NoRemoteTime3 { get; set; }
        public string NoRemoteTime4 { get; set; }
        public bool EnablenoRemote { get; set; }
        public bool EnableOpenTime { get; set; }
        public bool EnableCloseTime { get; set; }
        public int ArmingCount { get; set; }
        public int ArmingIntervalSec { get; set; }
        public int ArmingByUserInID { get; set; }
        public int ArmingByUserInDelay { get; set; }
        public int BtnArmingDelay { get; set; }
        public int BtnRtConfirmEnable { get; set; }
        public int BtnValidSec { get; set; }
        public int MultiCardIntervalSec { get; set; }
        public int EnterTimeoutMin { get; set; }
        public int FirstCardNum { get; set; }
        public int DoorTimeoutSec { get; set; }
        public int ISJKSecond { get; set; }
        public int AntiPassHandle { get; set; }
        public int SenLevel { get; set; }
        public int RS485Addr { get; set; }
        public int RS485VoiceAddr { get; set; }
        public int ForceOpenSec { get; set; }
        public int DoorOpenWarnSec { get; set; }
        /// <summary>
        /// humanCtrlDoorFunc and doorHumanCardVerify start with a lowercase letter, unlike the
        /// other properties.
        /// </summary>
        public int humanCtrlDoorFunc { get; set; }
        public int doorHumanCardVerify { get; set; }
        public bool ISReqConfirm { get; set; }
        public int VideoMode { get; set; }
        public string VideoIP1 { get; set; }
        public int VideoIPChannel1 { get; set; }
        public string VideoIP2 { get; set; }
        public int VideoIPChannel2 { get; set; }
        public string FaceIP { get; set; }
        public int FacePort { get; set; }
        public string FingerIP { get; set; }
        public int GateInOut { get; set; }
        public bool IsFirstDoor { get; set; }
        public string XFlag { get; set; }
        public bool CheckFlag { get; set; }
        public int AttendanceIO { get; set; }
        public int ModifyBy { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value stays DateTime.MinValue, which LogBll&lt;T&gt; would
        /// record as "0001-01-01 00:00:00".
        /// </summary>
        public DateTime ModifyDate { get; set; }
    }
}
