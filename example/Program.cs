/*
 * Runs a console walk-through against the database and devices. It logs in as admin and starts the
 * face-terminal receive threads and timers. It then adds a department, card, employee, controller
 * and door permission, and finally asks a face terminal for its authentication record. Each
 * created record is made distinct by a time-of-day stamp. The UDP socket and FTP object are shared
 * by both threads, the image timer and the employee call, so they are torn down only after the
 * running flag is cleared and the timers are disposed.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using QuameNex.Access684.Bll;
using QuameNex.Access684.Model;
using QuameNex.Bll;
using QuameNex.Bll.Access684;
using QuameNex.Common.Data;
using QuameNex.Model;

namespace QuameNex.Example
{
    /// <summary>
    /// The host part the UI used to do: settings, login, the face terminals' UDP socket, FTP object,
    /// receive loops and timers; then a few jobs run end to end.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Gives null for a missing appSettings key, so a missing PhotoTempPath or FtpPort makes
        /// the following Directory.CreateDirectory or int.Parse throw.
        /// </summary>
        static string Setting(string key) { return ConfigurationManager.AppSettings[key]; }

        public static int Main()
        {
            // Makes code-page encodings such as GBK available on .NET Core; without this
            // registration, Encoding.GetEncoding throws for them.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Directory.CreateDirectory(Setting("PhotoTempPath"));

            // A failed login returns exit code 1 before any socket, thread or timer exists.
            if (!BLLSYSUSERS.Instance.UserLogin("admin", "admin"))
            {
                Console.WriteLine("login failed");
                return 1;
            }
            LoginUtil._user = Dal.UserDal.Instance.GetUserBy("admin");
            Console.WriteLine("login: " + LoginUtil._user.UserName);

            // 人脸机：UDP 套接字、FTP、接收/解析循环、超时与照片任务定时器
            var faceclient = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { ReceiveTimeout = 500 };
            // Port 0 lets the OS choose a free loopback port for the terminals' replies.
            faceclient.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            var ftp = new FTP(Setting("FtpHost"), int.Parse(Setting("FtpPort")), Setting("FtpUser"), Setting("FtpPassword"));
            // Both loops test this flag only between calls, so clearing it at the end stops them
            // once their current call returns. Because they are background threads, they never
            // keep the process alive.
            bool running = true;
            new Thread(() => { while (running) FaceTaskBll.ReceiveFaceSocketMsg(faceclient); }) { IsBackground = true }.Start();
            new Thread(() => { while (running) FaceTaskBll.ResoveFaceMsg(); }) { IsBackground = true }.Start();
            var outTime = new Timer(_ =>
            {
                // ToList takes a snapshot so entries can be removed during the loop. Once a
                // second, any message ID sent more than 30 s earlier is recorded as timed out and
                // removed.
                foreach (var m in FaceTaskBll._batchFaceMsgID.Where(m => DateTime.Now - m.Value > TimeSpan.FromSeconds(30)).ToList())
                {
                    FaceTaskBll.RecordOutTimeResult(m.Key);
                    FaceTaskBll._batchFaceMsgID.TryRemove(m.Key, out DateTime sent);
                }
            }, null, 1000, 1000);
            // Runs the photo task every 5 s after a 1 s delay, using the same socket and FTP
            // object as the other callers.
            var imageTask = new Timer(_ => FaceTaskBll.UpdateFaceImageTask(faceclient, ftp), null, 1000, 5000);
            string monitor = null;
            // Keeps only the latest monitor message; the wait after SendAuthenticateCmd polls this
            // variable for the first reply.
            FaceTaskBll.Event_RcvMsg_Monitor += (msg, ip) => monitor = ip + " " + msg;

            // The HHmmss stamp makes numbers unique per second of the day; for example, 093015
            // gives department D093015 and employee E093015. A run at the same clock time on
            // another day repeats them.
            string stamp = DateTime.Now.ToString("HHmmss");
            string msgText;
            var dep = new DepartmentModel { DptNo = "D" + stamp, DptName = "研发部" + stamp };
            Console.WriteLine("add department: " + DepartmentBll.Instance.AddNewDepartment(dep, out msgText) + " " + msgText);
            // Re-reads the department by its number so that DptID is filled in for the employee
            // below.
            dep = DepartmentBll.Instance.GetByNo(dep.DptNo);

            string card = CardlistBll.Instance.AddCard(new CardlistModel { CardID = stamp + "1" });
            Console.WriteLine("add card: " + card);
            // The employee's CardID is the same card left-padded to 11 characters: stamp 093015
            // gives card 0930151 and CardID 00000930151.
            var emp = new EmployeeModel { EmpNo = "E" + stamp, EmpName = "张三", DptID = dep.DptID, DptName = dep.DptName, CardID = (stamp + "1").PadLeft(11, '0') };
            Console.WriteLine("add employee with card: " + EmployeeBll.Instance.AddNewEmp(emp, emp, false, faceclient, ftp));

            var device = new DeviceListModel { DeviceName = "前门控制器", DeviceSerialNumber = "SN" + stamp, DeviceIP = "127.0.0.1", DoorType = 1, AreaID = 0 };
            Console.WriteLine("add controller: " + DeviceListBll.Instance.AddDevice(device));
            // Finds the doors that were created with the controller by joining on its serial
            // number; Rows[0] below throws if no door came back.
            var doors = DataBaseCom._db.ExecuteDataTable("SELECT d.DoorID, d.DoorName FROM DoorList d JOIN DeviceList v ON v.DeviceID = d.DeviceID WHERE v.DeviceSerialNumber = @sn", new { sn = device.DeviceSerialNumber });
            Console.WriteLine("doors created: " + string.Join(", ", doors.Rows.Cast<System.Data.DataRow>().Select(r => r["DoorName"])));

            int deviceId = DeviceListBll.Instance.GetBySn(device.DeviceSerialNumber).DeviceID;
            Console.WriteLine("write controller time: " + DeviceTaskBll.Instance.WriteTimes(deviceId.ToString()));
            Console.WriteLine("open door 1: " + DeviceTaskBll.Instance.DoorControl(deviceId.ToString(), "1", 1, doors.Rows[0]["DoorName"].ToString()));
            // 门禁权限：以控制器的两个门建权限组，授权给员工并下发
            int groupD = CompetenceGroupDBll.Instance.Add(new[] { 1, 2 }.Select(n => new CompetenceListAuthorityModel { DeviceID = deviceId, ValidDoorNo = n, WeekID = 1 }).ToList(), "前门权限" + stamp);
            // Re-reads the employee by number to get EmpID, which the permission call takes as
            // text.
            emp = EmployeeBll.Instance.GetByNo(emp.EmpNo);
            Console.WriteLine("grant door permission: " + EmpCompetenceListBll.Instance.AddCompetenceList(new EmpCompetenceListModel { CompetenceGroupDID = groupD, ValidPeriodEnd = "2030-12-31" }, emp.EmpID.ToString(), emp.CardID, 1, ""));
            // Counts the queued DeviceTask rows per command, showing what the earlier calls left
            // for the controller.
            var tasks = DataBaseCom._db.ExecuteDataTable("SELECT TaskCommand, COUNT(1) AS n FROM DeviceTask GROUP BY TaskCommand");
            Console.WriteLine("controller queue: " + string.Join(", ", tasks.Rows.Cast<System.Data.DataRow>().Select(r => r["TaskCommand"] + "=" + r["n"])));

            // 人脸机：请求认证记录，由接收循环解析回复
            FaceTaskBll.SendAuthenticateCmd(faceclient, 1, Setting("FaceTerminalIP"));
            // Waits at most 40 × 100 ms = 4 s for the receive thread to report a reply through the
            // monitor event.
            for (int i = 0; i < 40 && monitor == null; i++) Thread.Sleep(100);
            Console.WriteLine("face terminal: " + (monitor ?? "no reply"));

            running = false;
            outTime.Dispose();
            imageTask.Dispose();
            faceclient.Close();
            return 0;
        }
    }
}
