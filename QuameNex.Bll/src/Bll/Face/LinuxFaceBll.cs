/*
 * Wraps the HTTP interface of a face-recognition terminal. Each public method fills one of three
 * URL templates (device, people or records) with the device IP and an action name. It collects
 * form fields in a dictionary, posts them with FormUpload.MultipartFormDataPost, and hands the
 * reply to JSONhelper to build a model object. Every method sends the device password, as
 * old_password in UpdatePwd and as password everywhere else. Most methods catch every exception,
 * log it to LogHelper.logger and return an object built from the message, so callers inspect the
 * result instead of catching; GetTemperature and GetConfig let exceptions through, and Restart and
 * Update return nothing. The class keeps no per-call state: its fields are fixed templates, a user
 * agent and two timeouts that every method only reads.
 */
using QuameNex.Common;
using QuameNex.Common.Provider;
using QuameNex.Dal;
using QuameNex.Model;
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;

namespace QuameNex.Bll.Face
{
    /// <summary>
    /// 人脸机业务逻辑
    /// </summary>
    public class LinuxFaceBll
    {
        /// <summary>
        /// Every caller using Instance shares one object from SingletonProvider. The shown methods
        /// only read the URL templates, user agent and timeouts and never assign any field, so
        /// calls aimed at different devices do not affect each other through this object.
        /// </summary>
        public static LinuxFaceBll Instance { get { return SingletonProvider<LinuxFaceBll>.Instance; } }

        //api路径
        string api_Device = "http://{0}:8090/v1/device/{1}";

        //api路径
        string api_People = "http://{0}:8090/v1/people/{1}";

        //api路径
        string api_Record = "http://{0}:8090/v1/device/records/{1}";

        /// <summary>
        ///设置用户代理
        /// </summary>
        string userAgent = "Mozilla / 5.0(Windows NT 6.1; WOW64; Trident / 7.0; rv: 11.0) like Gecko";

        /// <summary>
        /// 连接超时
        /// </summary>
        int timeOut = 3000;

        /// <summary>
        /// 搜索连接超时
        /// </summary>
        int timeOut_Search = 5000;


