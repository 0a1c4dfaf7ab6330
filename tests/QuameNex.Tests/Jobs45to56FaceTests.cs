using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using QuameNex.Bll;
using QuameNex.Bll.Access684;
using QuameNex.Common.Data;
using QuameNex.Model;
using QuameNex.Stubs.Devices;
using Xunit;

namespace QuameNex.Tests
{
    public class Jobs45to56FaceTests
    {
        public Jobs45to56FaceTests() { TestDb.Start(); }

        static DataTable Sql(string sql, object p = null) { return DataBaseCom._db.ExecuteDataTable(sql, p); }
        static void Exec(string sql, object p = null) { DataBaseCom._db.ExecuteNonQuery(sql, p); }

        static bool Until(Func<bool> ok, int ms = 10000)
        {
            for (var sw = Stopwatch.StartNew(); sw.ElapsedMilliseconds < ms; Thread.Sleep(100)) if (ok()) return true;
            return ok();
        }

        /// <summary>The host's part: FTP server, UDP socket, and the receive/resolve loops.</summary>
        sealed class Host : IDisposable
        {
            public readonly string Root = Directory.CreateTempSubdirectory("j46").FullName;
            public readonly Socket Udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            public FTP Ftp;
            readonly Process _ftpd;
            volatile bool _stop;

            public Host()
            {
                int port = Jobs45to56Tests.FreePort();
                string ftpRoot = Path.Combine(Root, "ftp"), photos = Path.Combine(Root, "photos") + "/";
                Directory.CreateDirectory(ftpRoot); Directory.CreateDirectory(photos);
                _ftpd = Process.Start(new ProcessStartInfo("/usr/bin/python3", new[] { "-m", "pyftpdlib", "-i", "127.0.0.1", "-p", port.ToString(), "-w", "-d", ftpRoot, "-u", "ftpuser", "-P", "ftppass" }) { RedirectStandardError = true, RedirectStandardOutput = true });
                Assert.True(Until(() => { try { using (new TcpClient("127.0.0.1", port)) return true; } catch (SocketException) { return false; } }));
                Ftp = new FTP("127.0.0.1", port, "ftpuser", "ftppass");
                Jobs45to56Tests.Setting("PhotoTempPath", photos);
                Udp.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                Udp.ReceiveTimeout = 200;
                new Thread(() => { while (!_stop) FaceTaskBll.ReceiveFaceSocketMsg(Udp); }) { IsBackground = true }.Start();
                new Thread(() => { while (!_stop) FaceTaskBll.ResoveFaceMsg(); }) { IsBackground = true }.Start();
            }

            public string FtpRoot { get { return Path.Combine(Root, "ftp"); } }

            public void Dispose()
            {
                _stop = true;
                Thread.Sleep(300);
                Udp.Dispose();
                try { _ftpd.Kill(); _ftpd.WaitForExit(); } catch (InvalidOperationException) { }
            }
        }

        static readonly byte[] Photo = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };

        static int AddEmp(string no, string name, string card, byte[] photo, int doorGroupD)
        {
            int id = Convert.ToInt32(DataBaseCom._db.ExecuteScalar("INSERT INTO Employee(EmpNo,EmpName,CardID,Photo) VALUES(@no,@name,@card,@photo); SELECT SCOPE_IDENTITY()", new { no, name, card, photo }));
            Exec("INSERT INTO EmpCompetenceList(EmployeeID,CompetenceGroupDID) VALUES(@id,@doorGroupD)", new { id, doorGroupD });
            return id;
        }

        static void AddTerminal(string ip, string type, string pwd, int hqId, int device, int door, int group)
        {
            FaceDeviceBll.Add(new FaceDevListModel { DevIP = ip, DevName = "J46-" + type, DevType = type, CommunicatePwd = pwd, HQDevId = hqId });
            Exec("INSERT INTO DoorList(DeviceID,DoorNo,DoorName,FaceIP) VALUES(@device,@door,'J46门',@ip); INSERT INTO CompetenceList(CompetenceGroupID,DeviceID,ValidDoorNo) VALUES(@group,@device,@door)", new { device, door, ip, group });
        }

