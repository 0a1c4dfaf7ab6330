/*
 * Data classes for replies from a face-recognition device service and for the settings, version,
 * counters, person records and temperature readings it reports. LinuxFaceResponse wraps a reply:
 * the success string decides IsSuccess. ErrorMessage returns the reply's message or, when that is
 * empty, looks up a fixed text for the numeric result code and stores it back into message. The
 * remaining classes only hold values, and their constructors at most set string defaults.
 */
using QuameNex.Common;

namespace QuameNex.Bll.Face
{
    public class LinuxFaceResponse
    {
        /// <summary>
        /// Strings start empty and data as an empty array, so these four can be read without null
        /// checks; imageData stays null and count 0.
        /// </summary>
        public LinuxFaceResponse()
        {
            success = string.Empty;
            result = string.Empty;
            message = string.Empty;
            data = new LinuxFaceEmployee[] { };
        }
        /// <summary>
        /// Builds a local failure reply: result becomes -250 and message the given text, while
        /// success stays empty, so IsSuccess is false and ErrorMessage returns errorMsg unchanged.
        /// </summary>
        public LinuxFaceResponse(string errorMsg) : this()
        {
            result = "-250";
            message = errorMsg;
        }
        public string success { get; set; }
        public string result { get; set; }
        public string message { get; set; }
        /// <summary>
        /// Records carried by the reply; an empty array rather than null after construction unless
        /// replaced.
        /// </summary>
        public LinuxFaceEmployee[] data { get; set; }
        public string imageData { get; set; }
        public int count { get; set; }

