/*
 * Acts as a client for a park's HTTP interface. Each public method builds a parameter dictionary,
 * signs it with GetSign and adds the signature under "sign". It then posts the dictionary as JSON
 * through HttpRequest to a path on Domain and reads the "state" field of the JSON reply. Domain is
 * instance state on a shared singleton and has to be set to the target park's address before each
 * call. Exceptions are logged and turned into a placeholder model, an empty list or the exception
 * message. The string-returning methods return an empty string on success.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using QuameNex.Common;
using QuameNex.Common.Provider;
using QuameNex.Model;
using QuameNex.Model.Park;

namespace QuameNex.Bll.Park
{
    public class InterfaceHelper
    {
        public static InterfaceHelper Instance { get { return SingletonProvider<InterfaceHelper>.Instance; } }
        public string Domain { get; set; }
        /// <summary>
        /// 获取停车场对象
        /// </summary>
        /// <param name="parkId">停车场编号</param>
        /// <param name="ukey">秘钥</param>
        /// <returns></returns>
        public ParkingModel GetPark(string parkId, string ukey)
        {

            try
            {
                Dictionary<string, object> paras = new Dictionary<string, object> { { "parkid", parkId } };
                // The signature is computed before "sign" is added, so it covers only the business
                // parameters.
                string sign = GetSign(paras, ukey);
                paras.Add("sign", sign);
                string url = string.Format("http://{0}/zld/parkapi/syncParkInfo", Domain);
                var result = HttpRequest(paras, url);
                var obj = JSONhelper.DeserializeStringToDictionary<string, object>(result);
                // A state of "0" returns a model whose park_name holds the failure caption; any
                // other state deserializes the whole reply into ParkingModel. Callers detect
                // failure through park_name, not through null.
                if (obj["state"].ToString() == "0")
                {
                    return new ParkingModel { park_name = "同步失败" };
                }
                return JSONhelper.ConvertToObject<ParkingModel>(result);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                // On an exception, park_name carries a caption followed by the exception message,
                // again instead of null.
                return new ParkingModel { park_name = "同步异常：" + ex.Message };
            }
        }
        /// <summary>
        /// 获取车场下车道列表
        /// </summary>
        /// <param name="parkId"></param>
        /// <param name="ukey"></param>
        /// <returns></returns>
        public List<ChannelModel> GetChannel(string parkId, string ukey)
        {
            try
            {
                Dictionary<string, object> paras = new Dictionary<string, object> { { "parkid", parkId } };
                string sign = GetSign(paras, ukey);
                paras.Add("sign", sign);
                string url = string.Format("http://{0}/zld/parkapi/parkchannel", Domain);
                var obj = JSONhelper.DeserializeStringToDictionary<string, object>(HttpRequest(paras, url));
                // On a "0" state, the reply's errmsg is logged and an empty list is returned, so
                // callers see no channels rather than an error.
                if (obj["state"].ToString() == "0")
                {
                    LogHelper.logger.Error(string.Format("GetChannel({0})->{1}", parkId, obj["errmsg"].ToString()));
                    return new List<ChannelModel>();
                }
                var dic = JSONhelper.ConvertToObject<List<ChannelModel>>(obj["data"].ToString());
                // Each channel is stamped with the requested parkId, so later lookups by parkId,
                // such as those in DeleteByEmpIds, can match it.
                foreach (var item in dic)
                {
                    item.parkId = parkId;
                }
                return dic;
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new List<ChannelModel>();
            }
        }
        /// <summary>
        /// 操作车道
        /// </summary>
        /// <param name="channelid">通道编号</param>
        /// <param name="operate">操作类型0特殊开闸（车闸）、1出口剩余未收费</param>
        /// <param name="parkid">车场编号</param>
        /// <param name="ukey"></param>
        /// <returns></returns>
        public string OperateChannel(string channelid, int operate, string parkid, string ukey, string reason, bool waitResponse = true, int timeOut = 0)
        {

            try
            {
                // The channel's lcd value is sent as deviceip, so channelid has to match a valid
                // local channel. Otherwise channel is null, the dereference throws, and the catch
                // returns the exception message.
                var channel = ChannelBll.Instance.GetAllValid().FirstOrDefault(x => x.channelid == channelid);
                // The operator code and name come from LoginUtil._user, so this needs a logged-in
                // user.
                Dictionary<string, object> paras = new Dictionary<string, object>
                {
                    { "operate_code", LoginUtil._user.UserOperatorID},
                    { "operate_name", LoginUtil._user.TrueName},
                    { "deviceip", channel.lcd},
                    { "channelid", channelid},
                    { "command", operate},
                    { "parkid", parkid},
                    { "remark", reason},
                };
                string sign = GetSign(paras, ukey);
                paras.Add("sign", sign);
                string url = string.Format("http://{0}/zld/parkapi/openDoor", Domain);
                var obj = JSONhelper.DeserializeStringToDictionary<string, object>(HttpRequest(paras, url));
                // Unlike GetPark and GetChannel, success here is tested by state "1"; any other
                // state returns the reply's errmsg.
                if (obj["state"].ToString() == "1")
                {
                    return string.Empty;
                }
                return obj["errmsg"].ToString();
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return ex.Message;
            }
        }
        /// <summary>
        /// 外协车的添加/变更/删除
        /// </summary>
        /// <param name="car"></param>
        /// <param name="ukey"></param>
        /// <returns></returns>
        public string PostCarInfo(CarModel car, string ukey)
        {
            try
            {
                // Times are sent as a double count of seconds since the Unix epoch.
                // ToUniversalTime first converts a local or unspecified time to UTC, then the
                // epoch is subtracted, so ten seconds past the epoch in UTC gives 10.
                Dictionary<string, object> paras = new Dictionary<string, object>
                {
                    {"begin_time",  (ConvertHelper.ToDateTime(car.begin_time).ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds},//是  有效期起始时间戳，开始时间需小于等于截止时间
                    {"end_time", (ConvertHelper.ToDateTime(car.end_time).ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds},//是   有效期截止时间戳，截止时间为UI提交时间的次日凌晨00:00:00（例：UI提交时间为2016-3-31 17:10:33，截止时间则为2016-4-01 0:0:0）
                    {"user_name",  car.user_name},//是   车主姓名
                    {"user_no",  car.user_no},//是   工号（若无，则传“1”）
                    {"carnum",  car.carnum},//是   车牌号
                    {"tel",  car.tel},//是   车主电话
                    {"address",  car.address},//是   车主住址（若无，则传空）
                    {"car_type",  car.car_type},//是   车辆类型（参见附录-车辆类型）
                    {"opt_type",  car.opt_type},//是   操作类型（1添加，2变更（暂不使用），3删除）
                    {"car_state",  car.car_state},//是   状态（默认0）
                    {"parkid",  car.parkid},//是   车场编号
                    {"authchannel",  car.authchannel},//    授权通道（通道ID集合，逗号分开）
                    {"inmodel",  car.inmodel}//是   通行模式（0正常模式、1记名卡模式）
                };
                var sign = GetSign(paras, ukey);
                paras.Add("sign", sign);
                string url = string.Format("http://{0}/zld/parkapi/docarauth", Domain);
                var obj = JSONhelper.DeserializeStringToDictionary<string, object>(HttpRequest(paras, url));
                if (obj["state"].ToString() == "1")
                {
                    return string.Empty;
                }
                return obj["errmsg"].ToString();
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return ex.Message;
            }
        }
        /// <summary>
        /// 添加访客申请
        /// </summary>
        /// <param name="car"></param>
        /// <param name="ukey"></param>
        /// <returns></returns>
        public string AddVisitorCar(VisitorCarModel car, string ukey)
        {
            try
            {
                // StartTime and EndTime use the same epoch-seconds conversion as PostCarInfo.
                // appointmentReason packs VisitReason and AllowManyTimes as "^reason^1" or
                // "^reason^0", while reviewState and version are fixed values.
                Dictionary<string, object> paras = new Dictionary<string, object>
                {
                    {"parkid",  car.ParkId},//是   车场编号
                    {"carnum",  car.CarNo},//    车牌号码
                    {"startTime",  (ConvertHelper.ToDateTime(car.StartTime).ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds},//是   开始时间
                    {"endTime",  (ConvertHelper.ToDateTime(car.EndTime).ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds},//是   需要结束时间，单位秒
                    {"tels",  car.VisitorPhone},//是   访客手机号，多个用”，“隔开
                    {"visitorName",  car.EmpName},//是   访客被访者（被访者车牌，被访者）
                    {"userName",  car.VisitorName},//    访客姓名
                    {"appointmentReason",  string.Format("^{0}^{1}",car.VisitReason,car.AllowManyTimes?1:0)},//是   访客类型(访客申请不是填，访客审核才要填，接口固定格式)
                    {"reviewState",  1},//是   申请审核(1为可以申请 3纯临时车 需要停其他车场传3)
                    {"allowTime",  car.AllowOverHour},//    允许的过夜时间
                    {"releaseState",  car.ReleaseType},//    访客类型（0为放自己车辆出入，1为放整个车牌出入）
                    {"version",0}
                };
                var sign = GetSign(paras, ukey);
                paras.Add("sign", sign);
                string url = string.Format("http://{0}/zld/visitor/visitor", Domain);
                var obj = JSONhelper.DeserializeStringToDictionary<string, object>(HttpRequest(paras, url));
                if (obj["state"].ToString() == "1")
                {
                    return string.Empty;
                }
                return obj["errmsg"].ToString();
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return ex.Message;
            }
        }
        string userAgent = "Mozilla / 5.0(Windows NT 6.1; WOW64; Trident / 7.0; rv: 11.0) like Gecko";
        /// <summary>
        /// 使用hppt协议请求
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        private string HttpRequest(Dictionary<string, object> dic, string url)
        {
            // All parameters, including sign, are serialized into one JSON body and written as
            // UTF-8, and the reply is read whole as UTF-8 text. Network errors surface as
            // exceptions, which every public caller catches.
            var paraStr = JSONhelper.ObjToJson(dic);
            WebRequest request = WebRequest.Create(url);
            request.Method = "POST";
            //POST的数据类型要为 application/json
            request.ContentType = "application/json";
            using (Stream inputStream = request.GetRequestStream())
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(paraStr);
                //将转换为Json格式的字符串插入到请求的数据流中
                inputStream.Write(bytes, 0, bytes.Length);
            }
            // GetResponse throws a WebException for HTTP error statuses, so only successful
            // replies reach the reader.
            using (WebResponse response = request.GetResponse())
            {
                using (Stream outStream = response.GetResponseStream())
                {
                    using (StreamReader streamReader = new StreamReader(outStream, Encoding.UTF8))
                    {
                        string retString = string.Empty;
                        if (streamReader != null)
                        {
                            retString = streamReader.ReadToEnd();
                        }
                        return retString;
                    }
                }
            }
        }
        /// <summary>
        /// 检测停车场是否在线
        /// </summary>
        /// <param name="parkId"></param>
        /// <param name="ukey"></param>
        /// <returns></returns>
        public string CheckOnline(string parkId, string ukey)
        {
            try
            {
                Dictionary<string, object> paras = new Dictionary<string, object> { { "parkid", parkId } };
                string sign = GetSign(paras, ukey);
                paras.Add("sign", sign);
                // The heartbeat is posted to /monitor/heart rather than the zld paths the other
                // methods use; an empty return means the park answered with state "1".
                string url = string.Format("http://{0}/monitor/heart", Domain);
                var obj = JSONhelper.DeserializeStringToDictionary<string, object>(HttpRequest(paras, url));
                if (obj["state"].ToString() == "1")
                {
                    return string.Empty;
                }
                return obj["errmsg"].ToString();
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return ex.Message;
            }
        }
        private string GetSign(Dictionary<string, object> dic, string ukey)
        {
            // Parameters are sorted by key and joined as key=value with "&". The ukey is appended
            // with no separator, and the whole text is lowercased before clsEncrypt.GetMD5Hash.
            // For parkid "P1" and command 0 with ukey "K", the hashed text is
            // "command=0&parkid=p1k". Values are formatted through ToString, so the double
            // timestamps appear in their default text form.
            var signDic = dic.OrderBy(x => x.Key);

            StringBuilder sbSignBefore = new StringBuilder();

            foreach (var item in signDic)
            {
                sbSignBefore.Append(item.Key);
                sbSignBefore.Append("=");
                sbSignBefore.Append(item.Value);
                sbSignBefore.Append("&");
            }
            if (sbSignBefore.Length > 0)
            {
                // Drops the trailing "&" left by the loop; the length check skips this for an
                // empty dictionary.
                sbSignBefore.Remove(sbSignBefore.Length - 1, 1);
            }
            sbSignBefore.Append(ukey);

            string signString = clsEncrypt.GetMD5Hash(sbSignBefore.ToString().ToLower());
            return signString;
        }
    }
}