        [Fact]
        public void Job46_47_push_and_remove_faces_on_android_linux_and_hq_terminals()
        {
            int hqPort = Jobs45to56Tests.FreePort();
            string hqIp = "127.0.0.1:" + hqPort;
            using (var host = new Host())
            using (var ad = new AndroidFaceStub("127.0.0.1", host.FtpRoot))
            using (var linux = new LinuxFaceStub("127.0.0.2"))
            using (var hq = new HQFaceStub("127.0.0.1", hqPort, "admin", 46))
            {
                ad.Start(); linux.Start(); hq.Start();
                AddTerminal("127.0.0.1", "AD", "", 0, 4600, 1, 4600);
                AddTerminal("127.0.0.2", "FaceL", "12345678", 0, 4600, 2, 4600);
                AddTerminal(hqIp, "HQFace", "admin", 46, 4600, 3, 4600);
                Exec("INSERT INTO CompetenceListD(CompetenceGroupDID,CompetenceGroupID,DeviceID) VALUES(4601,4600,4600)");
                var emps = new List<EmployeeModel>
                {
                    new EmployeeModel { EmpID = AddEmp("J46A", "J46甲", "4601", Photo, 4601), EmpName = "J46甲", CardID = "4601" },
                    new EmployeeModel { EmpID = AddEmp("J46B", "J46乙", "4602", Photo, 4601), EmpName = "J46乙", CardID = "4602" },
                    new EmployeeModel { EmpID = AddEmp("J46C", "J46丙", "4603", null, 4601), EmpName = "J46丙", CardID = "4603" },
                };
                var ids = emps.Select(e => e.EmpID.ToString()).ToArray();

                FaceTaskBll.DownLoadFaceBatch(emps, host.Udp, host.Ftp);
                Assert.Equal(ids.Take(2), linux.People.Keys.OrderBy(k => k));
                Assert.Equal(ids.Take(2), hq.Persons.Keys.OrderBy(k => k));
                Assert.Equal("46", hq.Persons[ids[0]]["DeviceID"].ToString());
                Assert.True(Until(() => ad.Users.Count == 2));
                Assert.Equal(ids.Take(2), ad.Users.Keys.OrderBy(k => k));
                Assert.Equal("J46甲", ad.Users[ids[0]].Name);

                var tasks = Sql("SELECT TaskID,TaskCommand,FaceIP,MsgID,TaskStatus,TaskResult FROM QuameNex_FaceTask WHERE FaceIP IN ('127.0.0.1','127.0.0.2',@hqIp) ORDER BY TaskID", new { hqIp }).Rows.Cast<DataRow>().ToList();
                Assert.Equal(new[] { "HQ_AddEmp", "Linux_AddEmp", "import_employee" }, tasks.Select(r => (string)r["TaskCommand"]).OrderBy(c => c.Length));
                var import = tasks.Single(r => (string)r["TaskCommand"] == "import_employee");
                Assert.Equal(import["TaskID"], import["MsgID"]);
                Func<DataTable> rec = () => Sql("SELECT EmpID,IsSuccess FROM QuameNex_FaceRecMsg WHERE TaskID=@id AND EmpID>0 ORDER BY EmpID", new { id = import["TaskID"] });
                Assert.True(Until(() => rec().Rows.Count == 2 && !FaceTaskBll._batchFaceMsgID.ContainsKey(Convert.ToInt32(import["TaskID"]))));
                Assert.Equal(1, Convert.ToInt32(DataBaseCom._db.ExecuteScalar("SELECT TaskStatus FROM QuameNex_FaceTask WHERE TaskID=@id", new { id = import["TaskID"] })));
                Assert.Equal(ids.Take(2).Select(i => i + "True"), rec().Rows.Cast<DataRow>().Select(r => r["EmpID"] + "" + r["IsSuccess"]));
                Assert.Equal(4, Convert.ToInt32(DataBaseCom._db.ExecuteScalar("SELECT COUNT(1) FROM QuameNex_FaceRecMsg M JOIN QuameNex_FaceTask T ON T.TaskID=M.TaskID WHERE T.TaskCommand IN ('Linux_AddEmp','HQ_AddEmp') AND M.IsSuccess=1 AND T.FaceIP IN ('127.0.0.2',@hqIp)", new { hqIp })));

                var monitor = new System.Collections.Concurrent.BlockingCollection<string>();
                int captures = 0;
                FaceTaskBll.Delegate_RcvMsg_Monitor onMsg = (m, ip) => monitor.Add(ip + m);
                FaceTaskBll.Delegate_FaceCapture onCap = () => Interlocked.Increment(ref captures);
                FaceTaskBll.Event_RcvMsg_Monitor += onMsg; FaceTaskBll.Event_FaceCapture += onCap;
                try
                {
                    FaceTaskBll.SendAuthenticateCmd(host.Udp, 88, "127.0.0.1");
                    Assert.True(monitor.TryTake(out string m, 5000));
                    Assert.Contains("authenticate_log", m);
                    FaceTaskBll.SendTemperatureCmd(host.Udp, ids[0], "77", "127.0.0.1", "4601");
                    Assert.True(monitor.TryTake(out m, 5000));
                    Assert.StartsWith("127.0.0.1", m); Assert.Contains("36.5", m);
                    FaceTaskBll.SendCaptureCmd(host.Udp, "J46甲", "4601", "127.0.0.1");
                    Assert.True(Until(() => captures == 1));
                    Assert.True(File.Exists(Path.Combine(host.FtpRoot, "Capture", "4601.jpg")));
                }
                finally { FaceTaskBll.Event_RcvMsg_Monitor -= onMsg; FaceTaskBll.Event_FaceCapture -= onCap; }

                AddTerminal("127.0.0.3", "AD", "", 0, 4610, 1, 4610);
                Exec("INSERT INTO CompetenceListD(CompetenceGroupDID,CompetenceGroupID,DeviceID) VALUES(4611,4610,4610)");
                var mute = new EmployeeModel { EmpID = AddEmp("J46D", "J46丁", "4604", Photo, 4611), EmpName = "J46丁", CardID = "4604" };
                FaceTaskBll.DownLoadFaceBatch(new List<EmployeeModel> { mute }, host.Udp, host.Ftp);
                int muteTask = Convert.ToInt32(DataBaseCom._db.ExecuteScalar("SELECT TaskID FROM QuameNex_FaceTask WHERE FaceIP='127.0.0.3'"));
                FaceTaskBll.RecordOutTimeResult(muteTask);
                Assert.Equal("等待回复超时", Sql("SELECT TaskResult FROM QuameNex_FaceTask WHERE TaskID=@muteTask", new { muteTask }).Rows[0][0]);
                Assert.Equal(mute.EmpID.ToString(), Sql("SELECT EmpID FROM QuameNex_FaceRecMsg WHERE TaskID=@muteTask AND ErrorMessage='等待回复超时'", new { muteTask }).Rows[0][0].ToString());

                FaceTaskBll.DeleteFaceBatch(emps.Take(1).ToList(), host.Udp, host.Ftp);
                Assert.Equal(new[] { ids[1] }, linux.People.Keys);
                Assert.Equal(new[] { ids[1] }, hq.Persons.Keys);
                Assert.True(Until(() => ad.Users.Count == 1));
                FaceTaskBll.DeleteFace("127.0.0.1", emps[1], host.Udp, false);
                Assert.True(Until(() => ad.Users.Count == 0));
                Assert.True(Until(() => Sql("SELECT TaskStatus FROM QuameNex_FaceTask WHERE TaskCommand='delete_user_info' AND EmpName='J46乙'").Rows[0][0].Equals(1)));
                FaceTaskBll.DownLoadFaceBatchByEmpId("127.0.0.1", emps[1].EmpID, host.Udp, host.Ftp);
                Assert.Equal("46", hq.Persons[ids[1]]["DeviceID"].ToString());
                Assert.Equal(2, Convert.ToInt32(DataBaseCom._db.ExecuteScalar("SELECT COUNT(1) FROM QuameNex_FaceTask WHERE TaskCommand='Linux_AddEmp' AND FaceIP='127.0.0.2'")));
                Assert.Empty(ad.Users);
            }
        }

