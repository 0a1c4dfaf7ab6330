/*
 * Talks to LCD screens over the network. A UDP socket bound at construction sends 4-byte 0xFF
 * probes, either broadcast or to a single IP. A background thread polls that socket and raises
 * Event_RcvMsg_Dev for each reply that carries device JSON. Advert and configuration changes are
 * HTTP calls to port 8090 on the screen, and the JSON replies are mapped to LCDResponse.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using QuameNex.Common.Provider;
using QuameNex.Common;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Web;

namespace QuameNex.Bll.Park
{
    public class LCDHelper
    {
        /// <summary>
        /// The singleton matters here, because a second instance would try to bind the same local
        /// UDP port.
        /// </summary>
        public static LCDHelper Instance { get { return SingletonProvider<LCDHelper>.Instance; } }

        private string userAgent = "Mozilla / 5.0(Windows NT 6.1; WOW64; Trident / 7.0; rv: 11.0) like Gecko";
        private UdpClient _udpClient;
        /// <summary>
        /// Probes are sent from this fixed local port, and replies come back to it.
        /// </summary>
        private int localPort = 30078;
        /// <summary>
        /// Read from the LCDProbePort app setting, defaulting to 30078. A non-numeric setting makes
        /// int.Parse throw while the instance is being built.
        /// </summary>
        private int endPort = int.Parse(System.Configuration.ConfigurationManager.AppSettings["LCDProbePort"] ?? "30078");

        /// <summary>
        /// The event is static and is raised on the receive thread, so handlers that touch UI must
        /// marshal back themselves.
        /// </summary>
        public static event Delegate_RcvMsg Event_RcvMsg_Dev;

        public LCDHelper()
        {
            // Binding happens before the thread starts, so the receive loop never sees an unbound
            // client.
            _udpClient = new UdpClient(new IPEndPoint(IPAddress.Any, localPort));
            Thread thread = new Thread(ReceiveWorkAll);
            // The receive loop runs on a background thread that never exits, so it ends with the
            // process after the UI closes.
            thread.IsBackground = true;
            thread.Start();
        }

        #region 线程不停地接收数据
        /// <summary>
        /// Polls for data every 100 ms instead of blocking in Receive. Exceptions are logged and
        /// the loop carries on.
        /// </summary>
        private void ReceiveWorkAll()
        {
            //创建接收方的IP和端口

            IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 0);
            while (true)
            {
                try
                {
                    if (_udpClient.Available <= 0)
                    {
                        Thread.Sleep(100);
                        continue;
                    }
                    //接收从指定ip∶port发送端发送来的数据
                    byte[] recvData = _udpClient.Receive(ref endPoint);//接收来自endpoint deviceIp机器的消息，送到recvData字节数组;
                    // A reply must be longer than the 4-byte 0xFF marker and start with it. The
                    // rest is decoded with the system default encoding as JSON for LCDDev.
                    if (recvData.Length > 4)
                    {
                        if (recvData[0] == 0xFF && recvData[1] == 0xFF && recvData[2] == 0xFF && recvData[3] == 0xFF)
                        {
                            string dataStr = Encoding.Default.GetString(recvData, 4, recvData.Length - 4);
                            LCDDev dev = JSONhelper.ConvertToObject<LCDDev>(dataStr);
                            if (dev != null)
                            {
                                Event_RcvMsg_Dev?.Invoke(dev);
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    LogHelper.logger.Error(ex);
                }
            }
        }
        #endregion

        /// <summary>
        /// 扫描屏幕
        /// </summary>
        public void Scan()
        {
            byte[] data = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF };//发送的内容
            _udpClient.Send(data, data.Length, new IPEndPoint(IPAddress.Parse(System.Configuration.ConfigurationManager.AppSettings["LCDScanAddress"] ?? "255.255.255.255"), endPort));//发送数据到指定IP1:端口1
        }

        /// <summary>
        /// 检查是否在线
        /// </summary>
        public void CheckOnline(string ip)
        {
            byte[] data = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF };//发送的内容
            // Same probe as Scan, sent to one IP. An answer arrives only through Event_RcvMsg_Dev,
            // so this method itself reports nothing.
            _udpClient.Send(data, data.Length, new IPEndPoint(IPAddress.Parse(ip), endPort));//发送数据到指定IP1:端口1
        }

        private string HttpRequest(string url)
        {
            // Makes a plain GET and returns the whole body as UTF-8 text. Network or HTTP errors
            // propagate to the caller.
            WebRequest request = WebRequest.Create(url);
            request.Method = "GET";
            request.ContentType = "application/json";

            using (WebResponse response = request.GetResponse())
            {
                using (Stream stream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        string str = string.Empty;
                        if (reader != null)
                        {
                            str = reader.ReadToEnd();
                        }
                        return str;
                    }
                }
            }
        }

        /// <summary>
        /// 设置文字广告
        /// </summary>
        public LCDResponse SetTextAdv(string ip, string text1, string text2, string text3, string text4)
        {
            // The four texts are placed in the query string of the screen's textAdvert endpoint on
            // port 8090.
            string url = string.Format("http://{0}:8090/textAdvert?text1={1}&text2={2}&text3={3}&text4={4}", ip, text1, text2, text3, text4);
            return JSONhelper.ConvertToObject<LCDResponse>(HttpRequest(url));
        }

        /// <summary>
        /// 清空屏幕视频广告
        /// </summary>
        /// <returns></returns>
        public LCDResponse ClearVideoAdv(string ip)
        {
            string url = string.Format("http://{0}:8090/videoAdvert?type=clear", ip);
            return JSONhelper.ConvertToObject<LCDResponse>(HttpRequest(url));
        }

        /// <summary>
        /// 删除屏幕视频广告
        /// </summary>
        /// <returns></returns>
        public LCDResponse DeleteVideoAdv(string ip, string fileName)
        {
            string url = string.Format("http://{0}:8090/videoAdvert?type=delete&photoName={1}", ip, fileName);
            return JSONhelper.ConvertToObject<LCDResponse>(HttpRequest(url));
        }

        /// <summary>
        /// 视频广告  最多3个视频
        /// </summary>
        /// <param name="file1"></param>
        /// <param name="file2"></param>
        /// <param name="file3"></param>
        /// <returns></returns>
        public LCDResponse SetVideoAdv(string ip, string file1, string file2, string file3)
        {
            #region 清空视频广告
            // The clear request is sent first and its response is ignored, so the upload replaces
            // the screen's video list.
            ClearVideoAdv(ip);   //先清空视频广告                  
            #endregion

            #region 发送http rest post 请求
            string url = string.Format("http://{0}:8090/videoAdvertAdd", ip);
            // Each non-empty path is read fully into memory and keyed by its file name. Two paths
            // with the same file name make Dictionary.Add throw.
            Dictionary<string, object> postParameters = new Dictionary<string, object>();

            if (!string.IsNullOrEmpty(file1))
            {
                FileInfo info = new FileInfo(file1);
                postParameters.Add(info.Name, new FormUpload.FileParameter(File.ReadAllBytes(file1), info.Name));
            }
            if (!string.IsNullOrEmpty(file2))
            {
                FileInfo info = new FileInfo(file2);
                postParameters.Add(info.Name, new FormUpload.FileParameter(File.ReadAllBytes(file2), info.Name));
            }
            if (!string.IsNullOrEmpty(file3))
            {
                FileInfo info = new FileInfo(file3);
                postParameters.Add(info.Name, new FormUpload.FileParameter(File.ReadAllBytes(file3), info.Name));
            }

            string result = FormUpload.MultipartFormDataPost(url, userAgent, postParameters, true, string.Empty, 0, "", "");
            #endregion

            return JSONhelper.JsonToObj<LCDResponse>(result);
        }

        /// <summary>
        /// 设置屏幕参数
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="weatherUrl"></param>
        /// <param name="city"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        public static LCDResponse SetConfig(string ip, string weatherUrl, string city, string pwd = "12345678")
        {
            try
            {
                // An empty weather URL counts as success without contacting the screen.
                if (string.IsNullOrEmpty(weatherUrl))
                {
                    return new LCDResponse() { success = true };
                }

                WebRequest request = WebRequest.Create(string.Format("http://{0}:8090/setConfig", ip));
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";

                // The URL is form-encoded before it is embedded, so its & and = do not split the
                // form body.
                weatherUrl = HttpUtility.UrlEncode(weatherUrl, Encoding.UTF8);
                // The config JSON is built by concatenation. Fixed values are used for the other
                // settings, and only the city and the encoded weather URL vary.
                string config = "{\"advertTime\":30,\"cashDev\":0,\"dynamicTime\":0,\"floorSensor\":1,\"location\":\"" + city +
    "\",\"numberParkIn\":0,\"parkOutPrint\":0,\"weatherUrl\":\"" + weatherUrl + "\"}";
                string postData = string.Format("pass={0}&config={1}", pwd, config);
                byte[] data = Encoding.UTF8.GetBytes(postData);

                // The length is the UTF-8 byte count and must be set before the request stream is
                // opened.
                request.ContentLength = data.Length;

                //post请求方式一：向服务器写入数据
                using (Stream stream = request.GetRequestStream())
                {
                    //发送请求到服务器  
                    stream.Write(data, 0, data.Length);
                }

                //发送请求到服务器，获取回应数据  
                using (WebResponse response = request.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                        {
                            string str = string.Empty;
                            if (reader != null)
                            {
                                str = reader.ReadToEnd();
                            }
                            return JSONhelper.JsonToObj<LCDResponse>(str);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
                // Any failure, whether network, HTTP or parse, comes back as success=false with
                // the exception message instead of being thrown.
                return new LCDResponse() { success = false, msg = ex.Message };
            }
        }

        /// <summary>
        /// Signature for handlers of Event_RcvMsg_Dev; it receives the decoded device description.
        /// </summary>
        public delegate void Delegate_RcvMsg(LCDDev dev);
    }

    /// <summary>
    /// Lowercase property names match the JSON the screens return, so renaming them would break
    /// deserialization.
    /// </summary>
    public class LCDResponse
    {
        public object data { get; set; }

        public string msg { get; set; }

        public bool success { get; set; }

        public int result { get; set; }
    }

    /// <summary>
    /// Device details parsed from a UDP probe reply; the names mirror the reply's JSON keys.
    /// </summary>
    public class LCDDev
    {
        public string ip { get; set; }
        public string mac { get; set; }
        public string port { get; set; }
        public string gateway { get; set; }
        public string mask { get; set; }
    }
}
