// Stand-in for the project's devices, as a process: starts the stand-ins named on the command line and runs until killed.
using System;
using System.Collections.Generic;
using System.Threading;

namespace QuameNex.Stubs.Devices
{
    public static class Program
    {
        private const string Usage = @"options (each may repeat):
  --android IP                      Android face terminal on IP:22334 (needs --ftp-root)
  --ftp-root DIR                    the FTP server's root folder
  --linux IP[,PASSWORD]             Linux face terminal on IP:8090 (password 12345678)
  --hq IP:PORT[,PASSWORD[,DEVID]]   HQ face gate (password admin, DeviceID 1)
  --park IP:PORT                    parking platform
  --park-lot PARKID,UKEY[,NAME[,TOTAL]]
  --park-channel PARKID,CHANNELID,NAME[,CHANNELNO[,LCD]]
  --park-car PARKID,CARNUM
  --lcd IP[,PASSWORD]               LCD screen on IP:8090 (password 12345678)
  --lcd-probe IP:PORT               UDP probe responder for the last --lcd";

        public static int Main(string[] args)
        {
            try
            {
                Start(args);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine(Usage);
                return 2;
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>Starts what the options name and returns the stand-ins (to Dispose).</summary>
        public static List<IDisposable> Start(string[] args)
        {
            var started = new List<IDisposable>();
            string ftpRoot = null;
            ParkStub park = null;
            LcdStub lcd = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
                if (args[i] == "--ftp-root") ftpRoot = args[i + 1];
            if (args.Length == 0 || args.Length % 2 != 0) throw new ArgumentException("no or odd options");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string[] v = args[i + 1].Split(',');
                string[] hp = v[0].Split(':');
                switch (args[i])
                {
                    case "--ftp-root": continue;
                    case "--android":
                        if (ftpRoot == null) throw new ArgumentException("--android needs --ftp-root");
                        var ad = new AndroidFaceStub(v[0], ftpRoot);
                        ad.Start();
                        started.Add(ad);
                        break;
                    case "--linux":
                        var lf = new LinuxFaceStub(v[0], v.Length > 1 ? v[1] : LinuxFaceStub.DefaultPassword);
                        lf.Start();
                        started.Add(lf);
                        break;
                    case "--hq":
                        var hq = new HQFaceStub(hp[0], int.Parse(hp[1]), v.Length > 1 ? v[1] : "admin", v.Length > 2 ? int.Parse(v[2]) : 1);
                        hq.Start();
                        started.Add(hq);
                        break;
                    case "--park":
                        park = new ParkStub(int.Parse(hp[1]), hp[0]);
                        park.Start();
                        started.Add(park);
                        break;
                    case "--park-lot":
                        park.AddLot(v[0], v[1], v.Length > 2 ? v[2] : null, v.Length > 3 ? int.Parse(v[3]) : 100);
                        break;
                    case "--park-channel":
                        park.AddChannel(v[0], v[1], v[2], v.Length > 3 ? v[3] : null, v.Length > 4 ? v[4] : "");
                        break;
                    case "--park-car":
                        park.AddCar(v[0], v[1]);
                        break;
                    case "--lcd":
                        lcd = new LcdStub(v[0], v.Length > 1 ? v[1] : "12345678");
                        lcd.Start();
                        started.Add(lcd);
                        break;
                    case "--lcd-probe":
                        lcd.StartProbe(hp[0], int.Parse(hp[1]));
                        break;
                    default:
                        throw new ArgumentException("unknown option " + args[i]);
                }
                Console.WriteLine("started " + args[i].Substring(2) + " " + args[i + 1]);
            }
            return started;
        }
    }
}
