using System;
using QuameNex.Common;

namespace QuameNex.Bll.Face
{
    /// <summary>
    /// 华谦新式脸谱响应信息
    /// </summary>
    public class HQFaceResponseInfo
    {
        /// <summary>
        ///  错误代码（可空）
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// 详细信息（可空）
        /// </summary>
        public string Detail { get; set; }

        /// <summary>
        /// Readable error text for the reply. It is built from Detail only, and Result is never
        /// consulted.
        /// </summary>
        public string ErroMessage
        {
            get
            {
                // A non-empty, non-numeric Detail is taken as an already readable message and
                // returned unchanged. Anything else, including null or empty, goes through the
                // code lookup.
                if (!String.IsNullOrEmpty(Detail) && !Detail.IsNumeric())
                    return Detail;
                // Reading this property overwrites Detail with the resolved text. On the next read
                // Detail is non-numeric, so the lookup runs only once, but the raw code is lost
                // after the first read.
                return Detail = ResolveError();
            }
        }

        /// <summary>
        /// Maps the terminal's numeric error code to its Chinese message. The listed codes run from
        /// 461 to 482, and 469 to 472 fall through to the generic text.
        /// </summary>
        private string ResolveError()
        {
            // A null, empty or unparsable Detail falls back to 0 here, so the reply yields "错误码0"
            // rather than an empty message.
            int code = ConvertHelper.ToInt32(Detail, 0);
            switch (code)
            {
                case 461:
                    return "未知操作指令";
                case 462:
                    return "参数错误(缺少info)";
                case 463:
                    return "DeviceID不匹配";
                case 464:
                    return "未传入CustomizeID或不存 在";
                case 465:
                    return "未传入LibID或不存在";
                case 466:
                    return "未传入UUID或不存在";
                case 467:
                    return "未传入IdType或不存在";
                case 468:
                    return "图片Base64解码失败";
                case 473:
                    return "ID(RFCard)卡号已经存在";
                case 474:
                    return "韦根卡号已经存在";
                case 475:
                    return "人员名单已经存在";
                case 476:
                    return "添加图片为URL方式时，连 服务器IP失败";
                case 477:
                    return "未检测到人脸";
                case 478:
                    return "解析URI服务器地址错误获取WGFacilityCode错误";
                case 479:
                    return "添加图片为URL方式时，连接服务器IP失败";
                case 480:
                    return "获取URL图片数据过短";
                case 481:
                    return "未传入picinfo或picURI";
                case 482:
                    return "名单写入数据库失败";
            }
            // Codes missing from the table still produce a message, for example Detail "490" gives
            // "错误码490".
            return "错误码" + code;
        }

    }

    /// <summary>
    /// 机器状态
    /// </summary>
    public class HQFaceStatus
    {
        /// <summary>
        /// 名单库中最大人员数
        /// </summary>
        public int MaxListsNum { get; set; }

        /// <summary>
        /// 名单库中人员数
        /// </summary>
        public int PersonNum { get; set; }
    }

    /// <summary>
    /// 网络配置
    /// </summary>
    public class HQFaceNetConfig
    {
        /// <summary>
        /// 机器IP地址
        /// </summary>
        public string IPAddr { get; set; }

        /// <summary>
        /// 机器子网掩码
        /// </summary>
        public string Submask { get; set; }

        /// <summary>
        /// 机器网关地址
        /// </summary>
        public string Gateway { get; set; }

        /// <summary>
        /// 机器监听端口
        /// </summary>
        public int ListenPort { get; set; }

        /// <summary>
        /// 机器web服务器端口
        /// </summary>
        public int WebPort { get; set; }
    }

    /// <summary>
    /// 显示相关配置
    /// </summary>
    public class HQFaceDisplayConfig
    {
        /// <summary>
        /// 是后隐藏IP地址 0-不隐藏 1-隐藏
        /// </summary>
        public int IPHide { get; set; }

        /// <summary>
        /// 通过时是否显示设备编号 0-不显示 1-显示
        /// </summary>
        public int IsShowDeviceID { get; set; }

        /// <summary>
        /// 比中时要不要显示正脸照片 0-不显示 1-显示
        /// </summary>
        public int DisplayPicture { get; set; }

        /// <summary>
        /// 音量 0-6
        /// </summary>
        public int Volume { get; set; }
    }

    /// <summary>
    /// 系统相关配置
    /// </summary>
    public class HQFaceSysCfg
    {
        /// <summary>
        /// 活体模式 0-关闭 1-注册到显示之间 2-识别到显示之间 3-定时点关闭 4-显示到下次识别之间
        /// </summary>
        public int LiveDetectType { get; set; }

        /// <summary>
        /// 活体开启示效果 活体定时器开启时间（例：0808）
        /// </summary>
        public string LiveDetectTimeBeg { get; set; }

        /// <summary>
        /// 活体定时器关闭时间（例：0808）
        /// </summary>
        public string LiveDetectTimeEnd { get; set; }

        /// <summary>
        /// 并光灯模式 0-关闭 1-常开 2-按人脸开启 3-定时
        /// </summary>
        public int LedLightType { get; set; }

        /// <summary>
        /// 开灯时间（例：0808）
        /// </summary>
        public string LedTimeBeg { get; set; }

        /// <summary>
        /// 关灯时间（例：0808）
        /// </summary>
        public string LedTimeEnd { get; set; }

        /// <summary>
        /// 用灯光类型为按人脸时有效，有人脸后灯光开启时间
        /// </summary>
        public int LedDisableAfterSec { get; set; }

        /// <summary>
        /// 息屏模式 0-关闭 1-打开
        /// </summary>
        public int LcdBLDisable { get; set; }

        /// <summary>
        /// 无人脸时息屏时间 秒
        /// </summary>
        public int LcdBLDisableAfterSec { get; set; }
    }

    /// <summary>
    /// 综合配置
    /// </summary>
    public class HQFaceGeneralConfig
    {
        /// <summary>
        /// 每周重启日期 0-7 0不开启
        /// </summary>
        public int AutoRebootDay { get; set; }

        /// <summary>
        /// 重启的小时 0-23 0不开启
        /// </summary>
        public int AutoRebootHour { get; set; }
    }

    /// <summary>
    /// Identity reported by the terminal.
    /// </summary>
    public class HQFaceSysInfo
    {
        /// <summary>
        /// This is kept as an int, while the error table treats a DeviceID mismatch (463) as its
        /// own failure.
        /// </summary>
        public int DeviceID { get; set; }

        public string Version { get; set; }
    }
}
