/*
 * Drives face-recognition gate devices in two ways: JSON commands posted over HTTP to each
 * device's /action/{operator} address, and a native gate library reached through P/Invoke for LAN
 * discovery and firmware upgrade. Each configuration method builds an outer dictionary holding an
 * "operator" name and usually an "info" sub-dictionary, then sends it through HttpRequest with
 * Basic authorization as user admin. The reply's "info" part is parsed into a model, or the whole
 * reply is parsed into HQFaceResponse. Set-style methods turn exceptions into a failed response,
 * while most Get-style methods let exceptions reach the caller. Discovery and upgrade both start
 * the native library with FACE_GATE_Init and report results through static events raised from
 * native callbacks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using QuameNex.Common;
using System.Runtime.InteropServices;
using QuameNex.Common.Provider;
using QuameNex.Common.Data;
using QuameNex.Model;

namespace QuameNex.Bll.Face
{
    /// <summary>
    /// Reached through Instance. Its instance state is the URL template, the timeouts, the local
    /// port and the two callback delegate fields, and every call for every device shares these.
    /// </summary>
    public class HQFaceBll
    {
        /// <summary>
        /// Signature the native search invokes for each device it finds. Cdecl must match the
        /// library's callback convention, and macAddr is marshalled as a fixed 6-byte array.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int CallbackServerFind(
          int nDeviceType,
          string pDeviceName,
          string pIP,
          [MarshalAs(UnmanagedType.LPArray, SizeConst = 6)] byte[] macAddr,
          int wPortWeb,
          int wPortListen,
          string pSubMask,
          string pGateway,
          string pMultiAddr,
          string pDnsAddr,
          int wMultiPort,
          int nChannelNum,
          int nFindCount,
          int dwDeviceID);

        /// <summary>
        /// Status callback for native file transfers: UpGrade_CBK reads FileType as a status code,
        /// dwCount as the total amount and dwProLen as the amount done.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int FileProc_CBK(IntPtr hHandle, int FileType, int dwCount, int dwProLen);

        /// <summary>
        /// Callback type accepted by FACE_GATE_Init; both StartScan and UpGrade pass null for it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int LogonAcceptDelegate(
          ushort intbOnLine,
          IntPtr hServer,
          IntPtr pstLogonInfo);

        /// <summary>
        /// Second callback type for FACE_GATE_Init, also passed as null by every caller in this
        /// class.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int MessageCallBackData(
          IntPtr hServer,
          IntPtr pMsgHead,
          IntPtr pData,
          int Len);

        /// <summary>
        /// The imports use StdCall while the delegates they receive use Cdecl. Each side must match
        /// the native declaration, or the stack is left unbalanced after the call.
        /// </summary>
        [DllImport("FaceGateApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void FACE_GATE_Init(
          ushort WORDwListenPort,
          HQFaceBll.LogonAcceptDelegate pLogonAcceptCallback,
          HQFaceBll.MessageCallBackData pMessageCallback,
          string pLocalAddr = null);

        /// <summary>
        /// Registers the transfer callback with the library; UpGrade calls it after FACE_GATE_Init
        /// and before logon, so progress for the upgrade reaches UpGrade_CBK.
        /// </summary>
        [DllImport("FaceGateApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int FACE_GATE_FileMsgCallback(
          HQFaceBll.FileProc_CBK fileCbk);

        /// <summary>
        /// UpGrade passes 0 for nType and the file path as an ANSI string pointer.
        /// </summary>
        [DllImport("FaceGateApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int FACE_GATE_FileUpGrade(
          IntPtr hServer,
          int nType,
          IntPtr pstrFileName);

        /// <summary>
        /// StartScan passes 5000 as the wait and callbackServerFind as the per-device callback.
        /// </summary>
        [DllImport("FaceGateApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int FACE_GATE_SearchAllServer(
          int nTimeWait,
          HQFaceBll.CallbackServerFind pCallbackServerFind);

        /// <summary>
        /// Tears the library down; StopScan calls it, and so does UpGrade_CBK once an upgrade
        /// reports an error or completion.
        /// </summary>
        [DllImport("FaceGateApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void FACE_GATE_UnInit();

        /// <summary>
        /// Takes the address and credentials as unmanaged ANSI pointers and writes the session
        /// handle back through hLogonServer. UpGrade treats a return value of 1 as success.
        /// </summary>
        [DllImport("FaceGateApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int FACE_GATE_LogonServer(
          IntPtr pServerIP,
          ushort wServerPort,
          IntPtr pUserName,
          IntPtr pUserPassword,
          ref IntPtr hLogonServer);

        [DllImport("FaceGateApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int FACE_GATE_LogoffServer(IntPtr hLogonServer);

        private string api_Device = "http://{0}/action/{1}";
        private string userAgent = "Mozilla / 5.0(Windows NT 6.1; WOW64; Trident / 7.0; rv: 11.0) like Gecko";
        /// <summary>
        /// Passed to HttpWebRequest.Timeout in milliseconds by every HTTP method here.
        /// </summary>
        private int timeOut = 3000;
        private int timeOut_Search = 5000;
        /// <summary>
        /// Listen port handed to FACE_GATE_Init by both StartScan and UpGrade.
        /// </summary>
        private ushort localPort = 22332;
        /// <summary>
        /// Shared instance from SingletonProvider. Its delegate fields must stay alive as long as
        /// the native library may call them.
        /// </summary>
        public static HQFaceBll Instance => SingletonProvider<HQFaceBll>.Instance;

        /// <summary>
        /// Static, so subscribers receive devices found by any instance. It is raised once per
        /// device reported by the native search.
        /// </summary>
        public static event HQFaceBll.ScanCallBack Even_Scan;

        /// <summary>
        /// Builds the JSON text used only for logging. If the request has an "info" dictionary
        /// holding "Pwd" or "password", it copies the outer and inner dictionaries and replaces
        /// those values with asterisks. Otherwise it serialises dic as it is.
        /// </summary>
        private static string MaskSecrets(Dictionary<string, object> dic)
        {
            // An "info" value that is not a Dictionary<string, object> becomes null through the as
            // cast, so such requests are logged unmasked.
            Dictionary<string, object> info = dic.ContainsKey("info") ? dic["info"] as Dictionary<string, object> : null;
            if (info == null || !(info.ContainsKey("Pwd") || info.ContainsKey("password")))
                return JSONhelper.ObjToJson(dic);
            // Copying, rather than editing info in place, keeps the real password in the
            // dictionaries that HttpRequest still serialises and sends.
            Dictionary<string, object> maskedInfo = new Dictionary<string, object>(info);
            if (maskedInfo.ContainsKey("Pwd"))
                maskedInfo["Pwd"] = "******";
            if (maskedInfo.ContainsKey("password"))
                maskedInfo["password"] = "******";
            Dictionary<string, object> masked = new Dictionary<string, object>(dic);
            masked["info"] = maskedInfo;
            return JSONhelper.ObjToJson(masked);
        }

        /// <summary>
        /// Posts dic as a UTF-8 JSON body, logs the masked request and the raw reply, and returns
        /// the reply body. Timeouts, connection failures and non-success HTTP statuses come out of
        /// GetRequestStream or GetResponse as WebException. Public callers either catch these or
        /// let them through.
        /// </summary>
        private string HttpRequest(
          Dictionary<string, object> dic,
          string user,
          string pwd,
          string url,
          int timeOut)
        {
            // The body is serialised from the unmasked dictionary; MaskSecrets below affects only
            // the log line.
            string json = JSONhelper.ObjToJson(dic);
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            LogHelper.logger_Face.Info(string.Format("发送到HQ人脸[{0}]：{1}", httpWebRequest.RequestUri.Host, MaskSecrets(dic)));
            httpWebRequest.Method = "POST";
            httpWebRequest.Timeout = timeOut;
            httpWebRequest.ContentType = "text/plain";
            // Basic authorization over user:pwd. For example, admin with password 123 gives the
            // header value "Basic YWRtaW46MTIz".
            httpWebRequest.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", user, pwd))));
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            // ContentLength is the UTF-8 byte count, not the string length. A name with multibyte
            // characters makes the two differ, and a wrong length would truncate or stall the
            // body.
            httpWebRequest.ContentLength = bytes.Length;
            using (Stream requestStream = httpWebRequest.GetRequestStream())
                requestStream.Write(bytes, 0, bytes.Length);
            using (WebResponse response = httpWebRequest.GetResponse())
            {
                using (Stream responseStream = response.GetResponseStream())
                {
                    using (StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8))
                    {
                        string end = string.Empty;
                        if (streamReader != null)
                            end = streamReader.ReadToEnd();
                        // Carriage returns and line feeds are replaced with spaces so each reply
                        // takes a single log line.
                        LogHelper.logger_Face.Info(string.Format("收到HQ人脸[{0}]消息：{1}\r\n", httpWebRequest.RequestUri.Host, end.Replace('\r', ' ').Replace('\n', ' ')));
                        return end;
                    }
                }
            }
        }

        /// <summary>
        /// Native discovery callback. It copies IP, name, mask, gateway and channel number into a
        /// FaceDevListModel and raises Even_Scan. MAC, ports and dwDeviceID are not carried over,
        /// and HQDevId takes nChannelNum. It returns 0 to the library whether or not anyone is
        /// subscribed.
        /// </summary>
        public static int My_CallbackServerFind(
          int nDeviceType,
          string pDeviceName,
          string pIP,
          byte[] macAddr,
          int wPortWeb,
          int wPortListen,
          string pSubMask,
          string pGateway,
          string pMultiAddr,
          string pDnsAddr,
          int wMultiPort,
          int nChannelNum,
          int nFindCount,
          int dwDeviceID)
        {
            FaceDevListModel mod = new FaceDevListModel()
            {
                DevIP = pIP,
                DevName = pDeviceName,
                NetMask = pSubMask,
                NetGate = pGateway,
                HQDevId = nChannelNum
            };
            // Copying the event to a local means a handler removed between the null check and the
            // call cannot cause a NullReferenceException.
            HQFaceBll.ScanCallBack evenScan = HQFaceBll.Even_Scan;
            if (evenScan != null)
                evenScan(mod);
            return 0;
        }

        /// <summary>
        /// Logs in as admin with oldPwd, default "admin", and sets the admin password to newPwd.
        /// After success, every later call to this device must pass newPwd. Any exception becomes a
        /// failed HQFaceResponse carrying its message.
        /// </summary>
        public HQFaceResponse UpdatePwd(string ip, string newPwd, string oldPwd = "admin")
        {
            try
            {
                string url = string.Format(api_Device, ip, "SetUserPwd");
                Dictionary<string, object> dictionary1 = new Dictionary<string, object>();
                dictionary1.Add("User", "admin");
                dictionary1.Add("Pwd", newPwd);
                Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
                dictionary2.Add("operator", "SetUserPwd");
                dictionary2.Add("info", dictionary1);
                return JSONhelper.JsonToObj<HQFaceResponse>(HttpRequest(dictionary2, "admin", oldPwd, url, timeOut));
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new HQFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// Sends an empty dictionary as the body and deserialises the reply's "info" value into
        /// HQFaceNetConfig. A reply without "info" throws KeyNotFoundException, and nothing here
        /// catches it.
        /// </summary>
        public HQFaceNetConfig GetNetConfig(string ip, string Pwd)
        {
            string url = string.Format(api_Device, ip, "GetNetParam");
            Dictionary<string, object> parms = new Dictionary<string, object>();
            // parms is reused to hold the parsed reply instead of the request.
            parms = JSONhelper.DeserializeStringToDictionary<string, object>(HttpRequest(parms, "admin", Pwd, url, timeOut));
            return JSONhelper.JsonToObj<HQFaceNetConfig>(parms["info"].ToString());
        }

        /// <summary>
        /// The password goes both into the Basic header and into info["password"]. Once IPAddr is
        /// accepted, later calls must use newIP, and listenPort and webPort default to 5000 and 80.
        /// </summary>
        public HQFaceResponse SetNetConfig(
          string ip,
          string Pwd,
          string newIP,
          string gate,
          string mask,
          int listenPort = 5000,
          int webPort = 80)
        {
            try
            {
                string url = string.Format(api_Device, ip, "SetNetParam");
                Dictionary<string, object> dictionary1 = new Dictionary<string, object>();
                dictionary1.Add("password", Pwd);
                dictionary1.Add("IPAddr", newIP);
                dictionary1.Add("Gateway", gate);
                dictionary1.Add("Submask", mask);
                dictionary1.Add("ListenPort", listenPort);
                dictionary1.Add("WebPort", webPort);
                Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
                dictionary2.Add("operator", "SetNetParam");
                dictionary2.Add("info", dictionary1);
                return JSONhelper.JsonToObj<HQFaceResponse>(HttpRequest(dictionary2, "admin", Pwd, url, timeOut));
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new HQFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// Reads display settings through the "GetSound" operator. The reply's "info" must exist,
        /// or KeyNotFoundException reaches the caller.
        /// </summary>
        public HQFaceDisplayConfig GetDisplayConfig(string ip, string Pwd)
        {
            string url = string.Format(api_Device, ip, "GetSound");
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms = JSONhelper.DeserializeStringToDictionary<string, object>(HttpRequest(parms, "admin", Pwd, url, timeOut));
            return JSONhelper.JsonToObj<HQFaceDisplayConfig>(parms["info"].ToString());
        }

        /// <summary>
        /// Sends only IPHide, IsShowDeviceID, DisplayPicture and Volume from cfg. A null cfg throws
        /// inside the try and comes back as a failed response.
        /// </summary>
        public HQFaceResponse SetDisplayConfig(
          string ip,
          string Pwd,
          HQFaceDisplayConfig cfg)
        {
            try
            {
                string url = string.Format(api_Device, ip, "SetSound");
                Dictionary<string, object> dictionary1 = new Dictionary<string, object>();
                dictionary1.Add("IPHide", cfg.IPHide);
                dictionary1.Add("IsShowDeviceID", cfg.IsShowDeviceID);
                dictionary1.Add("DisplayPicture", cfg.DisplayPicture);
                dictionary1.Add("Volume", cfg.Volume);
                Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
                dictionary2.Add("operator", "SetSound");
                dictionary2.Add("info", dictionary1);
                return JSONhelper.JsonToObj<HQFaceResponse>(HttpRequest(dictionary2, "admin", Pwd, url, timeOut));
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new HQFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// Returns the "Wiegand" value from the reply's info, or -1 when that key is absent. The
        /// value goes through ConvertHelper.ToInt32 with 0 as its second argument, and a missing
        /// "info" throws to the caller.
        /// </summary>
        public int GetDoorCondition(string ip, string Pwd)
        {
            string url = string.Format(api_Device, ip, "GetDoorCondition");
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms = JSONhelper.DeserializeStringToDictionary<string, object>(HttpRequest(parms, "admin", Pwd, url, timeOut));
            Dictionary<string, object> dictionary = JSONhelper.DeserializeStringToDictionary<string, object>(parms["info"].ToString());
            return dictionary.ContainsKey("Wiegand") ? ConvertHelper.ToInt32(dictionary["Wiegand"].ToString(), 0) : -1;
        }

        /// <summary>
        /// Sends the chosen wiegand value with ControlType always 0, so any other control type on
        /// the device is overwritten.
        /// </summary>
        public HQFaceResponse SetDoorCondition(string ip, string Pwd, int wiegand)
        {
            try
            {
                string url = string.Format(api_Device, ip, "SetDoorCondition");
                Dictionary<string, object> dictionary1 = new Dictionary<string, object>();
                dictionary1.Add("Wiegand", wiegand);
                dictionary1.Add("ControlType", 0);
                Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
                dictionary2.Add("operator", "SetDoorCondition");
                dictionary2.Add("info", dictionary1);
                return JSONhelper.JsonToObj<HQFaceResponse>(HttpRequest(dictionary2, "admin", Pwd, url, timeOut));
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new HQFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// Returns "recDistance" from the reply's info; a missing "info" or "recDistance" key
        /// throws KeyNotFoundException to the caller.
        /// </summary>
        public int GetFaceParam(string ip, string Pwd)
        {
            string url = string.Format(api_Device, ip, "GetFaceParam");
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms = JSONhelper.DeserializeStringToDictionary<string, object>(HttpRequest(parms, "admin", Pwd, url, timeOut));
            return ConvertHelper.ToInt32(JSONhelper.DeserializeStringToDictionary<string, object>(parms["info"].ToString())["recDistance"].ToString(), 0);
        }

        /// <summary>
        /// recDistance is sent as a string, unlike the other integer settings, which go as numbers.
        /// </summary>
        public HQFaceResponse SetFaceParam(string ip, string Pwd, int recDistance)
        {
            try
            {
                string url = string.Format(api_Device, ip, "SetFaceParam");
                Dictionary<string, object> dictionary1 = new Dictionary<string, object>();
                dictionary1.Add("recDistance", recDistance.ToString());
                Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
                dictionary2.Add("operator", "SetFaceParam");
                dictionary2.Add("info", dictionary1);
                return JSONhelper.JsonToObj<HQFaceResponse>(HttpRequest(dictionary2, "admin", Pwd, url, timeOut));
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new HQFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// Deserialises the reply's "info" into HQFaceSysCfg; exceptions are not caught.
        /// </summary>
        public HQFaceSysCfg GetSysCfg(string ip, string Pwd)
        {
            string url = string.Format(api_Device, ip, "GetSysCfg");
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms = JSONhelper.DeserializeStringToDictionary<string, object>(HttpRequest(parms, "admin", Pwd, url, timeOut));
            return JSONhelper.JsonToObj<HQFaceSysCfg>(parms["info"].ToString());
        }

        /// <summary>
        /// Copies the nine live-detection, LED and LCD backlight fields from cfg into info; fields
        /// of cfg not listed here are not sent.
        /// </summary>
        public HQFaceResponse SetSysCfg(string ip, string Pwd, HQFaceSysCfg cfg)
        {
            try
            {
                string url = string.Format(api_Device, ip, "SetSysCfg");
                Dictionary<string, object> dictionary1 = new Dictionary<string, object>();
                dictionary1.Add("LiveDetectType", cfg.LiveDetectType);
                dictionary1.Add("LiveDetectTimeBeg", cfg.LiveDetectTimeBeg);
                dictionary1.Add("LiveDetectTimeEnd", cfg.LiveDetectTimeEnd);
                dictionary1.Add("LedLightType", cfg.LedLightType);
                dictionary1.Add("LedTimeBeg", cfg.LedTimeBeg);
                dictionary1.Add("LedTimeEnd", cfg.LedTimeEnd);
                dictionary1.Add("LedDisableAfterSec", cfg.LedDisableAfterSec);
                dictionary1.Add("LcdBLDisable", cfg.LcdBLDisable);
                dictionary1.Add("LcdBLDisableAfterSec", cfg.LcdBLDisableAfterSec);
                Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
                dictionary2.Add("operator", "SetSysCfg");
                dictionary2.Add("info", dictionary1);
                return JSONhelper.JsonToObj<HQFaceResponse>(HttpRequest(dictionary2, "admin", Pwd, url, timeOut));
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new HQFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other getters, puts "operator" and "DeviceID" at the top level of the body
        /// with no "info" part. The reply's "info" is then parsed into HQFaceGeneralConfig.
        /// </summary>
        public HQFaceGeneralConfig GetGeneralParam(string ip, string Pwd, int devId)
        {
            string url = string.Format(api_Device, ip, "GetGeneralParam");
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            dictionary.Add("operator", "GetGeneralParam");
            dictionary.Add("DeviceID", devId);
            Dictionary<string, object> parms = dictionary;
            parms = JSONhelper.DeserializeStringToDictionary<string, object>(HttpRequest(parms, "admin", Pwd, url, timeOut));
            return JSONhelper.JsonToObj<HQFaceGeneralConfig>(parms["info"].ToString());
        }

        /// <summary>
        /// DeviceID sits at the top level beside "info", matching GetGeneralParam. rebootType and
        /// rebootTime fill AutoRebootDay and AutoRebootHour.
        /// </summary>
        public HQFaceResponse SetGeneralParam(
          string ip,
          string Pwd,
          int devId,
          int rebootType,
          int rebootTime)
        {
            try
            {
                string url = string.Format(api_Device, ip, "SetGeneralParam");
                Dictionary<string, object> dictionary1 = new Dictionary<string, object>();
                dictionary1.Add("AutoRebootDay", rebootType);
                dictionary1.Add("AutoRebootHour", rebootTime);
                Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
                dictionary2.Add("operator", "SetGeneralParam");
                dictionary2.Add("DeviceID", devId);
                dictionary2.Add("info", dictionary1);
                return JSONhelper.JsonToObj<HQFaceResponse>(HttpRequest(dictionary2, "admin", Pwd, url, timeOut));
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new HQFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// Reads system information through the "GetSysParam" operator; exceptions are not caught.
        /// </summary>
        public HQFaceSysInfo GetSysInfo(string ip, string Pwd)
        {
            string url = string.Format(api_Device, ip, "GetSysParam");
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms = JSONhelper.DeserializeStringToDictionary<string, object>(HttpRequest(parms, "admin", Pwd, url, timeOut));
            return JSONhelper.JsonToObj<HQFaceSysInfo>(parms["info"].ToString());
        }

        /// <summary>
        /// Adds or edits a person through the "EditPersonNew" operator. person_uuid is sent as
        /// CustomizeID, card_no as MjCardNo, and the photo at path image as base64 in the top-level
        /// "picinfo". The fields IdType 0, MjCardFrom 2 and WiegandType 1 are fixed.
        /// </summary>
        public HQFaceResponse AddPerson(
          string ip,
          string Pwd,
          int devId,
          string person_uuid,
          string card_no,
          string name,
          string image,
          int userType = 0,
          bool isVisitor = false,
          string endTime = "")
        {
            try
            {
                string url = string.Format(api_Device, ip, "EditPersonNew");
                Dictionary<string, object> dictionary1 = new Dictionary<string, object>();
                dictionary1.Add("DeviceID", devId);
                dictionary1.Add("IdType", 0);
                dictionary1.Add("CustomizeID", person_uuid);
                dictionary1.Add("PersonType", userType);
                dictionary1.Add("Name", name);
                dictionary1.Add("MjCardFrom", 2);
                dictionary1.Add("WiegandType", 1);
                dictionary1.Add("MjCardNo", card_no);
                // Only visitors get a validity window. Non-visitors send no Tempvalid, ValidBegin
                // or ValidEnd, so endTime is ignored for them.
                if (isVisitor)
                {
                    dictionary1.Add("Tempvalid", 1);
                    // Start is the local time now with seconds forced to 00. An endTime in
                    // "yyyy-MM-dd HH:mm:ss" form becomes "yyyy-MM-ddTHH:mm:ss" by the space
                    // replacement.
                    dictionary1.Add("ValidBegin", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:00"));
                    dictionary1.Add("ValidEnd", endTime.Replace(' ', 'T'));
                }
                Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
                dictionary2.Add("operator", "EditPersonNew");
                dictionary2.Add("info", dictionary1);
                // The image is read before anything is sent. A missing or unreadable file throws,
                // so the device receives nothing and the caller gets a failed response.
                string base64String = Convert.ToBase64String(File.ReadAllBytes(image));
                dictionary2.Add("picinfo", base64String);
                return JSONhelper.JsonToObj<HQFaceResponse>(HttpRequest(dictionary2, "admin", Pwd, url, timeOut));
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new HQFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// Deletes one person through the "DeletePerson" operator. TotalNum is fixed at 1, and
        /// CustomizeID is a string in brackets, so "abc" becomes "[abc]" rather than a JSON array.
        /// </summary>
        public HQFaceResponse DeletePerson(
          string ip,
          string Pwd,
          int devId,
          string person_uuids,
          int userType = 0)
        {
            try
            {
                string url = string.Format(api_Device, ip, "DeletePerson");
                Dictionary<string, object> dictionary1 = new Dictionary<string, object>();
                dictionary1.Add("DeviceID", devId);
                dictionary1.Add("IdType", 0);
                dictionary1.Add("TotalNum", 1);
                dictionary1.Add("CustomizeID", "[" + person_uuids + "]");
                dictionary1.Add("PersonType", userType);
                Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
                dictionary2.Add("operator", "DeletePerson");
                dictionary2.Add("info", dictionary1);
                return JSONhelper.JsonToObj<HQFaceResponse>(HttpRequest(dictionary2, "admin", Pwd, url, timeOut));
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new HQFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// Removes every person on the device with DeleteAllPersonCheck set to 1. There is no
        /// per-person filter.
        /// </summary>
        public HQFaceResponse ClearPeople(string ip, string Pwd)
        {
            try
            {
                string url = string.Format(api_Device, ip, "DeleteAllPerson");
                Dictionary<string, object> dictionary1 = new Dictionary<string, object>();
                dictionary1.Add("DeleteAllPersonCheck", 1);
                Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
                dictionary2.Add("operator", "DeleteAllPerson");
                dictionary2.Add("info", dictionary1);
                return JSONhelper.JsonToObj<HQFaceResponse>(HttpRequest(dictionary2, "admin", Pwd, url, timeOut));
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new HQFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// The reply is discarded and any exception is only logged, so the caller cannot tell
        /// whether the reboot request was accepted.
        /// </summary>
        public void Restart(string ip, string Pwd, int devId)
        {
            try
            {
                string url = string.Format(api_Device, ip, "RebootDevice");
                Dictionary<string, object> dictionary1 = new Dictionary<string, object>();
                dictionary1.Add("DeviceID", devId);
                dictionary1.Add("IsRebootDevice", 1);
                Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
                dictionary2.Add("operator", "RebootDevice");
                dictionary2.Add("info", dictionary1);
                HttpRequest(dictionary2, "admin", Pwd, url, timeOut);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
            }
        }

        /// <summary>
        /// Each flag becomes 1 or 0 under its "Defalt…" key in info. This chooses which groups of
        /// settings the device restores, for example only person=true sends DefaltPerson 1 and
        /// every other key 0.
        /// </summary>
        public HQFaceResponse ResetFactorySettings(
          string ip,
          string Pwd,
          bool doorSet,
          bool soundSet,
          bool netPar,
          bool centerPar,
          bool capture,
          bool log,
          bool person,
          bool record,
          bool maintainTime,
          bool sysSet,
          bool enterIPC,
          bool basePara,
          bool workType)
        {
            try
            {
                string url = string.Format(api_Device, ip, "SetFactoryDefault");
                Dictionary<string, object> dictionary1 = new Dictionary<string, object>();
                dictionary1.Add("DefaltDoorSet", doorSet ? 1 : 0);
                dictionary1.Add("DefaltSoundSet", soundSet ? 1 : 0);
                dictionary1.Add("DefaltNetPar", netPar ? 1 : 0);
                dictionary1.Add("DefaltCenterPar", centerPar ? 1 : 0);
                dictionary1.Add("DefaltCapture", capture ? 1 : 0);
                dictionary1.Add("DefaltLog", log ? 1 : 0);
                dictionary1.Add("DefaltPerson", person ? 1 : 0);
                dictionary1.Add("DefaltRecord", record ? 1 : 0);
                dictionary1.Add("DefaltMaintainTime", maintainTime ? 1 : 0);
                dictionary1.Add("DefaltSystemSettings", sysSet ? 1 : 0);
                dictionary1.Add("DefaltEnterIPC", enterIPC ? 1 : 0);
                dictionary1.Add("DefaltServerBasicPara", basePara ? 1 : 0);
                dictionary1.Add("DefaltWorktype", workType ? 1 : 0);
                Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
                dictionary2.Add("operator", "SetFactoryDefault");
                dictionary2.Add("info", dictionary1);
                return JSONhelper.JsonToObj<HQFaceResponse>(HttpRequest(dictionary2, "admin", Pwd, url, timeOut));
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new HQFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// Reads Year through Second from the reply's info and builds a DateTime of unspecified
        /// kind. Any failure returns DateTime.MinValue, including a missing key or out-of-range
        /// parts such as a month of 0 from a failed conversion, so callers must check for it.
        /// </summary>
        public DateTime GetTime(string ip, string Pwd)
        {
            try
            {
                string url = string.Format(api_Device, ip, "GetSysTime");
                Dictionary<string, object> parms = new Dictionary<string, object>();
                Dictionary<string, object> dictionary1 = JSONhelper.DeserializeStringToDictionary<string, object>(HttpRequest(parms, "admin", Pwd, url, timeOut));
                dictionary1 = JSONhelper.DeserializeStringToDictionary<string, object>(dictionary1["info"].ToString());
                int int32_1 = ConvertHelper.ToInt32(dictionary1["Year"].ToString(), 0);
                int int32_2 = ConvertHelper.ToInt32(dictionary1["Month"].ToString(), 0);
                int int32_3 = ConvertHelper.ToInt32(dictionary1["Day"].ToString(), 0);
                int int32_4 = ConvertHelper.ToInt32(dictionary1["Hour"].ToString(), 0);
                int int32_5 = ConvertHelper.ToInt32(dictionary1["Minute"].ToString(), 0);
                int int32_6 = ConvertHelper.ToInt32(dictionary1["Second"].ToString(), 0);
                return new DateTime(int32_1, int32_2, int32_3, int32_4, int32_5, int32_6);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Sends the components of time as they are, with no conversion between local time and UTC.
        /// Milliseconds are dropped.
        /// </summary>
        public HQFaceResponse SyncTime(string ip, string Pwd, DateTime time)
        {
            try
            {
                string url = string.Format(api_Device, ip, "SetSysTime");
                Dictionary<string, object> dictionary1 = new Dictionary<string, object>();
                dictionary1.Add("Year", time.Year);
                dictionary1.Add("Month", time.Month);
                dictionary1.Add("Day", time.Day);
                dictionary1.Add("Hour", time.Hour);
                dictionary1.Add("Minute", time.Minute);
                dictionary1.Add("Second", time.Second);
                Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
                dictionary2.Add("operator", "SetSysTime");
                dictionary2.Add("info", dictionary1);
                return JSONhelper.JsonToObj<HQFaceResponse>(HttpRequest(dictionary2, "admin", Pwd, url, timeOut));
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new HQFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// On any failure this returns a new empty HQFaceStatus rather than throwing, so a failed
        /// query looks like a status with default values.
        /// </summary>
        public HQFaceStatus GetPersonNum(string ip, string Pwd, int devId)
        {
            try
            {
                string url = string.Format(api_Device, ip, "SearchPersonNum");
                Dictionary<string, object> dictionary1 = new Dictionary<string, object>();
                dictionary1.Add("DeviceID", devId);
                Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
                dictionary2.Add("operator", "SearchPersonNum");
                dictionary2.Add("info", dictionary1);
                Dictionary<string, object> dictionary3 = JSONhelper.DeserializeStringToDictionary<string, object>(HttpRequest(dictionary2, "admin", Pwd, url, timeOut));
                return JSONhelper.JsonToObj<HQFaceStatus>(dictionary3["info"].ToString());
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new HQFaceStatus();
            }
        }

        /// <summary>
        /// Static event raised from UpGrade_CBK with error state, message and progress percentage.
        /// </summary>
        public static event HQFaceBll.UpgradeCallBack Even_Upgrade;

        /// <summary>
        /// Held in a field so the delegate stays reachable while the native search may still call
        /// it. A delegate created only for the call could be garbage-collected and leave the
        /// library with a dangling pointer.
        /// </summary>
        public HQFaceBll.CallbackServerFind callbackServerFind = new HQFaceBll.CallbackServerFind(My_CallbackServerFind);

        /// <summary>
        /// Turns native status codes into events. Codes 100–102, 104–106, 108 and 110 are errors
        /// with a message, code 109 is progress, and codes 103 and 107 mean complete. Any other
        /// code reports no error and 0 progress.
        /// </summary>
        public static int UpGrade_CBK(IntPtr hHandle, int FileType, int dwCount, int dwProLen)
        {
            try
            {
                LogHelper.logger_Face.Info(string.Format("HQ人脸升级回调({0},{1},{2})", FileType, dwCount, dwProLen));
                bool isErr = false;
                string errMsg = string.Empty;
                int progressRate = 0;
                if (FileType == 100 || FileType == 101 || FileType == 102)
                {
                    isErr = true;
                    errMsg = "数据错误";
                }
                else if (FileType == 104)
                {
                    isErr = true;
                    errMsg = "接收数据失败";
                }
                else if (FileType == 105)
                {
                    isErr = true;
                    errMsg = "连接失败";
                }
                else if (FileType == 106)
                {
                    isErr = true;
                    errMsg = "密码错误";
                }
                else if (FileType == 108)
                {
                    isErr = true;
                    errMsg = "文件路径错误";
                }
                else if (FileType == 109)
                    progressRate = 100 * dwProLen / dwCount;
                else if (FileType == 110)
                {
                    isErr = true;
                    errMsg = "客户端异常";
                }
                else if (FileType == 103 || FileType == 107)
                    progressRate = 100;
                // On error or at 100 percent, whether from 103, 107 or 109 with dwProLen equal to
                // dwCount, the session is logged off and the library shut down. This happens
                // before subscribers are told.
                if (isErr || progressRate == 100)
                {
                    FACE_GATE_LogoffServer(hHandle);
                    FACE_GATE_UnInit();
                }
                UpgradeCallBack hqFaceBll = HQFaceBll.Even_Upgrade;
                if (hqFaceBll != null)
                    hqFaceBll(isErr, errMsg, progressRate);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
            }
            // Always returns 0 to the native library, even after an exception.
            return 0;
        }

        public delegate void UpgradeCallBack(bool isErr, string errMsg, int progressRate);

        /// <summary>
        /// Kept in a field for the same reason as callbackServerFind: the library holds this
        /// pointer for the whole upgrade.
        /// </summary>
        public HQFaceBll.FileProc_CBK upgradeCbk = new HQFaceBll.FileProc_CBK(UpGrade_CBK);

        /// <summary>
        /// Starts the library, registers upgradeCbk, logs on to the device's port 9876 as admin and
        /// starts the file transfer. A "200"/OK result only means the upgrade has started, and the
        /// final outcome arrives later through Even_Upgrade.
        /// </summary>
        public HQFaceResponse UpGrade(string ip, string pwd, string file)
        {
            HQFaceResponse mod = new HQFaceResponse()
            {
                code = "200",
                info = new HQFaceResponseInfo()
                {
                    Result = "OK",
                    Detail = string.Empty
                }
            };
            FACE_GATE_Init(localPort, null, null, null);
            FACE_GATE_FileMsgCallback(upgradeCbk);
            IntPtr hLogonServer = Marshal.AllocHGlobal(10);
            int num2 = FACE_GATE_LogonServer(Marshal.StringToHGlobalAnsi(ip), 9876, Marshal.StringToHGlobalAnsi("admin"), Marshal.StringToHGlobalAnsi(pwd), ref hLogonServer);
            // 1 is the library's success value for logon; any other value is copied into code as
            // text with Result "Fail".
            if (num2 == 1)
            {
                int num3 = FACE_GATE_FileUpGrade(hLogonServer, 0, Marshal.StringToHGlobalAnsi(file));
                // A start failure returns the native code with Result "Fail". Only UpGrade_CBK
                // calls FACE_GATE_LogoffServer and FACE_GATE_UnInit.
                if (num3 != 1)
                {
                    mod.code = num3.ToString();
                    mod.info.Result = "Fail";
                    mod.info.Detail = "升级失败";
                }
            }
            else
            {
                mod.code = num2.ToString();
                mod.info.Result = "Fail";
                mod.info.Detail = "登录失败";
            }
            return mod;
        }

        /// <summary>
        /// Starts the library on localPort and begins a native device search with a wait of 5000.
        /// Each device found arrives through My_CallbackServerFind and Even_Scan rather than as a
        /// return value.
        /// </summary>
        public void StartScan()
        {
            HQFaceResponse hqFaceResponse = new HQFaceResponse()
            {
                code = "200"
            };
            hqFaceResponse.info = new HQFaceResponseInfo()
            {
                Result = "OK",
                Detail = string.Empty
            };
            FACE_GATE_Init(localPort, null, null, null);
            FACE_GATE_SearchAllServer(5000, callbackServerFind);
        }

        /// <summary>
        /// Shuts down the native library; StartScan must run again before another search.
        /// </summary>
        public void StopScan()
        {
            FACE_GATE_UnInit();
        }

        /// <summary>
        /// Delegate type for Even_Scan, receiving one FaceDevListModel per device found.
        /// </summary>
        public delegate void ScanCallBack(FaceDevListModel mod);
    }
    /// <summary>
    /// Holds either a device reply deserialised from JSON or a failure built locally from an
    /// exception message.
    /// </summary>
    public class HQFaceResponse
    {
        public HQFaceResponse()
        {
        }

        /// <summary>
        /// Always creates info. With a null or empty err, Result and Detail stay unset; otherwise
        /// Result is "Fail" and Detail the message.
        /// </summary>
        public HQFaceResponse(string err)
        {
            info = new HQFaceResponseInfo();
            if (string.IsNullOrEmpty(err))
                return;
            info.Result = "Fail";
            info.Detail = err;
        }

        public HQFaceResponseInfo info { get; set; }

        public string code { get; set; }

        /// <summary>
        /// Success means Result equals "OK" ignoring case, so "ok" counts. It dereferences info and
        /// Result, so both must be set before it is read.
        /// </summary>
        public bool IsSuccess
        {
            get
            {
                return info.Result.Equals("OK", StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