        /// <summary>
        /// 修改机器密码
        /// </summary>
        /// <param name="ip">机器IP</param>
        /// <param name="newPwd">新密码</param>
        /// <param name="oldPwd">旧密码</param>
        /// <returns></returns>
        public LinuxFaceResponse UpdatePwd(string ip, string newPwd, string oldPwd = "12345678")
        {
            // Unlike every other method here, the current password travels as old_password rather
            // than password, next to new_password. When the caller omits oldPwd, the default in
            // the signature is what gets sent. Any exception from the request or from parsing is
            // logged and turned into a LinuxFaceResponse built from ex.Message, so a failure shows
            // up in the returned object instead of being thrown.
            try
            {
                // string.Format puts ip into {0} of api_Device and the action into {1}. The
                // request therefore goes to the device-group path ending in password/update on the
                // host named by ip. ip is used exactly as given, with no check of its form.
                string api_url = string.Format(api_Device, ip, "password/update");
                // Each form field is added with Dictionary.Add, so a key can appear only once per
                // request. The value type is object, so plain strings, boxed ints and file parts
                // can be mixed in one request, as other methods below do.
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("old_password", oldPwd);
                formDic.Add("new_password", newPwd);
                // The fourth argument is true in this call and in most others; only Restart and
                // Update pass false. The last argument is timeOut, the shorter of the two timeout
                // fields, which every non-listing call uses. The value returned, held in path, is
                // the device reply that gets parsed on the next line.
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                // Parsing happens inside the try, so if JSONhelper throws on the reply, the method
                // ends in the catch block exactly as it would for a network failure.
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                // The same catch shape repeats through the class: log the whole exception, then
                // return a response that carries only the message text.
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 立即抓拍（仅抓拍）
        /// </summary>
        /// <param name="ip">机器IP</param>
        /// <param name="Pwd">机器密码</param>
        /// <returns></returns>
        public LinuxFaceResponse TakePhoto(string ip, string Pwd)
        {
            // Sends only the password to take_photo. The reply is parsed as a LinuxFaceResponse,
            // and the shared catch turns any failure into a message-only response.
            try
            {
                string api_url = string.Format(api_Device, ip, "take_photo");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                // The returned error holds only ex.Message; the stack trace exists only in the log
                // entry written on the line above.
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 获取最近一次抓拍
        /// </summary>
        /// <param name="ip">机器IP</param>
        /// <param name="Pwd">机器密码</param>
        /// <returns></returns>
        public LinuxFaceResponse GetLastCapture(string ip, string Pwd)
        {
            // Same single-field request as TakePhoto, but posted to last_verify_photo. Whatever
            // the device reports about its latest capture is read through the parsed
            // LinuxFaceResponse.
            try
            {
                string api_url = string.Format(api_Device, ip, "last_verify_photo");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 获取体温
        /// </summary>
        /// <param name="ip">机器IP</param>
        /// <param name="Pwd">机器密码</param>
        /// <returns></returns>
        public LinuxFaceTemperature GetTemperature(string ip, string Pwd)
        {
            // There is no try/catch here, so a failed request, a bad reply or a parse error
            // reaches the caller as an exception rather than as an error object. The reply is
            // parsed as LinuxFaceTemperature, not LinuxFaceResponse.
            string api_url = string.Format(api_Device, ip, "get_temperature");
            Dictionary<string, object> formDic = new Dictionary<string, object>();
            formDic.Add("password", Pwd);
            var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
            return JSONhelper.JsonToObj<LinuxFaceTemperature>(path);
        }

        /// <summary>
        /// 设置网络参数
        /// </summary>
        /// <param name="ip">机器IP</param>
        /// <param name="Pwd">机器密码</param>
        /// <param name="newIP">机器设置IP</param>
        /// <param name="gate">网关</param>
        /// <param name="mask">掩码</param>
        /// <param name="udpServerIp">通信IP</param>
        /// <param name="udpServerPort">通信端口</param>
        /// <returns></returns>
        public LinuxFaceResponse NetConfig(string ip, string Pwd, string newIP, string gate, string mask, string udpServerIp, int udpServerPort,string mac="")
        {
            // newIP need not equal ip: ip is where this request is sent, and newIP is the address
            // being written into the device. dhcp is always sent as "0" and both DNS entries are
            // fixed values. Only the address, gateway, mask and UDP target come from the caller.
            try
            {
                string api_url = string.Format(api_Device, ip, "net_config");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                formDic.Add("dhcp", "0");
                formDic.Add("ip_addr", newIP);
                formDic.Add("gateway", gate);
                formDic.Add("subnet_mask", mask);
                formDic.Add("dns1", "8.8.8.8");
                formDic.Add("dns2", "114.114.114.114");
                formDic.Add("udp_server_ip", udpServerIp);
                // The port is an int turned into text, so 9999 becomes "9999". The other arguments
                // are strings passed unchanged, so empty or null values go to FormUpload as they
                // are.
                formDic.Add("udp_server_port", udpServerPort.ToString());
                // mac is optional. With the default "" or with null, no mac key is added at all,
                // so the device receives no mac field rather than an empty one.
                if (!string.IsNullOrEmpty(mac))
                {
                    formDic.Add("mac",mac);
                }
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 获取设备参数
        /// </summary>
        /// <param name="ip">机器IP</param>
        /// <param name="Pwd">机器密码</param>
        /// <returns></returns>
        public LinuxFaceDevConfig GetConfig(string ip, string Pwd)
        {
            // No try/catch, like GetTemperature, so exceptions propagate to the caller. The reply
            // is parsed into LinuxFaceDevConfig, the same type DevConfig takes as input.
            string api_url = string.Format(api_Device, ip, "get_system_param");
            Dictionary<string, object> formDic = new Dictionary<string, object>();
            formDic.Add("password", Pwd);
            var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
            return JSONhelper.JsonToObj<LinuxFaceDevConfig>(path);
        }

        /// <summary>
        /// 设置相似度阈值
        /// </summary>
        /// <param name="ip">机器IP</param>
        /// <param name="Pwd">机器密码</param>
        /// <param name="threshold">相似度阈值</param>
        /// <param name="livenessLevel"></param>
        /// <param name="recogDistance"></param>
        /// <returns></returns>
        public LinuxFaceResponse ThresholdConfig(string ip, string Pwd, int threshold, int livenessLevel, string recogDistance,int thresholdMask)
        {
            // Every numeric argument is converted with ToString before sending. thresholdMask goes
            // out as similarity_threshold_mask, beside the plain similarity_threshold.
            try
            {
                string api_url = string.Format(api_Device, ip, "threshold");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                formDic.Add("similarity_threshold", threshold.ToString());
                formDic.Add("similarity_threshold_mask", thresholdMask.ToString());
                formDic.Add("liveness_level", livenessLevel.ToString());
                // Only the exact text ">2m" is rewritten, becoming "gt_2m". Any other value, for
                // example "1m", is sent unchanged, and so is null.
                formDic.Add("recog_distance", recogDistance == ">2m" ? "gt_2m" : recogDistance);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                // The raw reply is written to the face log before parsing. It is therefore kept
                // even if the next line throws and the method returns an error response instead.
                LogHelper.logger_Face.Info(string.Format("Linux人脸设置阈值参数：{0}", path));
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 设置其他参数
        /// </summary>
        /// <param name="ip">机器IP</param>
        /// <param name="Pwd">机器密码</param>
        /// <param name="config">设备配置</param>
        /// <returns></returns>
        public LinuxFaceResponse DevConfig(string ip, string Pwd, LinuxFaceDevConfig config)
        {
            // Copies the listed properties of config into form fields and posts them together to
            // dev_config. A null config throws at the first property read and ends in the catch
            // block. Every property is always sent, so a value the caller left at its default is
            // sent with that default, not skipped. Most properties go through ToString;
            // company_name and dev_name are added as they are.
            try
            {
                string api_url = string.Format(api_Device, ip, "dev_config");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("company_name", config.company_name);
                formDic.Add("LCDBrightness", config.LCDBrightness.ToString());
                formDic.Add("LEDBrightness", config.LEDBrightness.ToString());
                formDic.Add("LEDCtlMode", config.LEDCtlMode.ToString());
                formDic.Add("show_ip", config.show_ip.ToString());
                formDic.Add("show_people_count", config.show_people_count.ToString());
                formDic.Add("hide_thumb", config.hide_thumb.ToString());

                formDic.Add("show_mac_address", config.show_mac_address.ToString());
                formDic.Add("show_frame", config.show_frame.ToString());
                formDic.Add("show_rgb", config.show_rgb.ToString());
                formDic.Add("show_name", config.show_name.ToString());
                formDic.Add("show_pic", config.show_pic.ToString());
                formDic.Add("show_card", config.show_card.ToString());


                // password sits in the middle of the field list. Each key here is added only once;
                // a repeated key would make Dictionary.Add throw and the whole call would return
                // an error response.
                formDic.Add("password", Pwd);
                formDic.Add("dev_name", config.dev_name);
                formDic.Add("permission_switch", config.permission_switch.ToString());
                formDic.Add("volume", config.volume.ToString());
                formDic.Add("de_interval", config.de_interval.ToString());
                formDic.Add("image_switch", config.image_switch.ToString());
                formDic.Add("RecordCntAlarmPercent", config.RecordCntAlarmPercent.ToString());
                formDic.Add("DelUserRecPercent", config.DelUserRecPercent.ToString());
                formDic.Add("DelAlarmRecPercent", config.DelAlarmRecPercent.ToString());
                formDic.Add("DelOperRecPercent", config.DelOperRecPercent.ToString());
                formDic.Add("RS485Addr", config.RS485Addr.ToString());
                formDic.Add("RS485Mode", config.RS485Mode.ToString());
                formDic.Add("OutputMode", config.OutputMode.ToString());
                formDic.Add("SelfLockType", config.SelfLockType.ToString());
                formDic.Add("SelfLockDriveTime", config.SelfLockDriveTime.ToString());
                formDic.Add("card_type", config.card_type.ToString());
                formDic.Add("wiegand_out", config.wiegand_out.ToString());
                formDic.Add("out_content", config.out_content.ToString());
                formDic.Add("traffic_mode", config.traffic_mode.ToString());
                formDic.Add("reboot_auto", config.reboot_auto.ToString());
                formDic.Add("reboot_time", config.reboot_time.ToString());
                formDic.Add("sleep_time", config.sleep_time.ToString());
                formDic.Add("backlist_en", config.backlist_en.ToString());
                formDic.Add("log_en", config.log_en.ToString());
                formDic.Add("save_register_pic_en", config.save_register_pic_en.ToString());
                formDic.Add("ir_face_check_en", config.ir_face_check_en.ToString());
                formDic.Add("idcard_verify_en", config.idcard_verify_en.ToString());
                formDic.Add("witness_than_en", config.witness_than_en.ToString());
                formDic.Add("witness_than_white_en", config.witness_than_white_en.ToString());
                formDic.Add("witness_than_Threshold", config.witness_than_Threshold.ToString());
                formDic.Add("witness_than_timeout", config.witness_than_timeout.ToString());
                formDic.Add("DelWitnessRecPercent", config.DelWitnessRecPercent.ToString());
                formDic.Add("witness_than_snap_en", config.witness_than_snap_en.ToString());
                formDic.Add("temperature_check_en", config.temperature_check_en.ToString());
                formDic.Add("temp_alarm_threshold", config.temp_alarm_threshold.ToString());
                formDic.Add("temp_abnormal_pass", config.temp_abnormal_pass.ToString());
                formDic.Add("no_facemask_stop_en", config.no_facemask_stop_en.ToString());
                formDic.Add("DelTempRecPercent", config.DelTempRecPercent.ToString());


                // Uses the standard timeOut even though this request carries far more fields than
                // any other in the class.
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                // As in ThresholdConfig, the raw reply is logged to the face log before it is
                // parsed.
                LogHelper.logger_Face.Info(string.Format("Linux人脸设置系统参数：{0}", path));
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 新增人员
        /// </summary>
        /// <param name="ip">机器IP</param>
        /// <param name="Pwd">机器密码</param>
        /// <param name="person_uuid">人员ID</param>
        /// <param name="card_no">卡号</param>
        /// <param name="name">姓名</param>
        /// <param name="image">图片路径</param>
        /// <param name="userType">人员类型</param>
        /// <param name="userPwd">密码</param>
        /// <param name="isVisitor">是否到期处理</param>
        /// <param name="endTime">到期时间</param>
        /// <returns></returns>
        public LinuxFaceResponse AddPeople(string ip, string Pwd, string person_uuid, string card_no, string name, string image, string userType, string userPwd, bool isVisitor = false, string endTime = "")
        {
            // Builds one request holding the person's fields plus the photo. card_no, name and
            // userType are always sent. user_password and user_validity are added only when they
            // are non-empty, so an empty value means the key is absent, not blank.
            try
            {
                string api_url = string.Format(api_People, ip, "add");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                formDic.Add("person_uuid", person_uuid);
                formDic.Add("card_no", card_no);
                formDic.Add("name", name);
                formDic.Add("type", userType);
                if (!string.IsNullOrEmpty(userPwd))
                {
                    formDic.Add("user_password", userPwd);
                }
                // user_type comes from isVisitor, not from userType: true gives the int 1 and
                // false gives 0. It is added as a boxed int rather than a string, so its form text
                // depends on FormUpload. userType itself is sent under the key type.
                formDic.Add("user_type", isVisitor ? 1 : 0);
                if (!string.IsNullOrEmpty(endTime))
                {
                    formDic.Add("user_validity", endTime);
                }
                // The image is read from disk only after the other fields are collected. A missing
                // or unreadable file throws here and is returned as an error response, so nothing
                // is posted. The upload name is person_uuid plus ".jpg", for example "A001" gives
                // "A001.jpg", whatever the file's real extension.
                formDic.Add("image", new FormUpload.FileParameter(File.ReadAllBytes(image), person_uuid + ".jpg"));
                // Adding a person uses the shorter timeOut even with an image attached; only the
                // listing calls use timeOut_Search.
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 添加展示图片
        /// </summary>
        /// <param name="ip">机器IP</param>
        /// <param name="Pwd">机器密码</param>
        /// <param name="person_uuid">人员ID</param>
        /// <param name="image">图片路径</param>
        /// <returns></returns>
        public LinuxFaceResponse AddShowPic(string ip, string Pwd, string person_uuid, string image)
        {
            // Sends an extra picture for an existing person_uuid to add_show_pic. The file is read
            // and named as in AddPeople, person_uuid plus ".jpg", and a missing file likewise ends
            // in an error response.
            try
            {
                string api_url = string.Format(api_People, ip, "add_show_pic");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                formDic.Add("person_uuid", person_uuid);
                formDic.Add("image", new FormUpload.FileParameter(File.ReadAllBytes(image), person_uuid + ".jpg"));
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 删除展示图片
        /// </summary>
        /// <param name="ip">机器IP</param>
        /// <param name="Pwd">机器密码</param>
        /// <param name="person_uuid">人员ID</param>
        /// <returns></returns>
        public LinuxFaceResponse DelShowPic(string ip, string Pwd, string person_uuid)
        {
            // Needs only the password and person_uuid; no file is read, so this reverses
            // AddShowPic without touching disk.
            try
            {
                string api_url = string.Format(api_People, ip, "del_show_pic");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                formDic.Add("person_uuid", person_uuid);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 删除人员
        /// </summary>
        /// <param name="ip">机器IP</param>
        /// <param name="Pwd">机器密码</param>
        /// <param name="person_uuid">人员ID</param>
        /// <returns></returns>
        public LinuxFaceResponse DeletePeople(string ip, string Pwd, string person_uuid)
        {
            // Removes one person by person_uuid. ClearPeople is the variant without a uuid, and it
            // targets delete_all instead.
            try
            {
                string api_url = string.Format(api_People, ip, "delete");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                formDic.Add("person_uuid", person_uuid);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 删除所有人员
        /// </summary>
        /// <param name="ip">机器IP</param>
        /// <param name="Pwd">机器密码</param>
        /// <returns></returns>
        public LinuxFaceResponse ClearPeople(string ip, string Pwd)
        {
            // Posts only the password to delete_all in the people group, so the scope is decided
            // by the action alone. There is no confirmation step in this method.
            try
            {
                string api_url = string.Format(api_People, ip, "delete_all");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 根据人员ID 获取人员信息
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="Pwd">机器密码</param>
        /// <param name="id">人员ID</param>
        /// <returns></returns>
        public LinuxFaceResponse GetPeopleById(string ip, string Pwd, string id)
        {
            // Unlike the other methods, this one first splits the reply into a string-keyed
            // dictionary. That lets result, success and data be handled separately before building
            // the response.
            try
            {
                string api_url = string.Format(api_People, ip, "get_by_uuid");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                formDic.Add("person_uuid", id);
                var result = JSONhelper.DeserializeStringToDictionary<string, object>(FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut));
                var rsp = new LinuxFaceResponse();
                // Indexing a missing key throws KeyNotFoundException, and a null value throws on
                // ToString; both end in the catch block. result and success are copied as text,
                // and IsSuccess on the response decides whether to continue.
                rsp.result = result["result"].ToString();
                rsp.success = result["success"].ToString();
                // When the device reports failure, data is left unset and the response carries
                // only result and success.
                if (!rsp.IsSuccess)
                {
                    return rsp;
                }
                // data is turned back into a string and parsed a second time, as a single
                // LinuxFaceEmployee. It is then wrapped in a one-element array, so callers read
                // the person through rsp.data as an array with exactly one entry.
                var emp = JSONhelper.JsonToObj<LinuxFaceEmployee>(result["data"].ToString());
                rsp.data = new LinuxFaceEmployee[] { emp };
                return rsp;
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 获取全部人员
        /// </summary>
        /// <param name="ip">机器IP</param>
        /// <param name="Pwd">机器密码</param>
        /// <returns></returns>
        public LinuxFaceResponse GetAllPeople(string ip, string Pwd, int pageIndex, int pageSize)
        {
            // page and per_page go out as strings, so pageIndex 2 and pageSize 50 send "2" and
            // "50". There is no range check, so zero or negative values reach the device as given.
            try
            {
                string api_url = string.Format(api_People, ip, "get_all");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                formDic.Add("page", pageIndex.ToString());
                formDic.Add("per_page", pageSize.ToString());
                // This is one of the calls that passes timeOut_Search instead of timeOut, giving
                // list requests the larger of the two values.
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut_Search);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 根据时间获取人员
        /// </summary>
        /// <param name="ip">机器IP</param>
        /// <param name="Pwd">机器密码</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">页数</param>
        /// <param name="startTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <returns></returns>
        public LinuxFaceResponse GetPeopleByTime(string ip, string Pwd, int pageIndex, int pageSize, string startTime, string endTime)
        {
            // Same paging as GetAllPeople, plus start_time and end_time. Both are the caller's
            // strings, with no parsing and no check that start comes before end.
            try
            {
                string api_url = string.Format(api_People, ip, "get_all_by_time");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                formDic.Add("page", pageIndex.ToString());
                formDic.Add("per_page", pageSize.ToString());
                formDic.Add("start_time", startTime);
                formDic.Add("end_time", endTime);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut_Search);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 根据姓名获取人员
        /// </summary>
        /// <param name="ip">机器IP</param>
        /// <param name="Pwd">机器密码</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">页数</param>
        /// <param name="name">姓名</param>
        /// <returns></returns>
        public LinuxFaceResponse GetPeopleByName(string ip, string Pwd, int pageIndex, int pageSize, string name)
        {
            // Same paging, plus a name filter sent as given. How the device matches the name is
            // not decided here.
            try
            {
                string api_url = string.Format(api_People, ip, "get_all_by_name");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                formDic.Add("page", pageIndex.ToString());
                formDic.Add("per_page", pageSize.ToString());
                formDic.Add("name", name);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut_Search);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 根据ID 设置黑名单
        /// </summary>
        /// <param name="ip">机器ip</param>
        /// <param name="Pwd"></param>
        /// <param name="id"></param>
        /// <param name="operation">0 1</param>
        /// <returns></returns>
        public LinuxFaceResponse UpdateBlackById(string ip, string Pwd, string id, int operation)
        {
            // operation is sent as its decimal text, so 1 becomes "1". The method does not
            // restrict it to the values named in the doc comment, so any int reaches the device.
            try
            {
                string api_url = string.Format(api_People, ip, "update_black_user");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                formDic.Add("person_uuid", id);
                formDic.Add("operation", operation.ToString());
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 根据卡号设置黑名单
        /// </summary>
        /// <param name="ip">机器IP</param>
        /// <param name="Pwd">机器密码</param>
        /// <param name="card">卡号</param>
        /// <param name="operation">0/1</param>
        /// <returns></returns>
        public LinuxFaceResponse UpdateBlackByCard(string ip, string Pwd, string card, int operation)
        {
            // Same as UpdateBlackById, but keyed by card_no instead of person_uuid and posted to
            // update_black_card.
            try
            {
                string api_url = string.Format(api_People, ip, "update_black_card");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                formDic.Add("card_no", card);
                formDic.Add("operation", operation.ToString());
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        //验证
        #region "见证比对"
        /// <summary>
        /// 登记身份证
        /// </summary>
        /// <param name="ip">机器IP</param>
        /// <param name="Pwd">机器密码</param>
        /// <param name="id_number"></param>
        /// <param name="name"></param>
        /// <param name="validity_time"></param>
        /// <returns></returns>
        public LinuxFaceResponse SignIDCard(string ip, string Pwd, string id_number, string name, string validity_time)
        {
            // All three ID-card fields are strings passed through unchanged. validity_time is not
            // parsed or checked here.
            try
            {
                string api_url = string.Format(api_People, ip, "add_idcard");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                formDic.Add("id_number", id_number);
                formDic.Add("name", name);
                formDic.Add("validity_time", validity_time);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 删除身份证
        /// </summary>
        /// <param name="ip">机器IP</param>
        /// <param name="Pwd">机器密码</param>
        /// <param name="id_number">身份证号码</param>
        /// <returns></returns>
        public LinuxFaceResponse DeleteIDCard(string ip, string Pwd, string id_number)
        {
            // Deletes by id_number alone; the number is not validated before it is sent.
            try
            {
                string api_url = string.Format(api_People, ip, "delete_idcard");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                formDic.Add("id_number", id_number);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 查看身份证
        /// </summary>
        /// <param name="ip">机器IP</param>
        /// <param name="Pwd">机器密码</param>
        /// <param name="page"></param>
        /// <param name="per_page"></param>
        /// <param name="id_number"></param>
        /// <returns></returns>
        public LinuxFaceResponse SelectIDCard(string ip, string Pwd, int page, int per_page, string id_number)
        {
            // Pages with page and per_page like the people lists, but uses the shorter timeOut
            // rather than timeOut_Search.
            try
            {
                string api_url = string.Format(api_People, ip, "select_idcard");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                formDic.Add("page", page.ToString());
                formDic.Add("per_page", per_page.ToString());
                formDic.Add("id_number", id_number);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 添加指纹
        /// </summary>
        /// <param name="ip">机器IP</param>
        /// <param name="Pwd">机器密码</param>
        /// <param name="person_uuid"></param>
        /// <param name="fingerData"></param>
        /// <param name="isForce"></param>
        /// <returns></returns>
        public LinuxFaceResponse AddFinger(string ip, string Pwd, string person_uuid, string fingerData, int isForce)
        {
            // fingerData is sent as a plain string field, not as a file part. isForce goes out
            // under is_alarm_finger as its decimal text, so 1 becomes "1".
            try
            {
                string api_url = string.Format(api_People, ip, "add_fingerprint");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                formDic.Add("person_uuid", person_uuid);
                formDic.Add("finger_data", fingerData);
                formDic.Add("is_alarm_finger", isForce.ToString());
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 删除指纹
        /// </summary>
        /// <param name="ip">机器IP</param>
        /// <param name="Pwd">机器密码</param>
        /// <param name="person_uuid">人员ID</param>
        /// <returns></returns>
        public LinuxFaceResponse DeleteFinger(string ip, string Pwd, string person_uuid)
        {
            // Sends only person_uuid with no finger index, so the request names a person rather
            // than a single finger.
            try
            {
                string api_url = string.Format(api_People, ip, "delete_fingerprint");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                formDic.Add("person_uuid", person_uuid);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }
        #endregion
        //设备Api
        #region "设备Api"

        /// <summary>
        /// 清除注册信息 取值范围[0, 1023].
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="Pwd"></param>
        /// <param name="level"></param>
        /// <param name="person_uuid"></param>
        /// <param name="start_time"></param>
        /// <param name="end_time"></param>
        /// <returns></returns>
        public LinuxFaceResponse ClearData(string ip, string Pwd, int level, string person_uuid, string start_time, string end_time)
        {
            // Every filter field is always added, even when the caller passes empty or null
            // strings. The device therefore receives level, person_uuid, start_time and end_time
            // on each call, with level as its decimal text.
            try
            {
                string api_url = string.Format(api_Device, ip, "clear_data");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                formDic.Add("level", level.ToString());
                formDic.Add("person_uuid", person_uuid);
                formDic.Add("start_time", start_time);
                formDic.Add("end_time", end_time);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 重启设备
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="Pwd"></param>
        /// <returns></returns>
        public void Restart(string ip, string Pwd)
        {
            // Returns void and passes false as the fourth argument, and the value returned by the
            // post is never read. The caller therefore gets no reply from the device.
            try
            {
                string api_url = string.Format(api_Device, ip, "restart");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, false, string.Empty, timeOut);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed. An unreachable device looks the same to
                // the caller as one that accepted the restart.
                LogHelper.logger.Error(ex);
            }
        }

        /// <summary>
        /// 重置设备
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="Pwd"></param>
        /// <returns></returns>
        public LinuxFaceResponse ResetFactorySettings(string ip, string Pwd)
        {
            // Posts only the password. Unlike Restart, the reply is parsed and returned, so the
            // caller can see the device's answer.
            try
            {
                string api_url = string.Format(api_Device, ip, "reset_factory_settings");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 校准机器时间
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="Pwd"></param>
        /// <param name="ntp">是否启用网络对时 true为使用ntp 为false 使用True使用|FALSE不使用</param>
        /// <param name="time">系统时间 格式: 年月日时分秒，精确到秒，如20120514103808表示2012年5月14日10时38分08秒, 24小时制</param>
        /// <returns></returns>
        public LinuxFaceResponse SyncTime(string ip, string Pwd, int ntp, string time)
        {
            // ntp is an int sent as its decimal text, and time is sent as given. The format
            // described in the doc comment is not checked here.
            try
            {
                string api_url = string.Format(api_Device, ip, "timesync");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                formDic.Add("ntp", ntp.ToString());
                formDic.Add("time", time);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 升级
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="Pwd"></param>
        /// <param name="fileName"></param>
        public void Update(string ip, string Pwd, string fileName, string version, string MD5, string forceUpdate)
        {
            // Like Restart, this returns nothing and passes false as the fourth argument. Failures
            // reach only the log, never the caller.
            try
            {
                string api_url = string.Format(api_Device, ip, "update");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                // The whole file is read into memory once. The same bytes supply both the upload
                // part and FileSize, so the reported size always matches what is sent.
                var bytes = File.ReadAllBytes(fileName);
                // The upload name is the text after the last backslash, so "C:\fw\pkg.bin" gives
                // "pkg.bin". A path with no backslash, such as one using only forward slashes, is
                // kept whole.
                formDic.Add("File", new FormUpload.FileParameter(bytes, fileName.Split('\\').Last()));
                formDic.Add("NewVersion", version);
                // FileSize is added as the int byte count, for example 1048576 for a file of 1024
                // × 1024 bytes, not as a string. version, MD5 and forceUpdate are passed as the
                // caller's strings, with no check against the bytes.
                formDic.Add("FileSize", bytes.Length);
                formDic.Add("Md5", MD5);
                formDic.Add("ForceUpdate", forceUpdate);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, false, string.Empty, timeOut);
            }
            catch (Exception ex)
            {
                // A missing update file, a failed post and any other exception all end here with
                // only a log entry.
                LogHelper.logger.Error(ex);
            }
        }

        /// <summary>
        /// 获取固件版本
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="Pwd"></param>
        /// <returns></returns>
        public LinuxFaceFirewareVersion GetFirewareVersion(string ip, string Pwd)
        {
            // On failure this returns a new LinuxFaceFirewareVersion rather than an error object,
            // so the exception message reaches only the log. Callers must judge failure from the
            // returned object's contents.
            try
            {
                string api_url = string.Format(api_Device, ip, "get_firmware_version");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                return JSONhelper.JsonToObj<LinuxFaceFirewareVersion>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceFirewareVersion();
            }
        }

        /// <summary>
        /// 获取设备状态
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="Pwd"></param>
        /// <returns></returns>
        public LinuxFaceStatus GetStatus(string ip, string Pwd)
        {
            // Same pattern as GetFirewareVersion: the reply is parsed into LinuxFaceStatus, and
            // any failure yields a new LinuxFaceStatus that carries no message.
            try
            {
                string api_url = string.Format(api_Device, ip, "get_status");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                return JSONhelper.JsonToObj<LinuxFaceStatus>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceStatus();
            }
        }

        #endregion

        //记录
        #region "记录"

        /// <summary>
        /// 清空人员操作记录
        /// </summary>
        /// <returns></returns>
        public LinuxFaceResponse ClearRecords(string ip, string Pwd)
        {
            // Record actions use api_Record, so delete_all here resolves under the records path,
            // not the people path. That makes it a different request from ClearPeople despite the
            // same action name.
            try
            {
                string api_url = string.Format(api_Record, ip, "delete_all");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 查询人员操作记录
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="Pwd"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="name"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="id"></param>
        /// <param name="searchType"></param>
        /// <returns></returns>
        public LinuxFaceResponse GetRecords(string ip, string Pwd, int pageIndex, int pageSize, string name, string startTime, string endTime, string id, int searchType)
        {
            try
            {
                // page and per_page are added here as boxed ints, while the people list methods
                // add strings. The text the device receives therefore depends on how FormUpload
                // writes an int.
                string api_url = string.Format(api_Record, ip, "select");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                formDic.Add("page", pageIndex);
                formDic.Add("per_page", pageSize);
                // searchType picks exactly one filter: 0 sends name, 1 sends start_time and
                // end_time, and any other value, for example 2 or -1, sends person_uuid. Arguments
                // for the filters not chosen are ignored.
                if (searchType == 0)
                {
                    formDic.Add("name", name);
                }
                else if (searchType == 1)
                {
                    formDic.Add("start_time", startTime);
                    formDic.Add("end_time", endTime);
                }
                else
                {
                    formDic.Add("person_uuid", id);
                }
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut_Search);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 删除人员操作记录
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="Pwd"></param>
        /// <param name="name"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="id"></param>
        /// <param name="deleteType"></param>
        /// <returns></returns>
        public LinuxFaceResponse DeleteRecords(string ip, string Pwd, string name, string startTime, string endTime, string id, int deleteType)
        {
            try
            {
                string api_url = string.Format(api_Record, ip, "delete");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                // deleteType uses the same mapping as searchType in GetRecords: 0 deletes by name,
                // 1 by start and end time, and any other value by person_uuid.
                if (deleteType == 0)
                {
                    formDic.Add("name", name);
                }
                else if (deleteType == 1)
                {
                    formDic.Add("start_time", startTime);
                    formDic.Add("end_time", endTime);
                }
                else
                {
                    formDic.Add("person_uuid", id);
                }
                // Deleting uses timeOut, while the matching query in GetRecords uses
                // timeOut_Search.
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 清空报警记录
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="Pwd"></param>
        /// <returns></returns>
        public LinuxFaceResponse ClearAlarmRecords(string ip, string Pwd)
        {
            // Posts only the password to delete_all_alarm, a separate action from the one
            // ClearRecords and ClearOperateRecords call.
            try
            {
                string api_url = string.Format(api_Record, ip, "delete_all_alarm");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 查询报警记录
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="Pwd"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="alarmCode"></param>
        /// <returns></returns>
        public LinuxFaceResponse GetAlarmRecords(string ip, string Pwd, int pageIndex, int pageSize, string alarmCode)
        {
            // Filters by AlarmCode. GetAlarmRecordsByTime posts to the same select_alarm action
            // and differs only in sending a time range instead of a code.
            try
            {
                string api_url = string.Format(api_Record, ip, "select_alarm");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                formDic.Add("page", pageIndex);
                formDic.Add("per_page", pageSize);
                formDic.Add("AlarmCode", alarmCode);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut_Search);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 查询报警记录
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="Pwd"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public LinuxFaceResponse GetAlarmRecordsByTime(string ip, string Pwd, int pageIndex, int pageSize, string startTime, string endTime)
        {
            try
            {
                // Same action as GetAlarmRecords, with the time-range fields in place of
                // AlarmCode. page and per_page are boxed ints, as in GetAlarmRecords.
                string api_url = string.Format(api_Record, ip, "select_alarm");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                formDic.Add("start_time", startTime);
                formDic.Add("end_time", endTime);
                formDic.Add("page", pageIndex);
                formDic.Add("per_page", pageSize);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut_Search);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 删除报警记录
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="Pwd"></param>
        /// <param name="alarmCode"></param>
        /// <returns></returns>
        public LinuxFaceResponse DeleteAlarmRecords(string ip, string Pwd, string alarmCode)
        {
            try
            {
                // Deletes by AlarmCode. DeleteAlarmRecordsByTime uses the same delete_alarm action
                // with start_time and end_time instead.
                string api_url = string.Format(api_Record, ip, "delete_alarm");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                formDic.Add("AlarmCode", alarmCode);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 删除报警记录
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="Pwd"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public LinuxFaceResponse DeleteAlarmRecordsByTime(string ip, string Pwd, string startTime, string endTime)
        {
            try
            {
                // Same action as DeleteAlarmRecords; only the time range is sent, with no
                // AlarmCode field.
                string api_url = string.Format(api_Record, ip, "delete_alarm");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                formDic.Add("start_time", startTime);
                formDic.Add("end_time", endTime);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 清空操作记录
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="Pwd"></param>
        /// <returns></returns>
        public LinuxFaceResponse ClearOperateRecords(string ip, string Pwd)
        {
            try
            {
                // Targets delete_all_oper, the operation-record counterpart of ClearRecords and
                // ClearAlarmRecords, using only the password.
                string api_url = string.Format(api_Record, ip, "delete_all_oper");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 查询操作记录
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="Pwd"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public LinuxFaceResponse GetOperateRecords(string ip, string Pwd, int pageIndex, int pageSize, string startTime, string endTime)
        {
            // Always sends both paging and a time range. This record type has no name or id
            // filter, and the times are passed as given.
            try
            {
                string api_url = string.Format(api_Record, ip, "select_oper");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                formDic.Add("page", pageIndex);
                formDic.Add("per_page", pageSize);
                formDic.Add("start_time", startTime);
                formDic.Add("end_time", endTime);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut_Search);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 删除操作记录
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="Pwd"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public LinuxFaceResponse DeleteOperateRecords(string ip, string Pwd, string startTime, string endTime)
        {
            try
            {
                // Deletes operation records by time range only, with the shorter timeOut.
                string api_url = string.Format(api_Record, ip, "delete_oper");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                formDic.Add("start_time", startTime);
                formDic.Add("end_time", endTime);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        /// <summary>
        /// 查看见证比对记录
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="Pwd"></param>
        /// <returns></returns>
        public LinuxFaceResponse GetAuthenticateRecord(string ip, string Pwd)
        {
            // Sends only the password, with no paging or filter fields. It uses timeOut rather
            // than timeOut_Search even though it is a query.
            try
            {
                string api_url = string.Format(api_Record, ip, "select_witness");
                Dictionary<string, object> formDic = new Dictionary<string, object>();
                formDic.Add("password", Pwd);
                var path = FormUpload.MultipartFormDataPost(api_url, userAgent, formDic, true, string.Empty, timeOut);
                return JSONhelper.JsonToObj<LinuxFaceResponse>(path);
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                return new LinuxFaceResponse(ex.Message);
            }
        }

        #endregion
    }
}