        /// <summary>
        /// Only the exact string "1" counts as success; "true", "0" or an empty value all read as
        /// failure.
        /// </summary>
        public bool IsSuccess
        {
            get
            {
                return success == "1";
            }
        }
        /// <summary>
        /// Getter with a side effect: when message is empty the looked-up text is written into
        /// message, so later reads of message return it as well.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                if (!string.IsNullOrEmpty(message))
                {
                    return message;
                }
                message = ResolveError();
                return message;
            }
        }
        /// <summary>
        /// Turns the numeric code in result into a fixed description; every branch returns
        /// non-empty text.
        /// </summary>
        private string ResolveError()
        {
            // An empty or non-numeric result converts to 0, which maps to the success text.
            var code = ConvertHelper.ToInt32(result, 0);
            // Codes are zero or negative; -26 and -250 share the same text, and values between the
            // listed ones fall to the default.
            switch (code)
            {
                case 0:
                    return "成功";
                case -1:
                    return "功能未实现";
                case -2:
                    return "无效秘钥";
                case -3:
                    return "无效参数";
                case -4:
                    return "参数设置失败";
                case -5:
                    return "图片格式错误";
                case -6:
                    return "图片质量差";
                case -7:
                    return "图片尺寸错误";
                case -8:
                    return "图片解码失败";
                case -9:
                    return "YUV 格式类型错误";
                case -10:
                    return "升级传入的远程 URL 不可达";
                case -11:
                    return "升级文件下载未完成或者失败";
                case -12:
                    return "MD5 校验未通过";
                case -13:
                    return "人脸库数量超过限制";
                case -14:
                    return "未检测到人脸";
                case -15:
                    return "人脸过小";
                case -16:
                    return "人脸过大";
                case -17:
                    return "提取特征值失败";
                case -18:
                    return "人脸特征值写入数据库失败";
                case -19:
                    return "记录查询数据库操作失败";
                case -20:
                    return "记录删除数据库操作失败";
                case -21:
                    return "同步时间失败";
                case -22:
                    return "恢复出厂设置失败";
                case -23:
                    return "人脸删除失败";
                case -24:
                    return "设置权限失败";
                case -25:
                    return "删除权限失败";
                case -26:
                    return "其他错误";
                case -27:
                    return "无效 person_uuid";
                case -28:
                    return "未查询到符合条件的人脸";
                case -50:
                    return "指纹已满";
                case -100:
                    return "打开文件失败";
                case -101:
                    return "文件太大";
                case -102:
                    return "读取文件失败";
                case -103:
                    return "打开数据库失败";
                case -104:
                    return "操作数据库失败";
                case -105:
                    return "没有数据";
                case -106:
                    return "文件格式不正确";
                case -120:
                    return "算法模块初始化失败";
                case -121:
                    return "人脸置信度低";
                case -122:
                    return "活体检测失败";
                case -123:
                    return "人脸已注册";
                case -124:
                    return "检测口罩失败";
                case -125:
                    return "相同人脸";
                case -140:
                    return "系统设备错误";
                case -200:
                    return "常规错误";
                case -250:
                    return "其他错误";
                // Unlisted codes give a generic prefix followed by the number, e.g. -30 gives
                // 错误码-30.
                default:
                    return "错误码" + code.ToString();
            }
        }
    }
    /// <summary>
    /// Only dev_name and company_name get defaults, so reboot_time and recog_distance start null
    /// and every integer setting starts at 0.
    /// </summary>
    public class LinuxFaceDevConfig
    {
        public LinuxFaceDevConfig()
        {
            dev_name = string.Empty;
            company_name = string.Empty;
        }
        public string dev_name { get; set; }
        public string company_name { get; set; }
        public int show_ip { get; set; }
        public int show_mac_address { get; set; }
        public int show_frame { get; set; }
        public int show_rgb { get; set; }
        public int show_name { get; set; }
        public int show_pic { get; set; }
        public int show_card { get; set; }
        public int show_people_count { get; set; }
        public int hide_thumb { get; set; }
        public int permission_switch { get; set; }
        public int volume { get; set; }
        public int de_interval { get; set; }
        public int image_switch { get; set; }
        public int RecordCntAlarmPercent { get; set; }
        public int DelUserRecPercent { get; set; }
        public int DelAlarmRecPercent { get; set; }
        public int DelOperRecPercent { get; set; }
        public int RS485Addr { get; set; }
        public int RS485Mode { get; set; }
        public int LCDBrightness { get; set; }
        public int LEDBrightness { get; set; }
        public int LEDCtlMode { get; set; }
        public int OutputMode { get; set; }
        public int SelfLockType { get; set; }
        public int SelfLockDriveTime { get; set; }
        public int card_type { get; set; }
        public int wiegand_out { get; set; }
        public int out_content { get; set; }
        public int traffic_mode { get; set; }
        public int reboot_auto { get; set; }
        public string reboot_time { get; set; }
        public int sleep_time { get; set; }
        public int backlist_en { get; set; }
        public int log_en { get; set; }
        public string recog_distance { get; set; }
        public int liveness_level { get; set; }
        public int similarity_threshold { get; set; }
        public int similarity_threshold_mask { get; set; }
        public int ir_face_check_en { get; set; }
        public int witness_than_en { get; set; }
        public int idcard_verify_en { get; set; }
        public int witness_than_white_en { get; set; }
        public int witness_than_Threshold { get; set; }
        public int witness_than_timeout { get; set; }
        public int DelWitnessRecPercent { get; set; }
        public int witness_than_snap_en { get; set; }
        public int temperature_check_en { get; set; }
        public int temp_alarm_threshold { get; set; }
        public int temp_abnormal_pass { get; set; }
        public int no_facemask_stop_en { get; set; }
        public int DelTempRecPercent { get; set; }
        public int save_register_pic_en { get; set; }
    }
    /// <summary>
    /// All four strings start empty, so none is null after construction.
    /// </summary>
    public class LinuxFaceFirewareVersion
    {
        public LinuxFaceFirewareVersion()
        {
            Appfs_Ver = string.Empty;
            Model_Ver = string.Empty;
            mac = string.Empty;
            time = string.Empty;
        }
        public string Appfs_Ver { get; set; }
        public string Model_Ver { get; set; }
        public string mac { get; set; }
        public string time { get; set; }
    }

    /// <summary>
    /// Counters come in pairs, each count followed by its capacity such as UserCount and
    /// MaxUserCount; all start at 0.
    /// </summary>
    public class LinuxFaceStatus
    {
        public LinuxFaceStatus()
        {

        }
        public int UserCount { get; set; }
        public int MaxUserCount { get; set; }
        public int FaceCount { get; set; }
        public int MaxFaceCount { get; set; }
        public int CardCount { get; set; }
        public int MaxCardCount { get; set; }
        public int UserRecCount { get; set; }
        public int MaxUserRecCount { get; set; }
        public int AlarmRecCount { get; set; }
        public int MaxAlarmRecCount { get; set; }
        public int OperRecCount { get; set; }
        public int MaxOperRecCount { get; set; }
        public int BlackUserCount { get; set; }
        public int MaxBlackUserCount { get; set; }
        public int BlackCardCount { get; set; }
        public int MaxBlackCardCount { get; set; }
        public int CaptureFileCount { get; set; }
        public int MaxCaptureFileCount { get; set; }
    }

    /// <summary>
    /// No constructor, so every string starts null and checkMode and checkResult start at 0.
    /// </summary>
    public class LinuxFaceEmployee
    {
        public string card_no { get; set; }
        public string imageData { get; set; }
        public string name { get; set; }
        public string person_uuid { get; set; }

        /// <summary>
        /// 注册时间/识别时间
        /// 1970年东八区0:0:0为时间0 REQ格式：{"time":0} REP格式：{"time":1606878547}
        /// </summary>
        public string time { get; set; }
        public string operation { get; set; }
        public string gender { get; set; }
        public string nation { get; set; }
        public string birthday { get; set; }
        public string idCard { get; set; }
        public string address { get; set; }
        public string maker { get; set; }
        public string validity { get; set; }
        public string checkImageData { get; set; }
        public int checkMode { get; set; }
        public int checkResult { get; set; }
        public string checkTime { get; set; }
    }

    /// <summary>
    /// Two integer fields, both 0 until set.
    /// </summary>
    public class LinuxFaceTemperature
    {
        public LinuxFaceTemperature()
        {

        }
        public int AbnormalStat { get; set; }
        public int TemperatureValue { get; set; }
    }
}