        [Fact]
        public void Job47_linux_delete_tasks_and_public_group_name()
        {
            var t = new QuameNex.Model.Face.LinuxFaceDeleteTaskModel { FaceIP = "127.0.0.47", EmpID = 4701 };
            FaceTaskBll.DeleteTask_Add(t);
            Assert.True(t.Id > 0);
            FaceTaskBll.DeleteTask_Update(t.Id, "无效秘钥'");
            Assert.Equal("无效秘钥'", Sql("SELECT LastError FROM LinuxFaceDeleteTask WHERE Id=@Id", t).Rows[0][0]);
            FaceTaskBll.DeleteTask_Remove(t.Id);
            Assert.Equal(0, Sql("SELECT * FROM LinuxFaceDeleteTask WHERE Id=@Id", t).Rows.Count);

            int emp = AddEmp("J47", "J47", "", null, 0);
            int g = Convert.ToInt32(DataBaseCom._db.ExecuteScalar("INSERT INTO CompetenceListAuthorityGroup(Name) VALUES('J47公共组'); SELECT SCOPE_IDENTITY()"));
            int ce = Convert.ToInt32(DataBaseCom._db.ExecuteScalar("INSERT INTO CompetenceListAuthorityEmployee(EmployeeId,CardNo) VALUES(@emp,'J47CARD'); SELECT SCOPE_IDENTITY()", new { emp }));
            Exec("INSERT INTO CompetenceListAuthorityRight(Id,EmployeeRightId,CompetenceListAuthorityGroupId) VALUES('J47R',@ce,@g)", new { ce, g });
            Assert.Equal("J47公共组", FaceTaskBll.GetPublicGroupNameByCardID("J47CARD"));
            Assert.Equal("", FaceTaskBll.GetPublicGroupNameByCardID("J47'none"));
        }
    }
}
