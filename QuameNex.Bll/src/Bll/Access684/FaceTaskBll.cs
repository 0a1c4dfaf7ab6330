/*
 * Pushes employee and visitor credentials (face photos, card numbers, fingerprint templates and
 * passwords) to networked face terminals, removes them again, and handles the terminals' UDP
 * replies. Each public entry point runs one SQL query, or fills a temp table and queries it on a
 * single connection, to get one EmpForFace row per employee per terminal; the private
 * DownloadFaceBatch and DeleteFaceBatch overloads then group rows by terminal IP and route them by
 * device type. "FaceL" rows go through the Linux API and "HQFace" rows through the HQ API. "AD" or
 * untyped rows get an FTP upload of photos and an Excel sheet, announced by a UDP dispatch.
 * Senders and the receive path share the static _batchFaceMsgID and _faceTaskEmpIds dictionaries
 * and _waitHandler: a sender blocks while too many batch messages are unanswered, and
 * ResoveFaceMsg, which handles at most one message queued by ReceiveFaceSocketMsg per call, clears
 * entries and releases it.
 */
using QuameNex.Bll.Face;
using QuameNex.Common.Common.NPOIFile;
using QuameNex.Dal;
using QuameNex.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using QuameNex.Access684.Model;
using QuameNex.Access684.Bll;
using QuameNex.Dal.Visitor;
using QuameNex.Common;
using System.Data.SqlClient;
using QuameNex.Model.Face;
using System.Collections;
using QuameNex.Model.Visitor;
using System.Text.RegularExpressions;
using NPOI.HSSF.UserModel;

namespace QuameNex.Bll.Access684
{
    /// <summary>
    /// Every member is static, so all callers share one set of pending-message dictionaries, one
    /// wait handle and one receive queue across the whole process.
    /// </summary>
    public class FaceTaskBll
    {
        /// <summary>
        /// 人脸接收监控过车
        /// </summary>
        public static event Delegate_RcvMsg_Monitor Event_RcvMsg_Monitor;

        /// <summary>
        /// Holds, per message ID, the employee IDs that went into that batch sheet. RecordResult
        /// removes IDs one by one as per-user replies arrive and drops the entry once the list is
        /// empty. ResoveFaceMsg drops it on the final reply, and RecordOutTimeResult drops it and
        /// logs the rest as timed out.
        /// </summary>
        public static ConcurrentDictionary<int, List<int>> _faceTaskEmpIds = new ConcurrentDictionary<int, List<int>>();//key:msgID value:下发人员

        /// <summary>
        /// 批量下发
        /// </summary>
        public static ConcurrentDictionary<int, DateTime> _batchFaceMsgID = new ConcurrentDictionary<int, DateTime>();//批量下发接收的msgid

        /// <summary>
        /// 线程处理同步
        /// </summary>
        public static EventWaitHandle _waitHandler = new AutoResetEvent(false);

        /// <summary>
        /// 最大通信中的设备数，实际运行时应小于MaxConnectThreadsPerProcessor
        /// </summary>
        public static int MaxCommunicatingFaceDevCount = 10;

        #region 批量下发

        /// <summary>
        /// 批量下发人脸
        /// </summary>
        /// <param name="faceIps">有权限的ip</param>
        public static void DownLoadFaceBatchByFaceIPs(string faceIps, Socket faceclient, FTP ftp, int taskId, List<string> empIDs)
        {
            // An empty filter means every registered terminal the employees have permission on,
            // not none.
            string whereFilter = string.Empty;
            if (!string.IsNullOrEmpty(faceIps))
            {
                // Turns a comma list into the inside of a quoted IN list: "a,b" becomes "a','b",
                // and the format below wraps it into IN ('a','b'). Quotes inside each value are
                // doubled first so they cannot end the literal.
                faceIps = SqlText(faceIps).Replace(",", "','");
                // The same filter text goes into both {0} slots, so the door-permission branch and
                // the public-authority branch of the UNION are both limited to these IPs.
                whereFilter = string.Format(" AND d.FaceIP in ('{0}')", faceIps);
            }
            // Finger and Finger2 take the first non-empty non-duress slot from left 1 to right 5;
            // duress fingers go only to ForceFinger, as in DownLoadFaceBatch.
            string sql = string.Format(@"SELECT F.*,E.CardID,E.CardID2,E.EmpName,E.Pwd,E.UserNo,FaceUserType,FaceUserPwd,
(CASE WHEN LeftCode1 IS NOT NULL AND DATALENGTH(LeftCode1)>0 AND Left1IsForce=0 THEN LeftCode1
WHEN LeftCode2 IS NOT NULL AND DATALENGTH(LeftCode2)>0 AND Left2IsForce=0 THEN LeftCode2
WHEN LeftCode3 IS NOT NULL AND DATALENGTH(LeftCode3)>0 AND Left3IsForce=0 THEN LeftCode3
WHEN LeftCode4 IS NOT NULL AND DATALENGTH(LeftCode4)>0 AND Left4IsForce=0 THEN LeftCode4
WHEN LeftCode5 IS NOT NULL AND DATALENGTH(LeftCode5)>0 AND Left5IsForce=0 THEN LeftCode5
WHEN RightCode1 IS NOT NULL AND DATALENGTH(RightCode1)>0 AND Right1IsForce=0 THEN RightCode1
WHEN RightCode2 IS NOT NULL AND DATALENGTH(RightCode2)>0 AND Right2IsForce=0 THEN RightCode2
WHEN RightCode3 IS NOT NULL AND DATALENGTH(RightCode3)>0 AND Right3IsForce=0 THEN RightCode3
WHEN RightCode4 IS NOT NULL AND DATALENGTH(RightCode4)>0 AND Right4IsForce=0 THEN RightCode4 
WHEN RightCode5 IS NOT NULL AND DATALENGTH(RightCode5)>0 AND Right5IsForce=0 THEN RightCode5 
ELSE '' END) Finger,
(CASE WHEN Column2_LeftCode1 IS NOT NULL AND DATALENGTH(Column2_LeftCode1)>0 AND Left1IsForce=0 THEN Column2_LeftCode1
WHEN Column2_LeftCode2 IS NOT NULL AND DATALENGTH(Column2_LeftCode2)>0 AND Left2IsForce=0 THEN Column2_LeftCode2
WHEN Column2_LeftCode3 IS NOT NULL AND DATALENGTH(Column2_LeftCode3)>0 AND Left3IsForce=0 THEN Column2_LeftCode3
WHEN Column2_LeftCode4 IS NOT NULL AND DATALENGTH(Column2_LeftCode4)>0 AND Left4IsForce=0 THEN Column2_LeftCode4
WHEN Column2_LeftCode5 IS NOT NULL AND DATALENGTH(Column2_LeftCode5)>0 AND Left5IsForce=0 THEN Column2_LeftCode5
WHEN Column2_RightCode1 IS NOT NULL AND DATALENGTH(Column2_RightCode1)>0 AND Right1IsForce=0 THEN Column2_RightCode1
WHEN Column2_RightCode2 IS NOT NULL AND DATALENGTH(Column2_RightCode2)>0 AND Right2IsForce=0 THEN Column2_RightCode2
WHEN Column2_RightCode3 IS NOT NULL AND DATALENGTH(Column2_RightCode3)>0 AND Right3IsForce=0 THEN Column2_RightCode3
WHEN Column2_RightCode4 IS NOT NULL AND DATALENGTH(Column2_RightCode4)>0 AND Right4IsForce=0 THEN Column2_RightCode4 
WHEN Column2_RightCode5 IS NOT NULL AND DATALENGTH(Column2_RightCode5)>0 AND Right5IsForce=0 THEN Column2_RightCode5 
ELSE '' END) Finger2,
(CASE WHEN LeftCode1 IS NOT NULL AND DATALENGTH(LeftCode1)>0 AND Left1IsForce=1 THEN LeftCode1
WHEN LeftCode2 IS NOT NULL AND DATALENGTH(LeftCode2)>0 AND Left2IsForce=1 THEN LeftCode2
WHEN LeftCode3 IS NOT NULL AND DATALENGTH(LeftCode3)>0 AND Left3IsForce=1 THEN LeftCode3
WHEN LeftCode4 IS NOT NULL AND DATALENGTH(LeftCode4)>0 AND Left4IsForce=1 THEN LeftCode4
WHEN LeftCode5 IS NOT NULL AND DATALENGTH(LeftCode5)>0 AND Left5IsForce=1 THEN LeftCode5
WHEN RightCode1 IS NOT NULL AND DATALENGTH(RightCode1)>0 AND Right1IsForce=1 THEN RightCode1
WHEN RightCode2 IS NOT NULL AND DATALENGTH(RightCode2)>0 AND Right2IsForce=1 THEN RightCode2
WHEN RightCode3 IS NOT NULL AND DATALENGTH(RightCode3)>0 AND Right3IsForce=1 THEN RightCode3
WHEN RightCode4 IS NOT NULL AND DATALENGTH(RightCode4)>0 AND Right4IsForce=1 THEN RightCode4 
WHEN RightCode5 IS NOT NULL AND DATALENGTH(RightCode5)>0 AND Right5IsForce=1 THEN RightCode5 
ELSE '' END) ForceFinger,
(CASE WHEN Column2_LeftCode1 IS NOT NULL AND DATALENGTH(Column2_LeftCode1)>0 AND Left1IsForce=1 THEN Column2_LeftCode1
WHEN Column2_LeftCode2 IS NOT NULL AND DATALENGTH(Column2_LeftCode2)>0 AND Left2IsForce=1 THEN Column2_LeftCode2
WHEN Column2_LeftCode3 IS NOT NULL AND DATALENGTH(Column2_LeftCode3)>0 AND Left3IsForce=1 THEN Column2_LeftCode3
WHEN Column2_LeftCode4 IS NOT NULL AND DATALENGTH(Column2_LeftCode4)>0 AND Left4IsForce=1 THEN Column2_LeftCode4
WHEN Column2_LeftCode5 IS NOT NULL AND DATALENGTH(Column2_LeftCode5)>0 AND Left5IsForce=1 THEN Column2_LeftCode5
WHEN Column2_RightCode1 IS NOT NULL AND DATALENGTH(Column2_RightCode1)>0 AND Right1IsForce=1 THEN Column2_RightCode1
WHEN Column2_RightCode2 IS NOT NULL AND DATALENGTH(Column2_RightCode2)>0 AND Right2IsForce=1 THEN Column2_RightCode2
WHEN Column2_RightCode3 IS NOT NULL AND DATALENGTH(Column2_RightCode3)>0 AND Right3IsForce=1 THEN Column2_RightCode3
WHEN Column2_RightCode4 IS NOT NULL AND DATALENGTH(Column2_RightCode4)>0 AND Right4IsForce=1 THEN Column2_RightCode4 
WHEN Column2_RightCode5 IS NOT NULL AND DATALENGTH(Column2_RightCode5)>0 AND Right5IsForce=1 THEN Column2_RightCode5 
ELSE '' END) ForceFinger2
FROM Employee E LEFT join QuameNex_FingerInfo_ZhiAn FI ON E.EmpID=FI.EmpID
INNER JOIN (select DISTINCT d.FaceIP,d.FacePort,FD.HQDevId,FD.DevType,FD.CommunicatePwd,ec.EmployeeID AS EmpID from DoorList d 
inner join CompetenceList c on d.DoorNo = c.ValidDoorNo AND d.DeviceID=c.DeviceID
inner join CompetenceListD cd on cd.CompetenceGroupID=c.CompetenceGroupID
inner join EmpCompetenceList ec on ec.CompetenceGroupDID=cd.CompetenceGroupDID
INNER JOIN QuameNex_FaceDevList FD ON FD.DevIP=D.FaceIP
where FD.ID is not null {0}
UNION
select DISTINCT D.FaceIP,d.FacePort,FD.HQDevId,FD.DevType,FD.CommunicatePwd,CE.EmployeeID AS EmpID from DoorList D
INNER JOIN CompetenceListAuthority C ON D.DeviceID=C.DeviceID AND C.ValidDoorNo=D.DoorNo
INNER JOIN CompetenceListAuthorityGroup G ON C.ObjectID=G.Id 
INNER JOIN CompetenceListAuthorityRight CR ON G.Id=CR.CompetenceListAuthorityGroupId
INNER JOIN CompetenceListAuthorityEmployee CE ON CR.EmployeeRightId=CE.Id
INNER JOIN QuameNex_FaceDevList FD ON FD.DevIP=D.FaceIP
where FD.ID is not null {0}) F ON E.EmpID=F.EmpID", whereFilter);
            // The left join keeps employees with no fingerprint row; their finger columns come
            // back as '' from the CASE ELSE. The inner join to the permission subquery yields one
            // row per employee per registered terminal (FD.ID not null), and UNION removes pairs
            // found through both permission schemes.
            var dataResults = DataBaseCom._db.ExecuteReader<EmpForFace>(sql, new { });
            // empIDs must not be null. An empty list means no extra filtering, while a non-empty
            // one keeps only rows whose EmpID, as text, is in the list, e.g. "42" keeps EmpID 42.
            if (empIDs.Count > 0)
            {
                // Where is deferred, so the filter is applied each time DownloadFaceBatch
                // enumerates the sequence, including its Count calls.
                dataResults = dataResults.Where(x => empIDs.Contains(x.EmpID.ToString()));
            }
            // Passing taskId makes the AD path reuse it as the message ID and skip inserting a new
            // task row; the other overloads leave it at -1.
            DownloadFaceBatch(dataResults, faceclient, ftp, taskId);
        }

        /// <summary>
        /// Pushes a single employee to every terminal they may open through either permission
        /// scheme, optionally skipping one IP. UpdateFaceImageTask uses it to spread a photo
        /// captured at one terminal to the others.
        /// </summary>
        public static void DownLoadFaceBatchByEmpId(string ignoreFaceIp, int empID, Socket faceclient, FTP ftp)
        {
            string whereFilter = string.Empty;
            if (!string.IsNullOrEmpty(ignoreFaceIp))
            {
                // Excludes the terminal named by ignoreFaceIp, with quotes doubled so the value
                // stays inside its literal.
                whereFilter = string.Format(" AND d.FaceIP!='{0}'", SqlText(ignoreFaceIp));
            }
            // Same shape as the query in DownLoadFaceBatchByFaceIPs, with the employee condition
            // added to the outer join. empID is an int, so it is formatted without quoting.
            string sql = string.Format(@"SELECT F.*,E.CardID,E.CardID2,E.EmpName,E.Pwd,E.UserNo,FaceUserType,FaceUserPwd,
(CASE WHEN LeftCode1 IS NOT NULL AND DATALENGTH(LeftCode1)>0 AND Left1IsForce=0 THEN LeftCode1
WHEN LeftCode2 IS NOT NULL AND DATALENGTH(LeftCode2)>0 AND Left2IsForce=0 THEN LeftCode2
WHEN LeftCode3 IS NOT NULL AND DATALENGTH(LeftCode3)>0 AND Left3IsForce=0 THEN LeftCode3
WHEN LeftCode4 IS NOT NULL AND DATALENGTH(LeftCode4)>0 AND Left4IsForce=0 THEN LeftCode4
WHEN LeftCode5 IS NOT NULL AND DATALENGTH(LeftCode5)>0 AND Left5IsForce=0 THEN LeftCode5
WHEN RightCode1 IS NOT NULL AND DATALENGTH(RightCode1)>0 AND Right1IsForce=0 THEN RightCode1
WHEN RightCode2 IS NOT NULL AND DATALENGTH(RightCode2)>0 AND Right2IsForce=0 THEN RightCode2
WHEN RightCode3 IS NOT NULL AND DATALENGTH(RightCode3)>0 AND Right3IsForce=0 THEN RightCode3
WHEN RightCode4 IS NOT NULL AND DATALENGTH(RightCode4)>0 AND Right4IsForce=0 THEN RightCode4 
WHEN RightCode5 IS NOT NULL AND DATALENGTH(RightCode5)>0 AND Right5IsForce=0 THEN RightCode5 
ELSE '' END) Finger,
(CASE WHEN Column2_LeftCode1 IS NOT NULL AND DATALENGTH(Column2_LeftCode1)>0 AND Left1IsForce=0 THEN Column2_LeftCode1
WHEN Column2_LeftCode2 IS NOT NULL AND DATALENGTH(Column2_LeftCode2)>0 AND Left2IsForce=0 THEN Column2_LeftCode2
WHEN Column2_LeftCode3 IS NOT NULL AND DATALENGTH(Column2_LeftCode3)>0 AND Left3IsForce=0 THEN Column2_LeftCode3
WHEN Column2_LeftCode4 IS NOT NULL AND DATALENGTH(Column2_LeftCode4)>0 AND Left4IsForce=0 THEN Column2_LeftCode4
WHEN Column2_LeftCode5 IS NOT NULL AND DATALENGTH(Column2_LeftCode5)>0 AND Left5IsForce=0 THEN Column2_LeftCode5
WHEN Column2_RightCode1 IS NOT NULL AND DATALENGTH(Column2_RightCode1)>0 AND Right1IsForce=0 THEN Column2_RightCode1
WHEN Column2_RightCode2 IS NOT NULL AND DATALENGTH(Column2_RightCode2)>0 AND Right2IsForce=0 THEN Column2_RightCode2
WHEN Column2_RightCode3 IS NOT NULL AND DATALENGTH(Column2_RightCode3)>0 AND Right3IsForce=0 THEN Column2_RightCode3
WHEN Column2_RightCode4 IS NOT NULL AND DATALENGTH(Column2_RightCode4)>0 AND Right4IsForce=0 THEN Column2_RightCode4 
WHEN Column2_RightCode5 IS NOT NULL AND DATALENGTH(Column2_RightCode5)>0 AND Right5IsForce=0 THEN Column2_RightCode5 
ELSE '' END) Finger2,
(CASE WHEN LeftCode1 IS NOT NULL AND DATALENGTH(LeftCode1)>0 AND Left1IsForce=1 THEN LeftCode1
WHEN LeftCode2 IS NOT NULL AND DATALENGTH(LeftCode2)>0 AND Left2IsForce=1 THEN LeftCode2
WHEN LeftCode3 IS NOT NULL AND DATALENGTH(LeftCode3)>0 AND Left3IsForce=1 THEN LeftCode3
WHEN LeftCode4 IS NOT NULL AND DATALENGTH(LeftCode4)>0 AND Left4IsForce=1 THEN LeftCode4
WHEN LeftCode5 IS NOT NULL AND DATALENGTH(LeftCode5)>0 AND Left5IsForce=1 THEN LeftCode5
WHEN RightCode1 IS NOT NULL AND DATALENGTH(RightCode1)>0 AND Right1IsForce=1 THEN RightCode1
WHEN RightCode2 IS NOT NULL AND DATALENGTH(RightCode2)>0 AND Right2IsForce=1 THEN RightCode2
WHEN RightCode3 IS NOT NULL AND DATALENGTH(RightCode3)>0 AND Right3IsForce=1 THEN RightCode3
WHEN RightCode4 IS NOT NULL AND DATALENGTH(RightCode4)>0 AND Right4IsForce=1 THEN RightCode4 
WHEN RightCode5 IS NOT NULL AND DATALENGTH(RightCode5)>0 AND Right5IsForce=1 THEN RightCode5 
ELSE '' END) ForceFinger,
(CASE WHEN Column2_LeftCode1 IS NOT NULL AND DATALENGTH(Column2_LeftCode1)>0 AND Left1IsForce=1 THEN Column2_LeftCode1
WHEN Column2_LeftCode2 IS NOT NULL AND DATALENGTH(Column2_LeftCode2)>0 AND Left2IsForce=1 THEN Column2_LeftCode2
WHEN Column2_LeftCode3 IS NOT NULL AND DATALENGTH(Column2_LeftCode3)>0 AND Left3IsForce=1 THEN Column2_LeftCode3
WHEN Column2_LeftCode4 IS NOT NULL AND DATALENGTH(Column2_LeftCode4)>0 AND Left4IsForce=1 THEN Column2_LeftCode4
WHEN Column2_LeftCode5 IS NOT NULL AND DATALENGTH(Column2_LeftCode5)>0 AND Left5IsForce=1 THEN Column2_LeftCode5
WHEN Column2_RightCode1 IS NOT NULL AND DATALENGTH(Column2_RightCode1)>0 AND Right1IsForce=1 THEN Column2_RightCode1
WHEN Column2_RightCode2 IS NOT NULL AND DATALENGTH(Column2_RightCode2)>0 AND Right2IsForce=1 THEN Column2_RightCode2
WHEN Column2_RightCode3 IS NOT NULL AND DATALENGTH(Column2_RightCode3)>0 AND Right3IsForce=1 THEN Column2_RightCode3
WHEN Column2_RightCode4 IS NOT NULL AND DATALENGTH(Column2_RightCode4)>0 AND Right4IsForce=1 THEN Column2_RightCode4 
WHEN Column2_RightCode5 IS NOT NULL AND DATALENGTH(Column2_RightCode5)>0 AND Right5IsForce=1 THEN Column2_RightCode5 
ELSE '' END) ForceFinger2
FROM Employee E LEFT join QuameNex_FingerInfo_ZhiAn FI ON E.EmpID=FI.EmpID
INNER JOIN (select DISTINCT d.FaceIP,d.FacePort,FD.HQDevId,FD.DevType,FD.CommunicatePwd,ec.EmployeeID AS EmpID from DoorList d 
inner join CompetenceList c on d.DoorNo = c.ValidDoorNo AND d.DeviceID=c.DeviceID
inner join CompetenceListD cd on cd.CompetenceGroupID=c.CompetenceGroupID
inner join EmpCompetenceList ec on ec.CompetenceGroupDID=cd.CompetenceGroupDID
INNER JOIN QuameNex_FaceDevList FD ON FD.DevIP=D.FaceIP
where FD.ID is not null {0}
UNION
select DISTINCT D.FaceIP,d.FacePort,FD.HQDevId,FD.DevType,FD.CommunicatePwd,CE.EmployeeID AS EmpID from DoorList D
INNER JOIN CompetenceListAuthority C ON D.DeviceID=C.DeviceID AND C.ValidDoorNo=D.DoorNo
INNER JOIN CompetenceListAuthorityGroup G ON C.ObjectID=G.Id 
INNER JOIN CompetenceListAuthorityRight CR ON G.Id=CR.CompetenceListAuthorityGroupId
INNER JOIN CompetenceListAuthorityEmployee CE ON CR.EmployeeRightId=CE.Id
INNER JOIN QuameNex_FaceDevList FD ON FD.DevIP=D.FaceIP
where FD.ID is not null {0}) F ON E.EmpID=F.EmpID AND E.EmpID={1}", whereFilter, empID);
            var dataResults = DataBaseCom._db.ExecuteReader<EmpForFace>(sql, new { });

            // No taskId is given, so any AD dispatch for this employee gets a fresh message ID and
            // task row.
            DownloadFaceBatch(dataResults, faceclient, ftp);
        }

        /// <summary>
        /// 批量下发人脸
        /// </summary>
        /// <param name="deviceIDs">有权限的设备</param>
        public static void DownLoadFaceBatch(string deviceIDs, Socket faceclient, FTP ftp, List<string> empIDs)
        {
            // With no device list the query covers every terminal that is reachable through door
            // permissions.
            string whereFilter = string.Empty;
            if (!string.IsNullOrEmpty(deviceIDs))
            {
                // SqlIdList keeps only digits, commas and spaces, so "3, 7;x" becomes "3, 7" and
                // the filter reads IN (3, 7).
                whereFilter = string.Format(" AND d.DeviceID in ({0})", SqlIdList(deviceIDs));
            }
            // Unlike DownLoadFaceBatchByFaceIPs, only the door-permission branch is queried here;
            // public authority groups are pushed by DownLoadPublicFaceBatchByDevs.
            string sql = string.Format(@"SELECT F.*,E.CardID,E.CardID2,E.EmpName,E.Pwd,E.UserNo,FaceUserType,FaceUserPwd,
(CASE WHEN LeftCode1 IS NOT NULL AND DATALENGTH(LeftCode1)>0 AND Left1IsForce=0 THEN LeftCode1
WHEN LeftCode2 IS NOT NULL AND DATALENGTH(LeftCode2)>0 AND Left2IsForce=0 THEN LeftCode2
WHEN LeftCode3 IS NOT NULL AND DATALENGTH(LeftCode3)>0 AND Left3IsForce=0 THEN LeftCode3
WHEN LeftCode4 IS NOT NULL AND DATALENGTH(LeftCode4)>0 AND Left4IsForce=0 THEN LeftCode4
WHEN LeftCode5 IS NOT NULL AND DATALENGTH(LeftCode5)>0 AND Left5IsForce=0 THEN LeftCode5
WHEN RightCode1 IS NOT NULL AND DATALENGTH(RightCode1)>0 AND Right1IsForce=0 THEN RightCode1
WHEN RightCode2 IS NOT NULL AND DATALENGTH(RightCode2)>0 AND Right2IsForce=0 THEN RightCode2
WHEN RightCode3 IS NOT NULL AND DATALENGTH(RightCode3)>0 AND Right3IsForce=0 THEN RightCode3
WHEN RightCode4 IS NOT NULL AND DATALENGTH(RightCode4)>0 AND Right4IsForce=0 THEN RightCode4 
WHEN RightCode5 IS NOT NULL AND DATALENGTH(RightCode5)>0 AND Right5IsForce=0 THEN RightCode5 
ELSE '' END) Finger,
(CASE WHEN Column2_LeftCode1 IS NOT NULL AND DATALENGTH(Column2_LeftCode1)>0 AND Left1IsForce=0 THEN Column2_LeftCode1
WHEN Column2_LeftCode2 IS NOT NULL AND DATALENGTH(Column2_LeftCode2)>0 AND Left2IsForce=0 THEN Column2_LeftCode2
WHEN Column2_LeftCode3 IS NOT NULL AND DATALENGTH(Column2_LeftCode3)>0 AND Left3IsForce=0 THEN Column2_LeftCode3
WHEN Column2_LeftCode4 IS NOT NULL AND DATALENGTH(Column2_LeftCode4)>0 AND Left4IsForce=0 THEN Column2_LeftCode4
WHEN Column2_LeftCode5 IS NOT NULL AND DATALENGTH(Column2_LeftCode5)>0 AND Left5IsForce=0 THEN Column2_LeftCode5
WHEN Column2_RightCode1 IS NOT NULL AND DATALENGTH(Column2_RightCode1)>0 AND Right1IsForce=0 THEN Column2_RightCode1
WHEN Column2_RightCode2 IS NOT NULL AND DATALENGTH(Column2_RightCode2)>0 AND Right2IsForce=0 THEN Column2_RightCode2
WHEN Column2_RightCode3 IS NOT NULL AND DATALENGTH(Column2_RightCode3)>0 AND Right3IsForce=0 THEN Column2_RightCode3
WHEN Column2_RightCode4 IS NOT NULL AND DATALENGTH(Column2_RightCode4)>0 AND Right4IsForce=0 THEN Column2_RightCode4 
WHEN Column2_RightCode5 IS NOT NULL AND DATALENGTH(Column2_RightCode5)>0 AND Right5IsForce=0 THEN Column2_RightCode5 
ELSE '' END) Finger2,
(CASE WHEN LeftCode1 IS NOT NULL AND DATALENGTH(LeftCode1)>0 AND Left1IsForce=1 THEN LeftCode1
WHEN LeftCode2 IS NOT NULL AND DATALENGTH(LeftCode2)>0 AND Left2IsForce=1 THEN LeftCode2
WHEN LeftCode3 IS NOT NULL AND DATALENGTH(LeftCode3)>0 AND Left3IsForce=1 THEN LeftCode3
WHEN LeftCode4 IS NOT NULL AND DATALENGTH(LeftCode4)>0 AND Left4IsForce=1 THEN LeftCode4
WHEN LeftCode5 IS NOT NULL AND DATALENGTH(LeftCode5)>0 AND Left5IsForce=1 THEN LeftCode5
WHEN RightCode1 IS NOT NULL AND DATALENGTH(RightCode1)>0 AND Right1IsForce=1 THEN RightCode1
WHEN RightCode2 IS NOT NULL AND DATALENGTH(RightCode2)>0 AND Right2IsForce=1 THEN RightCode2
WHEN RightCode3 IS NOT NULL AND DATALENGTH(RightCode3)>0 AND Right3IsForce=1 THEN RightCode3
WHEN RightCode4 IS NOT NULL AND DATALENGTH(RightCode4)>0 AND Right4IsForce=1 THEN RightCode4 
WHEN RightCode5 IS NOT NULL AND DATALENGTH(RightCode5)>0 AND Right5IsForce=1 THEN RightCode5 
ELSE '' END) ForceFinger,
(CASE WHEN Column2_LeftCode1 IS NOT NULL AND DATALENGTH(Column2_LeftCode1)>0 AND Left1IsForce=1 THEN Column2_LeftCode1
WHEN Column2_LeftCode2 IS NOT NULL AND DATALENGTH(Column2_LeftCode2)>0 AND Left2IsForce=1 THEN Column2_LeftCode2
WHEN Column2_LeftCode3 IS NOT NULL AND DATALENGTH(Column2_LeftCode3)>0 AND Left3IsForce=1 THEN Column2_LeftCode3
WHEN Column2_LeftCode4 IS NOT NULL AND DATALENGTH(Column2_LeftCode4)>0 AND Left4IsForce=1 THEN Column2_LeftCode4
WHEN Column2_LeftCode5 IS NOT NULL AND DATALENGTH(Column2_LeftCode5)>0 AND Left5IsForce=1 THEN Column2_LeftCode5
WHEN Column2_RightCode1 IS NOT NULL AND DATALENGTH(Column2_RightCode1)>0 AND Right1IsForce=1 THEN Column2_RightCode1
WHEN Column2_RightCode2 IS NOT NULL AND DATALENGTH(Column2_RightCode2)>0 AND Right2IsForce=1 THEN Column2_RightCode2
WHEN Column2_RightCode3 IS NOT NULL AND DATALENGTH(Column2_RightCode3)>0 AND Right3IsForce=1 THEN Column2_RightCode3
WHEN Column2_RightCode4 IS NOT NULL AND DATALENGTH(Column2_RightCode4)>0 AND Right4IsForce=1 THEN Column2_RightCode4 
WHEN Column2_RightCode5 IS NOT NULL AND DATALENGTH(Column2_RightCode5)>0 AND Right5IsForce=1 THEN Column2_RightCode5 
ELSE '' END) ForceFinger2
FROM Employee E LEFT join QuameNex_FingerInfo_ZhiAn FI ON E.EmpID=FI.EmpID
INNER JOIN (select DISTINCT d.FaceIP,d.FacePort,FD.HQDevId,FD.DevType,FD.CommunicatePwd,ec.EmployeeID AS EmpID from DoorList d 
inner join CompetenceList c on d.DoorNo = c.ValidDoorNo AND C.DeviceID=d.DeviceID
inner join CompetenceListD cd on cd.CompetenceGroupID=c.CompetenceGroupID
inner join EmpCompetenceList ec on ec.CompetenceGroupDID=cd.CompetenceGroupDID
INNER JOIN QuameNex_FaceDevList FD ON FD.DevIP=D.FaceIP
where FD.ID is not null {0}) F ON E.EmpID=F.EmpID", whereFilter);
            var dataResults = DataBaseCom._db.ExecuteReader<EmpForFace>(sql, new { });
            if (empIDs.Count > 0)
            {
                // The same deferred string comparison as above: only employees whose ID text
                // appears in empIDs stay in the batch.
                dataResults = dataResults.Where(x => empIDs.Contains(x.EmpID.ToString()));
            }
            DownloadFaceBatch(dataResults, faceclient, ftp);
        }

        /// <summary>
        /// Pushes a caller-supplied set of employees to the terminals their door permissions reach,
        /// using card numbers from the passed models where given. The models go into a temp table
        /// so a single query can join them against the permission tables.
        /// </summary>
        public static void DownLoadFaceBatch(List<EmployeeModel> emps, Socket faceclient, FTP ftp)
        {
            List<EmpForFace> dataResults = new List<EmpForFace>();
            SqlServerDatabase db2 = (SqlServerDatabase)DataBaseCom._db;//新建一个连接
            // A #TEMP table exists only on the connection that created it, so the create, every
            // insert and the select all run on conn inside one using block.
            string c = @"CREATE TABLE #TEMP(EmpID int not null,EmpName varchar(40) not null,CardID varchar(50),CardID2 varchar(50));";
            // Card numbers from the passed models win over the stored ones unless they are the
            // empty string; a NULL card fails the != '' test and falls back to the Employee row.
            // Name, password and user number always come from Employee.
            string s = @"SELECT F.*,EE.EmpName,EE.Pwd,EE.UserNo,FaceUserType,FaceUserPwd,
(CASE WHEN E.CardID!='' THEN E.CardID ELSE EE.CardID END) CardID,
(CASE WHEN E.CardID2!='' THEN E.CardID2 ELSE EE.CardID2 END) CardID2,
(CASE WHEN LeftCode1 IS NOT NULL AND DATALENGTH(LeftCode1)>0 AND Left1IsForce=0 THEN LeftCode1
WHEN LeftCode2 IS NOT NULL AND DATALENGTH(LeftCode2)>0 AND Left2IsForce=0 THEN LeftCode2
WHEN LeftCode3 IS NOT NULL AND DATALENGTH(LeftCode3)>0 AND Left3IsForce=0 THEN LeftCode3
WHEN LeftCode4 IS NOT NULL AND DATALENGTH(LeftCode4)>0 AND Left4IsForce=0 THEN LeftCode4
WHEN LeftCode5 IS NOT NULL AND DATALENGTH(LeftCode5)>0 AND Left5IsForce=0 THEN LeftCode5
WHEN RightCode1 IS NOT NULL AND DATALENGTH(RightCode1)>0 AND Right1IsForce=0 THEN RightCode1
WHEN RightCode2 IS NOT NULL AND DATALENGTH(RightCode2)>0 AND Right2IsForce=0 THEN RightCode2
WHEN RightCode3 IS NOT NULL AND DATALENGTH(RightCode3)>0 AND Right3IsForce=0 THEN RightCode3
WHEN RightCode4 IS NOT NULL AND DATALENGTH(RightCode4)>0 AND Right4IsForce=0 THEN RightCode4 
WHEN RightCode5 IS NOT NULL AND DATALENGTH(RightCode5)>0 AND Right5IsForce=0 THEN RightCode5 
ELSE '' END) Finger,
(CASE WHEN Column2_LeftCode1 IS NOT NULL AND DATALENGTH(Column2_LeftCode1)>0 AND Left1IsForce=0 THEN Column2_LeftCode1
WHEN Column2_LeftCode2 IS NOT NULL AND DATALENGTH(Column2_LeftCode2)>0 AND Left2IsForce=0 THEN Column2_LeftCode2
WHEN Column2_LeftCode3 IS NOT NULL AND DATALENGTH(Column2_LeftCode3)>0 AND Left3IsForce=0 THEN Column2_LeftCode3
WHEN Column2_LeftCode4 IS NOT NULL AND DATALENGTH(Column2_LeftCode4)>0 AND Left4IsForce=0 THEN Column2_LeftCode4
WHEN Column2_LeftCode5 IS NOT NULL AND DATALENGTH(Column2_LeftCode5)>0 AND Left5IsForce=0 THEN Column2_LeftCode5
WHEN Column2_RightCode1 IS NOT NULL AND DATALENGTH(Column2_RightCode1)>0 AND Right1IsForce=0 THEN Column2_RightCode1
WHEN Column2_RightCode2 IS NOT NULL AND DATALENGTH(Column2_RightCode2)>0 AND Right2IsForce=0 THEN Column2_RightCode2
WHEN Column2_RightCode3 IS NOT NULL AND DATALENGTH(Column2_RightCode3)>0 AND Right3IsForce=0 THEN Column2_RightCode3
WHEN Column2_RightCode4 IS NOT NULL AND DATALENGTH(Column2_RightCode4)>0 AND Right4IsForce=0 THEN Column2_RightCode4 
WHEN Column2_RightCode5 IS NOT NULL AND DATALENGTH(Column2_RightCode5)>0 AND Right5IsForce=0 THEN Column2_RightCode5 
ELSE '' END) Finger2,
(CASE WHEN LeftCode1 IS NOT NULL AND DATALENGTH(LeftCode1)>0 AND Left1IsForce=1 THEN LeftCode1
WHEN LeftCode2 IS NOT NULL AND DATALENGTH(LeftCode2)>0 AND Left2IsForce=1 THEN LeftCode2
WHEN LeftCode3 IS NOT NULL AND DATALENGTH(LeftCode3)>0 AND Left3IsForce=1 THEN LeftCode3
WHEN LeftCode4 IS NOT NULL AND DATALENGTH(LeftCode4)>0 AND Left4IsForce=1 THEN LeftCode4
WHEN LeftCode5 IS NOT NULL AND DATALENGTH(LeftCode5)>0 AND Left5IsForce=1 THEN LeftCode5
WHEN RightCode1 IS NOT NULL AND DATALENGTH(RightCode1)>0 AND Right1IsForce=1 THEN RightCode1
WHEN RightCode2 IS NOT NULL AND DATALENGTH(RightCode2)>0 AND Right2IsForce=1 THEN RightCode2
WHEN RightCode3 IS NOT NULL AND DATALENGTH(RightCode3)>0 AND Right3IsForce=1 THEN RightCode3
WHEN RightCode4 IS NOT NULL AND DATALENGTH(RightCode4)>0 AND Right4IsForce=1 THEN RightCode4 
WHEN RightCode5 IS NOT NULL AND DATALENGTH(RightCode5)>0 AND Right5IsForce=1 THEN RightCode5 
ELSE '' END) ForceFinger,
(CASE WHEN Column2_LeftCode1 IS NOT NULL AND DATALENGTH(Column2_LeftCode1)>0 AND Left1IsForce=1 THEN Column2_LeftCode1
WHEN Column2_LeftCode2 IS NOT NULL AND DATALENGTH(Column2_LeftCode2)>0 AND Left2IsForce=1 THEN Column2_LeftCode2
WHEN Column2_LeftCode3 IS NOT NULL AND DATALENGTH(Column2_LeftCode3)>0 AND Left3IsForce=1 THEN Column2_LeftCode3
WHEN Column2_LeftCode4 IS NOT NULL AND DATALENGTH(Column2_LeftCode4)>0 AND Left4IsForce=1 THEN Column2_LeftCode4
WHEN Column2_LeftCode5 IS NOT NULL AND DATALENGTH(Column2_LeftCode5)>0 AND Left5IsForce=1 THEN Column2_LeftCode5
WHEN Column2_RightCode1 IS NOT NULL AND DATALENGTH(Column2_RightCode1)>0 AND Right1IsForce=1 THEN Column2_RightCode1
WHEN Column2_RightCode2 IS NOT NULL AND DATALENGTH(Column2_RightCode2)>0 AND Right2IsForce=1 THEN Column2_RightCode2
WHEN Column2_RightCode3 IS NOT NULL AND DATALENGTH(Column2_RightCode3)>0 AND Right3IsForce=1 THEN Column2_RightCode3
WHEN Column2_RightCode4 IS NOT NULL AND DATALENGTH(Column2_RightCode4)>0 AND Right4IsForce=1 THEN Column2_RightCode4 
WHEN Column2_RightCode5 IS NOT NULL AND DATALENGTH(Column2_RightCode5)>0 AND Right5IsForce=1 THEN Column2_RightCode5 
ELSE '' END) ForceFinger2
FROM #TEMP E LEFT join QuameNex_FingerInfo_ZhiAn FI ON E.EmpID=FI.EmpID
INNER JOIN (select DISTINCT d.FaceIP,d.FacePort,FD.HQDevId,FD.DevType,FD.CommunicatePwd,ec.EmployeeID AS EmpID from DoorList d 
inner join CompetenceList c on d.DoorNo = c.ValidDoorNo AND C.DeviceID=d.DeviceID
inner join CompetenceListD cd on cd.CompetenceGroupID=c.CompetenceGroupID
inner join EmpCompetenceList ec on ec.CompetenceGroupDID=cd.CompetenceGroupDID
INNER JOIN QuameNex_FaceDevList FD ON FD.DevIP=D.FaceIP 
where FD.ID is not null) F ON E.EmpID=F.EmpID
INNER JOIN Employee EE ON EE.EmpID=E.EmpID";
            using (SqlConnection conn = db2.GetConnection())
            {
                conn.Open();
                db2.ExecuteNonQuery(c, conn);
                foreach (EmployeeModel dt in emps)
                {
                    // SqlText(null) returns null, which string.Format writes as nothing, so a
                    // model with no CardID inserts '' and the query then takes the stored card.
                    string d = string.Format("INSERT INTO #TEMP VALUES({0},'{1}','{2}','{3}')", dt.EmpID, SqlText(dt.EmpName), SqlText(dt.CardID), SqlText(dt.CardID2));
                    db2.ExecuteNonQuery(d, conn);
                }

                // ToList reads every row while conn is still open; a deferred result would be read
                // only after the using block had closed the connection.
                dataResults = db2.ExecuteReader<EmpForFace>(conn, s, new { }).ToList();
            }
            // Runs after the connection is disposed, so the slow device traffic does not hold a
            // database connection.
            DownloadFaceBatch(dataResults, faceclient, ftp);
        }

        /// <summary>
        /// 批量下发公共权限人脸
        /// </summary>
        public static void DownLoadPublicFaceBatch(List<EmployeeModel> emps, Socket faceclient, FTP ftp)
        {
            // Public-authority variant of the list overload: the temp table carries only ID and
            // cards, and the query joins through the authority group tables instead of door
            // permission groups.
            List<EmpForFace> dataResults = new List<EmpForFace>();
            SqlServerDatabase db2 = (SqlServerDatabase)DataBaseCom._db;//新建一个连接
            string c = @"CREATE TABLE #TEMP(EmpID int not null,CardID varchar(50),CardID2 varchar(50));";
            // Name, password and user number come from Employee (EE); the cards use the same
            // fall-back as the door-permission variant, so an empty card in the model keeps the
            // stored one.
            string s = @"SELECT F.*,EE.EmpName,EE.Pwd,EE.UserNo,FaceUserType,FaceUserPwd,
(CASE WHEN E.CardID!='' THEN E.CardID ELSE EE.CardID END) CardID,
(CASE WHEN E.CardID2!='' THEN E.CardID2 ELSE EE.CardID2 END) CardID2,
(CASE WHEN LeftCode1 IS NOT NULL AND DATALENGTH(LeftCode1)>0 AND Left1IsForce=0 THEN LeftCode1
WHEN LeftCode2 IS NOT NULL AND DATALENGTH(LeftCode2)>0 AND Left2IsForce=0 THEN LeftCode2
WHEN LeftCode3 IS NOT NULL AND DATALENGTH(LeftCode3)>0 AND Left3IsForce=0 THEN LeftCode3
WHEN LeftCode4 IS NOT NULL AND DATALENGTH(LeftCode4)>0 AND Left4IsForce=0 THEN LeftCode4
WHEN LeftCode5 IS NOT NULL AND DATALENGTH(LeftCode5)>0 AND Left5IsForce=0 THEN LeftCode5
WHEN RightCode1 IS NOT NULL AND DATALENGTH(RightCode1)>0 AND Right1IsForce=0 THEN RightCode1
WHEN RightCode2 IS NOT NULL AND DATALENGTH(RightCode2)>0 AND Right2IsForce=0 THEN RightCode2
WHEN RightCode3 IS NOT NULL AND DATALENGTH(RightCode3)>0 AND Right3IsForce=0 THEN RightCode3
WHEN RightCode4 IS NOT NULL AND DATALENGTH(RightCode4)>0 AND Right4IsForce=0 THEN RightCode4 
WHEN RightCode5 IS NOT NULL AND DATALENGTH(RightCode5)>0 AND Right5IsForce=0 THEN RightCode5 
ELSE '' END) Finger,
(CASE WHEN Column2_LeftCode1 IS NOT NULL AND DATALENGTH(Column2_LeftCode1)>0 AND Left1IsForce=0 THEN Column2_LeftCode1
WHEN Column2_LeftCode2 IS NOT NULL AND DATALENGTH(Column2_LeftCode2)>0 AND Left2IsForce=0 THEN Column2_LeftCode2
WHEN Column2_LeftCode3 IS NOT NULL AND DATALENGTH(Column2_LeftCode3)>0 AND Left3IsForce=0 THEN Column2_LeftCode3
WHEN Column2_LeftCode4 IS NOT NULL AND DATALENGTH(Column2_LeftCode4)>0 AND Left4IsForce=0 THEN Column2_LeftCode4
WHEN Column2_LeftCode5 IS NOT NULL AND DATALENGTH(Column2_LeftCode5)>0 AND Left5IsForce=0 THEN Column2_LeftCode5
WHEN Column2_RightCode1 IS NOT NULL AND DATALENGTH(Column2_RightCode1)>0 AND Right1IsForce=0 THEN Column2_RightCode1
WHEN Column2_RightCode2 IS NOT NULL AND DATALENGTH(Column2_RightCode2)>0 AND Right2IsForce=0 THEN Column2_RightCode2
WHEN Column2_RightCode3 IS NOT NULL AND DATALENGTH(Column2_RightCode3)>0 AND Right3IsForce=0 THEN Column2_RightCode3
WHEN Column2_RightCode4 IS NOT NULL AND DATALENGTH(Column2_RightCode4)>0 AND Right4IsForce=0 THEN Column2_RightCode4 
WHEN Column2_RightCode5 IS NOT NULL AND DATALENGTH(Column2_RightCode5)>0 AND Right5IsForce=0 THEN Column2_RightCode5 
ELSE '' END) Finger2,
(CASE WHEN LeftCode1 IS NOT NULL AND DATALENGTH(LeftCode1)>0 AND Left1IsForce=1 THEN LeftCode1
WHEN LeftCode2 IS NOT NULL AND DATALENGTH(LeftCode2)>0 AND Left2IsForce=1 THEN LeftCode2
WHEN LeftCode3 IS NOT NULL AND DATALENGTH(LeftCode3)>0 AND Left3IsForce=1 THEN LeftCode3
WHEN LeftCode4 IS NOT NULL AND DATALENGTH(LeftCode4)>0 AND Left4IsForce=1 THEN LeftCode4
WHEN LeftCode5 IS NOT NULL AND DATALENGTH(LeftCode5)>0 AND Left5IsForce=1 THEN LeftCode5
WHEN RightCode1 IS NOT NULL AND DATALENGTH(RightCode1)>0 AND Right1IsForce=1 THEN RightCode1
WHEN RightCode2 IS NOT NULL AND DATALENGTH(RightCode2)>0 AND Right2IsForce=1 THEN RightCode2
WHEN RightCode3 IS NOT NULL AND DATALENGTH(RightCode3)>0 AND Right3IsForce=1 THEN RightCode3
WHEN RightCode4 IS NOT NULL AND DATALENGTH(RightCode4)>0 AND Right4IsForce=1 THEN RightCode4 
WHEN RightCode5 IS NOT NULL AND DATALENGTH(RightCode5)>0 AND Right5IsForce=1 THEN RightCode5 
ELSE '' END) ForceFinger,
(CASE WHEN Column2_LeftCode1 IS NOT NULL AND DATALENGTH(Column2_LeftCode1)>0 AND Left1IsForce=1 THEN Column2_LeftCode1
WHEN Column2_LeftCode2 IS NOT NULL AND DATALENGTH(Column2_LeftCode2)>0 AND Left2IsForce=1 THEN Column2_LeftCode2
WHEN Column2_LeftCode3 IS NOT NULL AND DATALENGTH(Column2_LeftCode3)>0 AND Left3IsForce=1 THEN Column2_LeftCode3
WHEN Column2_LeftCode4 IS NOT NULL AND DATALENGTH(Column2_LeftCode4)>0 AND Left4IsForce=1 THEN Column2_LeftCode4
WHEN Column2_LeftCode5 IS NOT NULL AND DATALENGTH(Column2_LeftCode5)>0 AND Left5IsForce=1 THEN Column2_LeftCode5
WHEN Column2_RightCode1 IS NOT NULL AND DATALENGTH(Column2_RightCode1)>0 AND Right1IsForce=1 THEN Column2_RightCode1
WHEN Column2_RightCode2 IS NOT NULL AND DATALENGTH(Column2_RightCode2)>0 AND Right2IsForce=1 THEN Column2_RightCode2
WHEN Column2_RightCode3 IS NOT NULL AND DATALENGTH(Column2_RightCode3)>0 AND Right3IsForce=1 THEN Column2_RightCode3
WHEN Column2_RightCode4 IS NOT NULL AND DATALENGTH(Column2_RightCode4)>0 AND Right4IsForce=1 THEN Column2_RightCode4 
WHEN Column2_RightCode5 IS NOT NULL AND DATALENGTH(Column2_RightCode5)>0 AND Right5IsForce=1 THEN Column2_RightCode5 
ELSE '' END) ForceFinger2
FROM #TEMP E LEFT join QuameNex_FingerInfo_ZhiAn FI ON E.EmpID=FI.EmpID
INNER JOIN (select DISTINCT D.FaceIP,d.FacePort,FD.HQDevId,FD.DevType,FD.CommunicatePwd,CE.EmployeeID AS EmpID from DoorList D
INNER JOIN CompetenceListAuthority C ON D.DeviceID=C.DeviceID AND C.ValidDoorNo=D.DoorNo
INNER JOIN CompetenceListAuthorityGroup G ON C.ObjectID=G.Id 
INNER JOIN CompetenceListAuthorityRight CR ON G.Id=CR.CompetenceListAuthorityGroupId
INNER JOIN CompetenceListAuthorityEmployee CE ON CR.EmployeeRightId=CE.Id
INNER JOIN QuameNex_FaceDevList FD ON FD.DevIP=D.FaceIP 
where FD.ID is not null) F ON E.EmpID=F.EmpID
INNER JOIN Employee EE ON EE.EmpID=E.EmpID";
            using (SqlConnection conn = db2.GetConnection())
            {
                conn.Open();
                db2.ExecuteNonQuery(c, conn);
                foreach (EmployeeModel dt in emps)
                {
                    // Three values match the three columns of this #TEMP; EmpName is not stored
                    // here because the select reads it from Employee.
                    string d = string.Format("INSERT INTO #TEMP VALUES({0},'{1}','{2}')", dt.EmpID, SqlText(dt.CardID), SqlText(dt.CardID2));
                    db2.ExecuteNonQuery(d, conn);
                }

                // Rows are materialised before the connection closes, for the same reason as in
                // the door-permission overload.
                dataResults = db2.ExecuteReader<EmpForFace>(conn, s, new { }).ToList();
            }
            DownloadFaceBatch(dataResults, faceclient, ftp);
        }

        /// <summary>
        /// 批量下发公共权限人脸
        /// </summary>
        /// <param name="deviceIDs">有权限的设备</param>
        public static void DownLoadPublicFaceBatchByDevs(string deviceIDs, Socket faceclient, FTP ftp, List<string> empIDs)
        {
            string whereFilter = string.Empty;
            if (!string.IsNullOrEmpty(deviceIDs))
            {
                // Digits, commas and spaces only, so the filter can only name device IDs.
                whereFilter = string.Format(" AND d.DeviceID in ({0})", SqlIdList(deviceIDs));
            }
            // Public-authority branch only, limited by the optional device filter; the result has
            // the same columns as the other download queries, so DownloadFaceBatch can treat it
            // the same way.
            string sql = string.Format(@"SELECT F.*,E.CardID,E.CardID2,E.EmpName,E.Pwd,E.UserNo,FaceUserType,FaceUserPwd,
(CASE WHEN LeftCode1 IS NOT NULL AND DATALENGTH(LeftCode1)>0 AND Left1IsForce=0 THEN LeftCode1
WHEN LeftCode2 IS NOT NULL AND DATALENGTH(LeftCode2)>0 AND Left2IsForce=0 THEN LeftCode2
WHEN LeftCode3 IS NOT NULL AND DATALENGTH(LeftCode3)>0 AND Left3IsForce=0 THEN LeftCode3
WHEN LeftCode4 IS NOT NULL AND DATALENGTH(LeftCode4)>0 AND Left4IsForce=0 THEN LeftCode4
WHEN LeftCode5 IS NOT NULL AND DATALENGTH(LeftCode5)>0 AND Left5IsForce=0 THEN LeftCode5
WHEN RightCode1 IS NOT NULL AND DATALENGTH(RightCode1)>0 AND Right1IsForce=0 THEN RightCode1
WHEN RightCode2 IS NOT NULL AND DATALENGTH(RightCode2)>0 AND Right2IsForce=0 THEN RightCode2
WHEN RightCode3 IS NOT NULL AND DATALENGTH(RightCode3)>0 AND Right3IsForce=0 THEN RightCode3
WHEN RightCode4 IS NOT NULL AND DATALENGTH(RightCode4)>0 AND Right4IsForce=0 THEN RightCode4 
WHEN RightCode5 IS NOT NULL AND DATALENGTH(RightCode5)>0 AND Right5IsForce=0 THEN RightCode5 
ELSE '' END) Finger,
(CASE WHEN Column2_LeftCode1 IS NOT NULL AND DATALENGTH(Column2_LeftCode1)>0 AND Left1IsForce=0 THEN Column2_LeftCode1
WHEN Column2_LeftCode2 IS NOT NULL AND DATALENGTH(Column2_LeftCode2)>0 AND Left2IsForce=0 THEN Column2_LeftCode2
WHEN Column2_LeftCode3 IS NOT NULL AND DATALENGTH(Column2_LeftCode3)>0 AND Left3IsForce=0 THEN Column2_LeftCode3
WHEN Column2_LeftCode4 IS NOT NULL AND DATALENGTH(Column2_LeftCode4)>0 AND Left4IsForce=0 THEN Column2_LeftCode4
WHEN Column2_LeftCode5 IS NOT NULL AND DATALENGTH(Column2_LeftCode5)>0 AND Left5IsForce=0 THEN Column2_LeftCode5
WHEN Column2_RightCode1 IS NOT NULL AND DATALENGTH(Column2_RightCode1)>0 AND Right1IsForce=0 THEN Column2_RightCode1
WHEN Column2_RightCode2 IS NOT NULL AND DATALENGTH(Column2_RightCode2)>0 AND Right2IsForce=0 THEN Column2_RightCode2
WHEN Column2_RightCode3 IS NOT NULL AND DATALENGTH(Column2_RightCode3)>0 AND Right3IsForce=0 THEN Column2_RightCode3
WHEN Column2_RightCode4 IS NOT NULL AND DATALENGTH(Column2_RightCode4)>0 AND Right4IsForce=0 THEN Column2_RightCode4 
WHEN Column2_RightCode5 IS NOT NULL AND DATALENGTH(Column2_RightCode5)>0 AND Right5IsForce=0 THEN Column2_RightCode5 
ELSE '' END) Finger2,
(CASE WHEN LeftCode1 IS NOT NULL AND DATALENGTH(LeftCode1)>0 AND Left1IsForce=1 THEN LeftCode1
WHEN LeftCode2 IS NOT NULL AND DATALENGTH(LeftCode2)>0 AND Left2IsForce=1 THEN LeftCode2
WHEN LeftCode3 IS NOT NULL AND DATALENGTH(LeftCode3)>0 AND Left3IsForce=1 THEN LeftCode3
WHEN LeftCode4 IS NOT NULL AND DATALENGTH(LeftCode4)>0 AND Left4IsForce=1 THEN LeftCode4
WHEN LeftCode5 IS NOT NULL AND DATALENGTH(LeftCode5)>0 AND Left5IsForce=1 THEN LeftCode5
WHEN RightCode1 IS NOT NULL AND DATALENGTH(RightCode1)>0 AND Right1IsForce=1 THEN RightCode1
WHEN RightCode2 IS NOT NULL AND DATALENGTH(RightCode2)>0 AND Right2IsForce=1 THEN RightCode2
WHEN RightCode3 IS NOT NULL AND DATALENGTH(RightCode3)>0 AND Right3IsForce=1 THEN RightCode3
WHEN RightCode4 IS NOT NULL AND DATALENGTH(RightCode4)>0 AND Right4IsForce=1 THEN RightCode4 
WHEN RightCode5 IS NOT NULL AND DATALENGTH(RightCode5)>0 AND Right5IsForce=1 THEN RightCode5 
ELSE '' END) ForceFinger,
(CASE WHEN Column2_LeftCode1 IS NOT NULL AND DATALENGTH(Column2_LeftCode1)>0 AND Left1IsForce=1 THEN Column2_LeftCode1
WHEN Column2_LeftCode2 IS NOT NULL AND DATALENGTH(Column2_LeftCode2)>0 AND Left2IsForce=1 THEN Column2_LeftCode2
WHEN Column2_LeftCode3 IS NOT NULL AND DATALENGTH(Column2_LeftCode3)>0 AND Left3IsForce=1 THEN Column2_LeftCode3
WHEN Column2_LeftCode4 IS NOT NULL AND DATALENGTH(Column2_LeftCode4)>0 AND Left4IsForce=1 THEN Column2_LeftCode4
WHEN Column2_LeftCode5 IS NOT NULL AND DATALENGTH(Column2_LeftCode5)>0 AND Left5IsForce=1 THEN Column2_LeftCode5
WHEN Column2_RightCode1 IS NOT NULL AND DATALENGTH(Column2_RightCode1)>0 AND Right1IsForce=1 THEN Column2_RightCode1
WHEN Column2_RightCode2 IS NOT NULL AND DATALENGTH(Column2_RightCode2)>0 AND Right2IsForce=1 THEN Column2_RightCode2
WHEN Column2_RightCode3 IS NOT NULL AND DATALENGTH(Column2_RightCode3)>0 AND Right3IsForce=1 THEN Column2_RightCode3
WHEN Column2_RightCode4 IS NOT NULL AND DATALENGTH(Column2_RightCode4)>0 AND Right4IsForce=1 THEN Column2_RightCode4 
WHEN Column2_RightCode5 IS NOT NULL AND DATALENGTH(Column2_RightCode5)>0 AND Right5IsForce=1 THEN Column2_RightCode5 
ELSE '' END) ForceFinger2
FROM Employee E LEFT join QuameNex_FingerInfo_ZhiAn FI ON E.EmpID=FI.EmpID
INNER JOIN (select DISTINCT d.FaceIP,d.FacePort,FD.HQDevId,FD.DevType,FD.CommunicatePwd,CE.EmployeeID AS EmpID from DoorList d 
INNER JOIN CompetenceListAuthority C ON D.DeviceID=C.DeviceID AND C.ValidDoorNo=D.DoorNo
INNER JOIN CompetenceListAuthorityGroup G ON C.ObjectID=G.Id 
INNER JOIN CompetenceListAuthorityRight CR ON G.Id=CR.CompetenceListAuthorityGroupId
INNER JOIN CompetenceListAuthorityEmployee CE ON CR.EmployeeRightId=CE.Id
INNER JOIN QuameNex_FaceDevList FD ON FD.DevIP=D.FaceIP
where FD.ID is not null {0}) F ON E.EmpID=F.EmpID", whereFilter);
            var dataResults = DataBaseCom._db.ExecuteReader<EmpForFace>(sql, new { });
            if (empIDs.Count > 0)
            {
                dataResults = dataResults.Where(x => empIDs.Contains(x.EmpID.ToString()));
            }
            DownloadFaceBatch(dataResults, faceclient, ftp);
        }

        /// <summary>
        /// 批量下发公共权限人脸
        /// </summary>
        public static void DownLoadPublicFaceBatchByComps(string compIds, string empIDs, Socket faceclient, FTP ftp)
        {
            // Both lists are required; an empty or null value for either one sends nothing and
            // returns silently.
            if (string.IsNullOrEmpty(compIds) || string.IsNullOrEmpty(empIDs))
                return;

            // C.Id selects authority rows, i.e. which door grants, while the outer WHERE selects
            // employees. A row needs both: an employee in the list holding a grant in the list on
            // a registered terminal.
            string sql = string.Format(@"SELECT F.*,E.CardID,E.CardID2,E.EmpName,E.Pwd,E.UserNo,FaceUserType,FaceUserPwd,
(CASE WHEN LeftCode1 IS NOT NULL AND DATALENGTH(LeftCode1)>0 AND Left1IsForce=0 THEN LeftCode1
WHEN LeftCode2 IS NOT NULL AND DATALENGTH(LeftCode2)>0 AND Left2IsForce=0 THEN LeftCode2
WHEN LeftCode3 IS NOT NULL AND DATALENGTH(LeftCode3)>0 AND Left3IsForce=0 THEN LeftCode3
WHEN LeftCode4 IS NOT NULL AND DATALENGTH(LeftCode4)>0 AND Left4IsForce=0 THEN LeftCode4
WHEN LeftCode5 IS NOT NULL AND DATALENGTH(LeftCode5)>0 AND Left5IsForce=0 THEN LeftCode5
WHEN RightCode1 IS NOT NULL AND DATALENGTH(RightCode1)>0 AND Right1IsForce=0 THEN RightCode1
WHEN RightCode2 IS NOT NULL AND DATALENGTH(RightCode2)>0 AND Right2IsForce=0 THEN RightCode2
WHEN RightCode3 IS NOT NULL AND DATALENGTH(RightCode3)>0 AND Right3IsForce=0 THEN RightCode3
WHEN RightCode4 IS NOT NULL AND DATALENGTH(RightCode4)>0 AND Right4IsForce=0 THEN RightCode4 
WHEN RightCode5 IS NOT NULL AND DATALENGTH(RightCode5)>0 AND Right5IsForce=0 THEN RightCode5 
ELSE '' END) Finger,
(CASE WHEN Column2_LeftCode1 IS NOT NULL AND DATALENGTH(Column2_LeftCode1)>0 AND Left1IsForce=0 THEN Column2_LeftCode1
WHEN Column2_LeftCode2 IS NOT NULL AND DATALENGTH(Column2_LeftCode2)>0 AND Left2IsForce=0 THEN Column2_LeftCode2
WHEN Column2_LeftCode3 IS NOT NULL AND DATALENGTH(Column2_LeftCode3)>0 AND Left3IsForce=0 THEN Column2_LeftCode3
WHEN Column2_LeftCode4 IS NOT NULL AND DATALENGTH(Column2_LeftCode4)>0 AND Left4IsForce=0 THEN Column2_LeftCode4
WHEN Column2_LeftCode5 IS NOT NULL AND DATALENGTH(Column2_LeftCode5)>0 AND Left5IsForce=0 THEN Column2_LeftCode5
WHEN Column2_RightCode1 IS NOT NULL AND DATALENGTH(Column2_RightCode1)>0 AND Right1IsForce=0 THEN Column2_RightCode1
WHEN Column2_RightCode2 IS NOT NULL AND DATALENGTH(Column2_RightCode2)>0 AND Right2IsForce=0 THEN Column2_RightCode2
WHEN Column2_RightCode3 IS NOT NULL AND DATALENGTH(Column2_RightCode3)>0 AND Right3IsForce=0 THEN Column2_RightCode3
WHEN Column2_RightCode4 IS NOT NULL AND DATALENGTH(Column2_RightCode4)>0 AND Right4IsForce=0 THEN Column2_RightCode4 
WHEN Column2_RightCode5 IS NOT NULL AND DATALENGTH(Column2_RightCode5)>0 AND Right5IsForce=0 THEN Column2_RightCode5 
ELSE '' END) Finger2,
(CASE WHEN LeftCode1 IS NOT NULL AND DATALENGTH(LeftCode1)>0 AND Left1IsForce=1 THEN LeftCode1
WHEN LeftCode2 IS NOT NULL AND DATALENGTH(LeftCode2)>0 AND Left2IsForce=1 THEN LeftCode2
WHEN LeftCode3 IS NOT NULL AND DATALENGTH(LeftCode3)>0 AND Left3IsForce=1 THEN LeftCode3
WHEN LeftCode4 IS NOT NULL AND DATALENGTH(LeftCode4)>0 AND Left4IsForce=1 THEN LeftCode4
WHEN LeftCode5 IS NOT NULL AND DATALENGTH(LeftCode5)>0 AND Left5IsForce=1 THEN LeftCode5
WHEN RightCode1 IS NOT NULL AND DATALENGTH(RightCode1)>0 AND Right1IsForce=1 THEN RightCode1
WHEN RightCode2 IS NOT NULL AND DATALENGTH(RightCode2)>0 AND Right2IsForce=1 THEN RightCode2
WHEN RightCode3 IS NOT NULL AND DATALENGTH(RightCode3)>0 AND Right3IsForce=1 THEN RightCode3
WHEN RightCode4 IS NOT NULL AND DATALENGTH(RightCode4)>0 AND Right4IsForce=1 THEN RightCode4 
WHEN RightCode5 IS NOT NULL AND DATALENGTH(RightCode5)>0 AND Right5IsForce=1 THEN RightCode5 
ELSE '' END) ForceFinger,
(CASE WHEN Column2_LeftCode1 IS NOT NULL AND DATALENGTH(Column2_LeftCode1)>0 AND Left1IsForce=1 THEN Column2_LeftCode1
WHEN Column2_LeftCode2 IS NOT NULL AND DATALENGTH(Column2_LeftCode2)>0 AND Left2IsForce=1 THEN Column2_LeftCode2
WHEN Column2_LeftCode3 IS NOT NULL AND DATALENGTH(Column2_LeftCode3)>0 AND Left3IsForce=1 THEN Column2_LeftCode3
WHEN Column2_LeftCode4 IS NOT NULL AND DATALENGTH(Column2_LeftCode4)>0 AND Left4IsForce=1 THEN Column2_LeftCode4
WHEN Column2_LeftCode5 IS NOT NULL AND DATALENGTH(Column2_LeftCode5)>0 AND Left5IsForce=1 THEN Column2_LeftCode5
WHEN Column2_RightCode1 IS NOT NULL AND DATALENGTH(Column2_RightCode1)>0 AND Right1IsForce=1 THEN Column2_RightCode1
WHEN Column2_RightCode2 IS NOT NULL AND DATALENGTH(Column2_RightCode2)>0 AND Right2IsForce=1 THEN Column2_RightCode2
WHEN Column2_RightCode3 IS NOT NULL AND DATALENGTH(Column2_RightCode3)>0 AND Right3IsForce=1 THEN Column2_RightCode3
WHEN Column2_RightCode4 IS NOT NULL AND DATALENGTH(Column2_RightCode4)>0 AND Right4IsForce=1 THEN Column2_RightCode4 
WHEN Column2_RightCode5 IS NOT NULL AND DATALENGTH(Column2_RightCode5)>0 AND Right5IsForce=1 THEN Column2_RightCode5 
ELSE '' END) ForceFinger2
FROM Employee E LEFT join QuameNex_FingerInfo_ZhiAn FI ON E.EmpID=FI.EmpID
INNER JOIN (select DISTINCT d.FaceIP,d.FacePort,FD.HQDevId,FD.DevType,FD.CommunicatePwd,CE.EmployeeID AS EmpID from DoorList d 
INNER JOIN CompetenceListAuthority C ON D.DeviceID=C.DeviceID AND C.ValidDoorNo=D.DoorNo
INNER JOIN CompetenceListAuthorityGroup G ON C.ObjectID=G.Id 
INNER JOIN CompetenceListAuthorityRight CR ON G.Id=CR.CompetenceListAuthorityGroupId
INNER JOIN CompetenceListAuthorityEmployee CE ON CR.EmployeeRightId=CE.Id
INNER JOIN QuameNex_FaceDevList FD ON FD.DevIP=D.FaceIP
where FD.ID is not null AND C.Id IN ({0})) F ON E.EmpID=F.EmpID WHERE E.EmpID IN({1})", SqlIdList(compIds), SqlIdList(empIDs));
            var dataResults = DataBaseCom._db.ExecuteReader<EmpForFace>(sql, new { });

            DownloadFaceBatch(dataResults, faceclient, ftp);
        }

        /// <summary>
        /// 忽略权限批量下发公共权限人脸
        /// </summary>
        /// <param name="deviceIDs">有权限的设备</param>
        public static void DownLoadPublicFaceIgnorePerm(string deviceIDs, Socket faceclient, FTP ftp, string empIds)
        {
            string devWhereFilter = string.Empty;
            if (!string.IsNullOrEmpty(deviceIDs))
            {
                // Filters doors by device; without it every door that has a face IP is used.
                devWhereFilter = string.Format(" AND d.DeviceID in ({0})", SqlIdList(deviceIDs));
            }
            // Permissions are ignored: every door with a face IP is joined to each listed
            // employee, filtered only by the given devices. A face IP that is not a registered
            // terminal has no device type and goes down the AD path.
            string sql = string.Format(@"SELECT d.FaceIP,d.FacePort,FD.DevType,FD.CommunicatePwd,FD.HQDevId,E.CardID,E.CardID2,E.EmpName,E.Pwd,E.UserNo,E.EmpID,FaceUserType,FaceUserPwd,
(CASE WHEN LeftCode1 IS NOT NULL AND DATALENGTH(LeftCode1)>0 AND Left1IsForce=0 THEN LeftCode1
WHEN LeftCode2 IS NOT NULL AND DATALENGTH(LeftCode2)>0 AND Left2IsForce=0 THEN LeftCode2
WHEN LeftCode3 IS NOT NULL AND DATALENGTH(LeftCode3)>0 AND Left3IsForce=0 THEN LeftCode3
WHEN LeftCode4 IS NOT NULL AND DATALENGTH(LeftCode4)>0 AND Left4IsForce=0 THEN LeftCode4
WHEN LeftCode5 IS NOT NULL AND DATALENGTH(LeftCode5)>0 AND Left5IsForce=0 THEN LeftCode5
WHEN RightCode1 IS NOT NULL AND DATALENGTH(RightCode1)>0 AND Right1IsForce=0 THEN RightCode1
WHEN RightCode2 IS NOT NULL AND DATALENGTH(RightCode2)>0 AND Right2IsForce=0 THEN RightCode2
WHEN RightCode3 IS NOT NULL AND DATALENGTH(RightCode3)>0 AND Right3IsForce=0 THEN RightCode3
WHEN RightCode4 IS NOT NULL AND DATALENGTH(RightCode4)>0 AND Right4IsForce=0 THEN RightCode4 
WHEN RightCode5 IS NOT NULL AND DATALENGTH(RightCode5)>0 AND Right5IsForce=0 THEN RightCode5 
ELSE '' END) Finger,
(CASE WHEN Column2_LeftCode1 IS NOT NULL AND DATALENGTH(Column2_LeftCode1)>0 AND Left1IsForce=0 THEN Column2_LeftCode1
WHEN Column2_LeftCode2 IS NOT NULL AND DATALENGTH(Column2_LeftCode2)>0 AND Left2IsForce=0 THEN Column2_LeftCode2
WHEN Column2_LeftCode3 IS NOT NULL AND DATALENGTH(Column2_LeftCode3)>0 AND Left3IsForce=0 THEN Column2_LeftCode3
WHEN Column2_LeftCode4 IS NOT NULL AND DATALENGTH(Column2_LeftCode4)>0 AND Left4IsForce=0 THEN Column2_LeftCode4
WHEN Column2_LeftCode5 IS NOT NULL AND DATALENGTH(Column2_LeftCode5)>0 AND Left5IsForce=0 THEN Column2_LeftCode5
WHEN Column2_RightCode1 IS NOT NULL AND DATALENGTH(Column2_RightCode1)>0 AND Right1IsForce=0 THEN Column2_RightCode1
WHEN Column2_RightCode2 IS NOT NULL AND DATALENGTH(Column2_RightCode2)>0 AND Right2IsForce=0 THEN Column2_RightCode2
WHEN Column2_RightCode3 IS NOT NULL AND DATALENGTH(Column2_RightCode3)>0 AND Right3IsForce=0 THEN Column2_RightCode3
WHEN Column2_RightCode4 IS NOT NULL AND DATALENGTH(Column2_RightCode4)>0 AND Right4IsForce=0 THEN Column2_RightCode4 
WHEN Column2_RightCode5 IS NOT NULL AND DATALENGTH(Column2_RightCode5)>0 AND Right5IsForce=0 THEN Column2_RightCode5 
ELSE '' END) Finger2,
(CASE WHEN LeftCode1 IS NOT NULL AND DATALENGTH(LeftCode1)>0 AND Left1IsForce=1 THEN LeftCode1
WHEN LeftCode2 IS NOT NULL AND DATALENGTH(LeftCode2)>0 AND Left2IsForce=1 THEN LeftCode2
WHEN LeftCode3 IS NOT NULL AND DATALENGTH(LeftCode3)>0 AND Left3IsForce=1 THEN LeftCode3
WHEN LeftCode4 IS NOT NULL AND DATALENGTH(LeftCode4)>0 AND Left4IsForce=1 THEN LeftCode4
WHEN LeftCode5 IS NOT NULL AND DATALENGTH(LeftCode5)>0 AND Left5IsForce=1 THEN LeftCode5
WHEN RightCode1 IS NOT NULL AND DATALENGTH(RightCode1)>0 AND Right1IsForce=1 THEN RightCode1
WHEN RightCode2 IS NOT NULL AND DATALENGTH(RightCode2)>0 AND Right2IsForce=1 THEN RightCode2
WHEN RightCode3 IS NOT NULL AND DATALENGTH(RightCode3)>0 AND Right3IsForce=1 THEN RightCode3
WHEN RightCode4 IS NOT NULL AND DATALENGTH(RightCode4)>0 AND Right4IsForce=1 THEN RightCode4 
WHEN RightCode5 IS NOT NULL AND DATALENGTH(RightCode5)>0 AND Right5IsForce=1 THEN RightCode5 
ELSE '' END) ForceFinger,
(CASE WHEN Column2_LeftCode1 IS NOT NULL AND DATALENGTH(Column2_LeftCode1)>0 AND Left1IsForce=1 THEN Column2_LeftCode1
WHEN Column2_LeftCode2 IS NOT NULL AND DATALENGTH(Column2_LeftCode2)>0 AND Left2IsForce=1 THEN Column2_LeftCode2
WHEN Column2_LeftCode3 IS NOT NULL AND DATALENGTH(Column2_LeftCode3)>0 AND Left3IsForce=1 THEN Column2_LeftCode3
WHEN Column2_LeftCode4 IS NOT NULL AND DATALENGTH(Column2_LeftCode4)>0 AND Left4IsForce=1 THEN Column2_LeftCode4
WHEN Column2_LeftCode5 IS NOT NULL AND DATALENGTH(Column2_LeftCode5)>0 AND Left5IsForce=1 THEN Column2_LeftCode5
WHEN Column2_RightCode1 IS NOT NULL AND DATALENGTH(Column2_RightCode1)>0 AND Right1IsForce=1 THEN Column2_RightCode1
WHEN Column2_RightCode2 IS NOT NULL AND DATALENGTH(Column2_RightCode2)>0 AND Right2IsForce=1 THEN Column2_RightCode2
WHEN Column2_RightCode3 IS NOT NULL AND DATALENGTH(Column2_RightCode3)>0 AND Right3IsForce=1 THEN Column2_RightCode3
WHEN Column2_RightCode4 IS NOT NULL AND DATALENGTH(Column2_RightCode4)>0 AND Right4IsForce=1 THEN Column2_RightCode4 
WHEN Column2_RightCode5 IS NOT NULL AND DATALENGTH(Column2_RightCode5)>0 AND Right5IsForce=1 THEN Column2_RightCode5 
ELSE '' END) ForceFinger2
FROM Employee E LEFT join QuameNex_FingerInfo_ZhiAn FI ON E.EmpID=FI.EmpID
INNER JOIN DoorList d ON d.FaceIP is not null AND d.FaceIP!='' {0}
LEFT JOIN QuameNex_FaceDevList FD ON FD.DevIP=d.FaceIP
WHERE E.EmpID IN ({1})", devWhereFilter, SqlIdList(empIds));
            // Employees without any permission still produce rows here, one per door with a face
            // IP, because the join to DoorList has no permission condition.
            var dataResults = DataBaseCom._db.ExecuteReader<EmpForFace>(sql, new { });

            DownloadFaceBatch(dataResults, faceclient, ftp);
        }

        public static void DownLoadPublicFaceBatch(string competenceEmpIds, Socket faceclient, FTP ftp)
        {
            List<EmpForFace> dataResults = new List<EmpForFace>();
            // The cast exposes GetConnection and the connection-taking ExecuteNonQuery and
            // ExecuteReader overloads used below, which the temp table needs.
            SqlServerDatabase db2 = (SqlServerDatabase)DataBaseCom._db;//新建一个连接
            // Holds authority-employee row IDs (CE.Id), not employee IDs; the query joins them
            // against CompetenceListAuthorityEmployee.Id.
            string c = @"CREATE TABLE #TEMP(CompetenceEmpID int not null);";
            // Starts from the permission subquery rather than from a temp employee table, so cards
            // always come from Employee and only the listed grants decide which terminals get the
            // employee.
            string s = @"SELECT F.*,EE.CardID,EE.CardID2,EE.EmpName,EE.Pwd,EE.UserNo,FaceUserType,FaceUserPwd,
(CASE WHEN LeftCode1 IS NOT NULL AND DATALENGTH(LeftCode1)>0 AND Left1IsForce=0 THEN LeftCode1
WHEN LeftCode2 IS NOT NULL AND DATALENGTH(LeftCode2)>0 AND Left2IsForce=0 THEN LeftCode2
WHEN LeftCode3 IS NOT NULL AND DATALENGTH(LeftCode3)>0 AND Left3IsForce=0 THEN LeftCode3
WHEN LeftCode4 IS NOT NULL AND DATALENGTH(LeftCode4)>0 AND Left4IsForce=0 THEN LeftCode4
WHEN LeftCode5 IS NOT NULL AND DATALENGTH(LeftCode5)>0 AND Left5IsForce=0 THEN LeftCode5
WHEN RightCode1 IS NOT NULL AND DATALENGTH(RightCode1)>0 AND Right1IsForce=0 THEN RightCode1
WHEN RightCode2 IS NOT NULL AND DATALENGTH(RightCode2)>0 AND Right2IsForce=0 THEN RightCode2
WHEN RightCode3 IS NOT NULL AND DATALENGTH(RightCode3)>0 AND Right3IsForce=0 THEN RightCode3
WHEN RightCode4 IS NOT NULL AND DATALENGTH(RightCode4)>0 AND Right4IsForce=0 THEN RightCode4 
WHEN RightCode5 IS NOT NULL AND DATALENGTH(RightCode5)>0 AND Right5IsForce=0 THEN RightCode5 
ELSE '' END) Finger,
(CASE WHEN Column2_LeftCode1 IS NOT NULL AND DATALENGTH(Column2_LeftCode1)>0 AND Left1IsForce=0 THEN Column2_LeftCode1
WHEN Column2_LeftCode2 IS NOT NULL AND DATALENGTH(Column2_LeftCode2)>0 AND Left2IsForce=0 THEN Column2_LeftCode2
WHEN Column2_LeftCode3 IS NOT NULL AND DATALENGTH(Column2_LeftCode3)>0 AND Left3IsForce=0 THEN Column2_LeftCode3
WHEN Column2_LeftCode4 IS NOT NULL AND DATALENGTH(Column2_LeftCode4)>0 AND Left4IsForce=0 THEN Column2_LeftCode4
WHEN Column2_LeftCode5 IS NOT NULL AND DATALENGTH(Column2_LeftCode5)>0 AND Left5IsForce=0 THEN Column2_LeftCode5
WHEN Column2_RightCode1 IS NOT NULL AND DATALENGTH(Column2_RightCode1)>0 AND Right1IsForce=0 THEN Column2_RightCode1
WHEN Column2_RightCode2 IS NOT NULL AND DATALENGTH(Column2_RightCode2)>0 AND Right2IsForce=0 THEN Column2_RightCode2
WHEN Column2_RightCode3 IS NOT NULL AND DATALENGTH(Column2_RightCode3)>0 AND Right3IsForce=0 THEN Column2_RightCode3
WHEN Column2_RightCode4 IS NOT NULL AND DATALENGTH(Column2_RightCode4)>0 AND Right4IsForce=0 THEN Column2_RightCode4 
WHEN Column2_RightCode5 IS NOT NULL AND DATALENGTH(Column2_RightCode5)>0 AND Right5IsForce=0 THEN Column2_RightCode5 
ELSE '' END) Finger2,
(CASE WHEN LeftCode1 IS NOT NULL AND DATALENGTH(LeftCode1)>0 AND Left1IsForce=1 THEN LeftCode1
WHEN LeftCode2 IS NOT NULL AND DATALENGTH(LeftCode2)>0 AND Left2IsForce=1 THEN LeftCode2
WHEN LeftCode3 IS NOT NULL AND DATALENGTH(LeftCode3)>0 AND Left3IsForce=1 THEN LeftCode3
WHEN LeftCode4 IS NOT NULL AND DATALENGTH(LeftCode4)>0 AND Left4IsForce=1 THEN LeftCode4
WHEN LeftCode5 IS NOT NULL AND DATALENGTH(LeftCode5)>0 AND Left5IsForce=1 THEN LeftCode5
WHEN RightCode1 IS NOT NULL AND DATALENGTH(RightCode1)>0 AND Right1IsForce=1 THEN RightCode1
WHEN RightCode2 IS NOT NULL AND DATALENGTH(RightCode2)>0 AND Right2IsForce=1 THEN RightCode2
WHEN RightCode3 IS NOT NULL AND DATALENGTH(RightCode3)>0 AND Right3IsForce=1 THEN RightCode3
WHEN RightCode4 IS NOT NULL AND DATALENGTH(RightCode4)>0 AND Right4IsForce=1 THEN RightCode4 
WHEN RightCode5 IS NOT NULL AND DATALENGTH(RightCode5)>0 AND Right5IsForce=1 THEN RightCode5 
ELSE '' END) ForceFinger,
(CASE WHEN Column2_LeftCode1 IS NOT NULL AND DATALENGTH(Column2_LeftCode1)>0 AND Left1IsForce=1 THEN Column2_LeftCode1
WHEN Column2_LeftCode2 IS NOT NULL AND DATALENGTH(Column2_LeftCode2)>0 AND Left2IsForce=1 THEN Column2_LeftCode2
WHEN Column2_LeftCode3 IS NOT NULL AND DATALENGTH(Column2_LeftCode3)>0 AND Left3IsForce=1 THEN Column2_LeftCode3
WHEN Column2_LeftCode4 IS NOT NULL AND DATALENGTH(Column2_LeftCode4)>0 AND Left4IsForce=1 THEN Column2_LeftCode4
WHEN Column2_LeftCode5 IS NOT NULL AND DATALENGTH(Column2_LeftCode5)>0 AND Left5IsForce=1 THEN Column2_LeftCode5
WHEN Column2_RightCode1 IS NOT NULL AND DATALENGTH(Column2_RightCode1)>0 AND Right1IsForce=1 THEN Column2_RightCode1
WHEN Column2_RightCode2 IS NOT NULL AND DATALENGTH(Column2_RightCode2)>0 AND Right2IsForce=1 THEN Column2_RightCode2
WHEN Column2_RightCode3 IS NOT NULL AND DATALENGTH(Column2_RightCode3)>0 AND Right3IsForce=1 THEN Column2_RightCode3
WHEN Column2_RightCode4 IS NOT NULL AND DATALENGTH(Column2_RightCode4)>0 AND Right4IsForce=1 THEN Column2_RightCode4 
WHEN Column2_RightCode5 IS NOT NULL AND DATALENGTH(Column2_RightCode5)>0 AND Right5IsForce=1 THEN Column2_RightCode5 
ELSE '' END) ForceFinger2
FROM (select DISTINCT D.FaceIP,d.FacePort,FD.HQDevId,FD.DevType,FD.CommunicatePwd,CE.EmployeeID AS EmpID from DoorList D
INNER JOIN CompetenceListAuthority C ON D.DeviceID=C.DeviceID AND C.ValidDoorNo=D.DoorNo
INNER JOIN CompetenceListAuthorityGroup G ON C.ObjectID=G.Id 
INNER JOIN CompetenceListAuthorityRight CR ON G.Id=CR.CompetenceListAuthorityGroupId
INNER JOIN CompetenceListAuthorityEmployee CE ON CR.EmployeeRightId=CE.Id
INNER JOIN #TEMP T ON T.CompetenceEmpID=CE.Id
INNER JOIN QuameNex_FaceDevList FD ON FD.DevIP=D.FaceIP 
where FD.ID is not null) F
INNER JOIN Employee EE ON EE.EmpID=F.EmpID
LEFT join QuameNex_FingerInfo_ZhiAn FI ON EE.EmpID=FI.EmpID";

            // competenceEmpIds must not be null. "4,9" gives two pieces and two inserts, VALUES(4)
            // and VALUES(9), each reduced to digits, commas and spaces first.
            string[] dr = competenceEmpIds.Split(',');
            using (SqlConnection conn = db2.GetConnection())
            {
                conn.Open();
                db2.ExecuteNonQuery(c, conn);
                foreach (string d in dr)
                {
                    string t = string.Format("INSERT INTO #TEMP VALUES({0})", SqlIdList(d));
                    db2.ExecuteNonQuery(t, conn);
                }
                // Read on the same connection that holds #TEMP and materialised before it closes.
                dataResults = db2.ExecuteReader<EmpForFace>(conn, s, new { }).ToList();
            }
            DownloadFaceBatch(dataResults, faceclient, ftp);
        }

        /// <summary>
        /// One row of an employee-to-terminal pairing. The queries alias their columns to these
        /// property names, e.g. EmployeeID AS EmpID or CardNo AS CardID. Photo, Photo1, Feature and
        /// MaskFeature are not selected by any query and are filled by IsEmpforfaceValid just
        /// before sending.
        /// </summary>
        class EmpForFace
        {
            public string FaceIP { get; set; }

            /// <summary>
            /// Only used by the HQ add and delete calls, which need it alongside IP and password.
            /// </summary>
            public int HQDevId { get; set; }

            public int FacePort { get; set; }

            /// <summary>
            /// Selects the transport: "FaceL" goes to the Linux API, "HQFace" to the HQ API, and
            /// "AD" or empty to the FTP-and-UDP path.
            /// </summary>
            public string DevType { get; set; }

            public string CommunicatePwd { get; set; }

            /// <summary>
            /// Can be rewritten by IsEmpforfaceValid to the numeric CardID2 when the Card2AsEmpNo
            /// option is on, so the send paths keep a copy of the original ID for logging and
            /// lookups.
            /// </summary>
            public int EmpID { get; set; }

            public int UserNo { get; set; }

            public int FaceUserType { get; set; }

            public string FaceUserPwd { get; set; }

            public string EmpName { get; set; }

            /// <summary>
            /// IsEmpforfaceValid fills it from CardID2 when it is empty.
            /// </summary>
            public string CardID { get; set; }

            public string CardID2 { get; set; }

            /// <summary>
            /// Loaded from the employee record, written to a temp file for sending, then set to
            /// null to release memory.
            /// </summary>
            public byte[] Photo { get; set; }

            /// <summary>
            /// A second picture; on the Linux path it is sent as the display picture when longer
            /// than one byte, otherwise the device's display picture is deleted.
            /// </summary>
            public byte[] Photo1 { get; set; }

            /// <summary>
            /// Hex text from the fingerprint CASE in the query; the AD path turns it into bytes and
            /// then Base64 for the sheet.
            /// </summary>
            public string Finger { get; set; }

            public string Finger2 { get; set; }

            public string ForceFinger { get; set; }

            public string ForceFinger2 { get; set; }

            public string Pwd { get; set; }

            /// <summary>
            /// Loaded by IsEmpforfaceValid and cleared after each send; no send path in this class
            /// reads it.
            /// </summary>
            public string Feature { get; set; }

            public string MaskFeature { get; set; }

            /// <summary>
            /// 生成一个临时副本，用于给其他线程使用
            /// </summary>
            public EmpForFace Copy()
            {
                // A shallow copy: the Photo array is shared with the original, while HQDevId,
                // Photo1, Feature and MaskFeature stay at their defaults in the copy.
                return new EmpForFace
                {
                    FaceIP = this.FaceIP,
                    FacePort = this.FacePort,
                    DevType = this.DevType,
                    CommunicatePwd = this.CommunicatePwd,
                    EmpID = this.EmpID,
                    UserNo = this.UserNo,
                    FaceUserType = this.FaceUserType,
                    FaceUserPwd = this.FaceUserPwd,
                    EmpName = this.EmpName,
                    CardID = this.CardID,
                    CardID2 = this.CardID2,
                    Photo = this.Photo,
                    Finger = this.Finger,
                    Finger2 = this.Finger2,
                    ForceFinger = this.ForceFinger,
                    ForceFinger2 = this.ForceFinger2,
                    Pwd = this.Pwd
                };
            }
        }

        /// <summary>
        /// 批量下发人脸
        /// </summary>
        private static void DownloadFaceBatch(IEnumerable<EmpForFace> empForFaces, Socket faceclient, FTP ftp, int taskId = -1)
        {
            // Count enumerates the whole sequence, so a deferred query or filter runs here and
            // again each time the sequence is enumerated later.
            if (empForFaces.Count() == 0)
                return;

            // The option is read once per batch and passed down, so every terminal in the batch
            // uses the same ID rule.
            bool cardID2AsEmpNo = OptionBll.Get("Card2AsEmpNo") == "1";
            // Base folder for temp photo and sheet files; the Linux and HQ branches derive a
            // sub-folder per IP from it, while the AD branch writes straight into it.
            string PhotoTempPath = ConfigurationManager.AppSettings["PhotoTempPath"];
            if (empForFaces.Count() == 0)
                return;
            //LinuxFace设备ip
            Parallel.ForEach(empForFaces.Where(x => x.DevType == "FaceL").ToList().GroupBy(x => x.FaceIP).ToList().OrderBy(x => x.Key), g =>
               {
                   //每个设备ip一个文件夹
                   try
                   {
                       // Normalises slashes and appends a per-IP folder, e.g. "X:\tmp" becomes
                       // "X:\tmp\LinuxFace_<ip>\". The same employee can go to several terminals
                       // in parallel, and SendLinuxFaceData reuses any file already present, so
                       // each IP needs its own folder.
                       string realPath = PhotoTempPath.Replace("//", "\\");
                       if (realPath.EndsWith("\\"))
                           realPath = $"{realPath}LinuxFace_{g.Key}\\";
                       else
                           realPath = $"{realPath}\\LinuxFace_{g.Key}\\";
                       // All Linux terminals finish before the HQ branch starts, and HQ before AD,
                       // because each Parallel.ForEach returns only when all its groups are done.
                       Directory.CreateDirectory(realPath);
                       SendLinuxFaceData(realPath, g, cardID2AsEmpNo);
                       // Removes the folder and every photo in it; SendLinuxFaceData catches its
                       // own errors, so this runs even when sending failed.
                       Directory.Delete(realPath, true);
                   }
                   catch (Exception ex)
                   {
                       // Catches folder creation or deletion errors for one IP without stopping
                       // the other IPs.
                       LogHelper.logger.Error(ex);
                   }
               });

            //HQ设备ip
            Parallel.ForEach(empForFaces.Where(x => x.DevType == "HQFace").ToList().GroupBy(x => x.FaceIP).ToList().OrderBy(x => x.Key), g =>
            {
                //每个设备ip一个文件夹
                try
                {
                    // Same per-IP folder scheme as the Linux branch, prefixed HQFace_ so the two
                    // device types never share a folder.
                    string realPath = PhotoTempPath.Replace("//", "\\");
                    if (realPath.EndsWith("\\"))
                        realPath = $"{realPath}HQFace_{g.Key}\\";
                    else
                        realPath = $"{realPath}\\HQFace_{g.Key}\\";
                    Directory.CreateDirectory(realPath);
                    // Each HQ terminal's employees are added one call at a time inside
                    // SendHQFaceData; terminals themselves run in parallel.
                    SendHQFaceData(realPath, g, cardID2AsEmpNo);
                    Directory.Delete(realPath, true);
                }
                catch (Exception ex)
                {
                    LogHelper.logger.Error(ex);
                }
            });

            //AD设备ip
            var adDevipGroup = empForFaces.Where(x => x.DevType == "AD" || string.IsNullOrEmpty(x.DevType)).ToList().GroupBy(x => x.FaceIP);
            foreach (var g in adDevipGroup)
            {
                // AD terminals run one after another, since each may block on _waitHandler until
                // earlier batches are answered.
                SendADFaceData(ftp, faceclient, PhotoTempPath, g, taskId, cardID2AsEmpNo);
            }
        }

        /// <summary>
        /// AD设备下发
        /// </summary>
        private static void SendADFaceData(FTP ftp, Socket faceclient, string PhotoTempPath, IGrouping<string, EmpForFace> g, int taskId, bool cardID2AsEmpNo)
        {
            // Without a UDP socket or an FTP client this device type cannot be reached, so the
            // group is dropped silently.
            if (faceclient == null || ftp == null)
                return;

            DataTable dataTable = CreateADFaceDataTable();
            // Collects the IDs of employees that actually made it into the sheet; it is registered
            // under the message ID so replies can be matched to them.
            List<int> empIds = new List<int>();

            try
            {
                // A timestamp down to milliseconds names the FTP folder, the local .xls and the
                // uploaded sheet, so two batches in the same second do not collide.
                string foldName = DateTime.Now.ToString("yyyyMMdd_HHmmssfff");
                string foldPathFTP = string.Format("BatchImport_{0}", foldName);
                // If the remote folder cannot be made, nothing is uploaded or dispatched for this
                // terminal.
                if (!ftp.MakeDir(foldPathFTP))
                {
                    LogHelper.logger.Error($"[{g.Key}]生成文件夹[{foldPathFTP}]失败");
                    return;
                }

                dataTable.Rows.Clear();

                //避免大量请求导致黑屏
                int GCIndex = 0;
                // Every 1000 employees the loop forces a garbage collection and sleeps 3 ms, since
                // each row held a photo array until it was cleared.
                int GCNum = 1000;

                foreach (EmpForFace dt in g)
                {
                    //优化处理糟糕的代码
                    if (!IsEmpforfaceValid(dt, cardID2AsEmpNo))
                        continue;

                    // The photo file name is the employee name, an underscore, the ID and .jpg,
                    // e.g. "<name>_42.jpg". The sheet refers to the same name, so the terminal
                    // finds the photo next to the sheet.
                    DataRow dr = dataTable.NewRow();
                    string phototName = dt.EmpName + "_" + dt.EmpID + ".jpg";
                    string PhotoFilePath = PhotoTempPath + phototName;
                    ExtendHelper.ToFile(dt.Photo, PhotoTempPath, phototName);//生成照片文件

                    //上传照片到ftp
                    string photoPathFtp = foldPathFTP + "/" + phototName;
                    // A failed upload leaves the employee out of both the sheet and empIds, so no
                    // reply or timeout is expected for them.
                    if (!ftp.Upload(PhotoFilePath, photoPathFtp))
                    {
                        LogHelper.logger.Error(string.Format("EmpId={0},上传照片失败", dt.EmpID));
                        continue;
                    }

                    // Uses EmpID after IsEmpforfaceValid, which may already be the CardID2 number
                    // when the Card2AsEmpNo option is on.
                    dr["编号"] = dt.EmpID.ToString();
                    dr["卡号"] = dt.CardID;
                    dr["姓名"] = dt.EmpName;
                    dr["照片"] = dt.EmpName + "_" + dt.EmpID + ".jpg";
                    // The query's CASE yields '' rather than NULL when there is no usable finger,
                    // so the conversion receives an empty string, never null.
                    dr["指纹"] = Convert.ToBase64String(TConvert.hexToBytes(dt.Finger));
                    // A null password leaves the cell unset; a non-null one is stored as the
                    // Base64 of the bytes ToByteArray returns.
                    if (dt.Pwd != null)
                    {
                        dr["密码"] = Convert.ToBase64String(dt.Pwd.ToByteArray());
                    }
                    dr["指纹辅助"] = Convert.ToBase64String(TConvert.hexToBytes(dt.Finger2));
                    dr["胁迫指纹"] = Convert.ToBase64String(TConvert.hexToBytes(dt.ForceFinger));
                    dr["胁迫指纹辅助"] = Convert.ToBase64String(TConvert.hexToBytes(dt.ForceFinger2));
                    // Maps FaceUserType to the sheet's code: 1 gives "2", 2 gives "1", and any
                    // other value, including 0, gives "3".
                    string type = "3";
                    if (dt.FaceUserType == 1)
                        type = "2";
                    else if (dt.FaceUserType == 2)
                        type = "1";
                    dr["用户类型"] = type;
                    dataTable.Rows.Add(dr);
                    // The original employee ID is recorded only after the row is added, matching
                    // what the terminal was asked to import.
                    empIds.Add(dt.EmpID);

                    // Drops the large arrays as soon as the row is built, so memory does not grow
                    // with the size of the group.
                    dt.Photo = null;
                    dt.Feature = null;
                    dt.MaskFeature = null;

                    GCIndex++;
                    if (GCIndex == GCNum)
                    {
                        GC.Collect();
                        Thread.Sleep(3);
                        GCIndex = 0;
                    }
                }

                //生成excle到本地
                HSSFWorkbook xssWorkBook = ExcelHelper.BuildWorkbook(dataTable, string.Empty);
                // Written in the binary .xls format that HSSFWorkbook produces, next to the photos
                // in the temp folder.
                string excelPath = PhotoTempPath + "/" + foldName + ".xls";
                using (FileStream wirterOut = File.OpenWrite(excelPath))
                {
                    xssWorkBook.Write(wirterOut);
                }

                //导出Excel上传到ftp
                string excelName = "outface" + foldName + ".xlsx";
                string path = string.Format("{0}/", foldPathFTP);
                // Failing to upload the sheet ends this terminal's batch before any message ID is
                // registered or any datagram is sent.
                if (!ftp.Upload(excelPath, path + excelName))
                {
                    LogHelper.logger.Error(string.Format("ExcelName={0},上传Excel失败", excelName));
                    return;
                }

                //等待空下来
                if (_batchFaceMsgID.Count >= MaxCommunicatingFaceDevCount)
                {
                    _waitHandler.WaitOne();
                }

                // Builds
                // {"cmd":"dispatch","data":{"action":"import_employee","file_name":...,"path":"BatchImport_<stamp>/"},"msgid":n};
                // the terminal fetches the sheet from that FTP path.
                Dictionary<string, object> comm = new Dictionary<string, object>();
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("action", "import_employee");
                dict.Add("file_name", excelName);
                dict.Add("path", path);
                comm.Add("cmd", "dispatch");
                comm.Add("data", dict);
                int msgId = FaceDevListDal.Instance.GetTaskID();

                // A caller-supplied task ID replaces the fresh one, so replies update the caller's
                // existing task row.
                if (taskId >= 0)
                    msgId = taskId;//指定ID
                // If the ID is already pending, neither the timestamp nor the employee list is
                // replaced.
                if (!_batchFaceMsgID.ContainsKey(msgId))
                {
                    _batchFaceMsgID.TryAdd(msgId, DateTime.Now);//确保不会因响应不到导致无法持续通信，和 接收线程 配合使用
                    _faceTaskEmpIds.TryAdd(msgId, empIds);
                }
                comm.Add("msgid", msgId);
                string buff = JSONhelper.ObjToJson(comm);
                // An empty IP stops here, after registration but before any task row or datagram.
                if (string.IsNullOrEmpty(g.Key)) return;
                // With a caller task ID the task row already exists, so a new one is inserted only
                // for fresh IDs; its content column stores the whole JSON payload.
                if (taskId < 0)
                    FaceDevListDal.Instance.InsertQuameNex_FaceTask("import_employee", "批量下发人脸", g.Key, msgId, buff, 1, "", "", 0);

                //UDP发送
                EndPoint point = new IPEndPoint(IPAddress.Parse(g.Key), 22334);
                // The payload is encoded as GBK and sent to UDP port 22334 on the terminal, the
                // port every command in this class uses.
                faceclient.SendTo(Encoding.GetEncoding("GBK").GetBytes(buff), point);
                LogHelper.logger_Face.Info(string.Format("发送到{0} {1}", g.Key, buff));
            }
            catch (Exception ex)
            {
                // Any other failure, including a bad IP string, is logged with the terminal IP and
                // ends only this terminal's batch.
                LogHelper.logger.Error(string.Format("下发人脸到{0}失败", g.Key), ex);
            }
        }

        /// <summary>
        /// 创建Andriod人脸数据
        /// </summary>
        private static DataTable CreateADFaceDataTable()
        {
            // Builds the ten string columns of the AD import sheet, in the order they appear in
            // the file. SendADFaceData fills rows by these exact names, so a rename must be made
            // in both places.
            DataTable dataTable = new DataTable("BatchImport");
            DataColumn column = new DataColumn("编号", Type.GetType("System.String"));
            DataColumn column1 = new DataColumn("姓名", Type.GetType("System.String"));
            DataColumn column2 = new DataColumn("卡号", Type.GetType("System.String"));
            DataColumn column3 = new DataColumn("照片", Type.GetType("System.String"));
            DataColumn column4 = new DataColumn("指纹", Type.GetType("System.String"));
            DataColumn column5 = new DataColumn("密码", Type.GetType("System.String"));
            DataColumn column6 = new DataColumn("指纹辅助", Type.GetType("System.String"));
            DataColumn column7 = new DataColumn("胁迫指纹", Type.GetType("System.String"));
            DataColumn column8 = new DataColumn("胁迫指纹辅助", Type.GetType("System.String"));
            DataColumn column9 = new DataColumn("用户类型", Type.GetType("System.String"));
            dataTable.Columns.Add(column);
            dataTable.Columns.Add(column1);
            dataTable.Columns.Add(column2);
            dataTable.Columns.Add(column3);
            dataTable.Columns.Add(column4);
            dataTable.Columns.Add(column5);
            dataTable.Columns.Add(column6);
            dataTable.Columns.Add(column7);
            dataTable.Columns.Add(column8);
            dataTable.Columns.Add(column9);
            return dataTable;
        }

        /// <summary>
        /// 下发LinuxFace
        /// </summary>
        private static void SendLinuxFaceData(string PhotoTempPath, IGrouping<string, EmpForFace> g, bool cardID2AsEmpNo)
        {
            try
            {
                // The comma-separated list of every employee in the group, before any validation,
                // is stored as the task row's content.
                StringBuilder empIDs = new StringBuilder();
                foreach (EmpForFace dt in g)
                {
                    empIDs.Append(dt.EmpID).Append(",");
                }
                // Message ID 0 marks a task row that no UDP reply will match; results are attached
                // by the returned task ID instead.
                int taskId = FaceDevListDal.Instance.InsertQuameNex_FaceTask("Linux_AddEmp", "下发Linux人脸",
                    g.Key, 0, empIDs.ToString().TrimEnd(','), 1, "", "", 0);

                //测试有遇到添加异常，导致数e量不一致的问题，现加上处理
                if (taskId == 0) return;

                //避免大量请求导致黑屏
                int GCIndex = 0;
                int GCNum = 1000;

                foreach (EmpForFace dt in g)
                {
                    // Keeps the original ID before IsEmpforfaceValid may overwrite dt.EmpID with
                    // the CardID2 number. Results and the fingerprint lookup use this value, while
                    // the device gets the rewritten one.
                    int empId = dt.EmpID;
                    //优化处理糟糕的代码
                    if (!IsEmpforfaceValid(dt, cardID2AsEmpNo))
                        continue;

                    var phototName = dt.EmpName + "_" + dt.EmpID + ".jpg";
                    var PhotoFilePath = PhotoTempPath + phototName;
                    // A photo file already in this IP's folder is reused; otherwise it is written
                    // from dt.Photo. If writing fails, a failed result row is stored and the
                    // employee is skipped.
                    if (!File.Exists(PhotoFilePath) && !ExtendHelper.ToFile(dt.Photo, PhotoTempPath, phototName))
                    {
                        FaceDevListDal.Instance.InsertQuameNex_FaceRecMsg(taskId.ToString(), string.Empty,
                            DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), dt.EmpID, false, "生成照片文件失败");
                        continue;
                    }

                    var cardId = dt.CardID.GenerateCardID();
                    // Adds or updates the person, passing the user type as text and the raw
                    // password; the boolean and empty string are the same fixed arguments this
                    // class passes for employees.
                    var res = LinuxFaceBll.Instance.AddPeople(g.Key, dt.CommunicatePwd, dt.EmpID.ToString(), cardId,
                        dt.EmpName, PhotoFilePath, dt.FaceUserType.ToString(), dt.Pwd, false, "");
                    //成功添加人员才继续添加指纹
                    if (res.IsSuccess)
                    {
                        // Fingerprints are sent only after the person was added, and their result
                        // replaces res. One rejected finger therefore marks the employee failed
                        // even though the person exists on the device.
                        res = SendLinuxFingers(empId, g.Key, dt.CommunicatePwd, dt.EmpID.ToString());
                        // A one-byte or empty second picture counts as none, and the device's
                        // display picture is deleted instead; the add or delete result is not
                        // stored.
                        if (dt.Photo1 != null && dt.Photo1.Length > 1)
                        {
                            string photoName1 = $"{dt.EmpName}_{dt.EmpID}_1.jpg";
                            if (ExtendHelper.ToFile(dt.Photo1, PhotoTempPath, photoName1))
                                LinuxFaceBll.Instance.AddShowPic(g.Key, dt.CommunicatePwd, dt.EmpID.ToString(), PhotoTempPath + photoName1);
                        }
                        else
                        {
                            LinuxFaceBll.Instance.DelShowPic(g.Key, dt.CommunicatePwd, dt.EmpID.ToString());
                        }
                    }
                    // One result row per employee, tied to the task ID, with the error text only
                    // on failure.
                    FaceDevListDal.Instance.InsertQuameNex_FaceRecMsg(taskId.ToString(), string.Empty, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), empId,
                        res.IsSuccess, res.IsSuccess ? string.Empty : res.ErrorMessage);

                    dt.Photo = null;
                    dt.Feature = null;
                    dt.MaskFeature = null;


                    GCIndex++;
                    if (GCIndex == GCNum)
                    {
                        GC.Collect();
                        Thread.Sleep(3);
                        GCIndex = 0;
                    }
                }

                // The task is marked as executed once the loop ends, whatever the per-employee
                // results; individual failures are only in the result rows.
                FaceDevListDal.Instance.UpdateQuameNex_FaceTask("1", "设备执行命令成功", taskId.ToString());
            }
            catch (Exception e)
            {
                LogHelper.logger.Error(e);
            }
        }

        /// <summary>
        /// 人脸服务器下发指纹
        /// </summary>
        public static LinuxFaceResponse SendLinuxFingers(int empId, string ip, string pwd, string uuid)
        {
            // Sends every stored fingerprint slot of an employee to a Linux terminal, each with
            // its own duress flag, unlike the query's CASE columns, which pick one normal and one
            // duress finger. A missing fingerprint record counts as success; any failed slot sets
            // success to "0" and appends its label and error to the message.
            try
            {
                var res = new LinuxFaceResponse { success = "1" };
                // Reads the fingerprint record fresh by the original employee ID, not from the
                // row's CASE columns.
                var finger = FingerInfoBll.Instance.Get(empId);
                if (finger == null) return res;

                string[] FingerTip = { "左1", "左2", "左3", "左4", "左5", "右1", "右2", "右3", "右4", "右5" };
                Type finType = finger.GetType();
                // Index 0 to 4 reads LeftCode1 to LeftCode5; index 5 to 9 reads RightCode1 to
                // RightCode5 via i - 4, e.g. i = 7 reads RightCode3 and Right3IsForce, labelled by
                // FingerTip[7].
                for (int i = 0; i < 10; i++)
                {
                    string fingerStr = string.Empty;
                    int forceFinger = 0;
                    if (i < 5)//左侧
                    {
                        fingerStr = Convert.ToString(finType.GetProperty(string.Format("LeftCode{0}", (i + 1))).GetValue(finger, null));
                        // The IsForce property is unboxed with (int), so it must be an int on the
                        // fingerprint model or this throws and the catch below returns a failure.
                        forceFinger = (int)finType.GetProperty(string.Format("Left{0}IsForce", (i + 1))).GetValue(finger, null);
                    }
                    else
                    {
                        fingerStr = Convert.ToString(finType.GetProperty(string.Format("RightCode{0}", (i - 4))).GetValue(finger, null));
                        forceFinger = (int)finType.GetProperty(string.Format("Right{0}IsForce", (i - 4))).GetValue(finger, null);
                    }

                    // Empty slots are skipped, so an employee with two stored fingers makes
                    // exactly two device calls.
                    if (string.IsNullOrEmpty(fingerStr)) continue;

                    var response = LinuxFaceBll.Instance.AddFinger(ip, pwd, uuid, fingerStr, forceFinger);
                    if (!response.IsSuccess)
                    {
                        res.success = "0";
                        res.message += $"{FingerTip[i]}失败：{response.ErrorMessage};";
                    }
                }

                return res;
            }
            catch (Exception e)
            {
                LogHelper.logger.Error(e);
                // Any exception becomes a failed response carrying its message, so the caller logs
                // it as this employee's result.
                return new LinuxFaceResponse(e.Message);
            }
        }

        /// <summary>
        /// Pushes one HQ terminal's employees one add call at a time, recording a result row for
        /// each under a task row; unlike the Linux path it sends no fingerprints or display
        /// picture.
        /// </summary>
        private static void SendHQFaceData(string PhotoTempPath, IGrouping<string, EmpForFace> g, bool cardID2AsEmpNo)
        {
            try
            {
                StringBuilder empIDs = new StringBuilder();
                foreach (EmpForFace dt in g)
                {
                    empIDs.Append(dt.EmpID).Append(",");
                }
                // Task row with message ID 0 listing every employee of the group, as on the Linux
                // path.
                int taskId = FaceDevListDal.Instance.InsertQuameNex_FaceTask("HQ_AddEmp", "下发HQ人脸",
                    g.Key, 0, empIDs.ToString().TrimEnd(','), 1, "", "", 0);

                //测试有遇到添加异常，导致数e量不一致的问题，现加上处理
                if (taskId == 0) return;

                //避免大量请求导致黑屏
                int GCIndex = 0;
                int GCNum = 1000;

                foreach (EmpForFace dt in g)
                {
                    int empId = dt.EmpID;
                    //优化处理糟糕的代码
                    if (!IsEmpforfaceValid(dt, cardID2AsEmpNo))
                        continue;

                    var phototName = dt.EmpName + "_" + dt.EmpID + ".jpg";
                    var PhotoFilePath = PhotoTempPath + phototName;
                    // As on the Linux path, an existing file in this IP's folder is reused, and a
                    // failure to write one is recorded and skips the employee.
                    if (!File.Exists(PhotoFilePath) && !ExtendHelper.ToFile(dt.Photo, PhotoTempPath, phototName))
                    {
                        FaceDevListDal.Instance.InsertQuameNex_FaceRecMsg(taskId.ToString(), string.Empty, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), dt.EmpID, false,
                            "生成照片文件失败");
                        continue;
                    }

                    var cardId = dt.CardID.GenerateCardID();
                    // The terminal's HQDevId goes with IP and password; the employee ID passed may
                    // be the CardID2 number set by IsEmpforfaceValid.
                    var res = HQFaceBll.Instance.AddPerson(g.Key, dt.CommunicatePwd, dt.HQDevId, dt.EmpID.ToString(), cardId, dt.EmpName, PhotoFilePath, 0, false, "");
                    // HQ responses carry their error text in info.ErroMessage rather than
                    // ErrorMessage.
                    FaceDevListDal.Instance.InsertQuameNex_FaceRecMsg(taskId.ToString(), string.Empty, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), empId, res.IsSuccess,
                        res.IsSuccess ? string.Empty : res.info.ErroMessage);

                    dt.Photo = null;
                    dt.Feature = null;
                    dt.MaskFeature = null;

                    GCIndex++;
                    if (GCIndex == GCNum)
                    {
                        GC.Collect();
                        Thread.Sleep(3);
                        GCIndex = 0;
                    }
                }

                // Marked as executed after the loop, regardless of how many employees failed.
                FaceDevListDal.Instance.UpdateQuameNex_FaceTask("1", "设备执行命令成功", taskId.ToString());
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
            }
        }

        /// <summary>
        /// Checks and mutates one row before sending. When Card2AsEmpNo is on, CardID2 must hold an
        /// ID below 65535 and replaces EmpID; an empty CardID is filled from CardID2; photo, second
        /// picture and face features are loaded from the employee record. Returns false with no
        /// photo or on any exception.
        /// </summary>
        private static bool IsEmpforfaceValid(EmpForFace empForFace, bool cardID2AsEmpNo)
        {
            try
            {
                // The lookup later needs the ID as it was before any rewrite.
                int empId = empForFace.EmpID;
                // Leading zeros are stripped before conversion, so "00123" gives 123, and "000"
                // becomes empty and is rejected when the option is on.
                string cardID2 = empForFace.CardID2 == null ? string.Empty : empForFace.CardID2.TrimStart('0');
                int num = ConvertHelper.ToInt32(cardID2, 0);
                if (cardID2AsEmpNo)//卡2为工号
                {
                    // With the option on, an empty value or a number of 65535 or more rejects the
                    // employee.
                    if (string.IsNullOrEmpty(cardID2) || num >= 65535)//工号无效
                        return false;
                }
                if (cardID2AsEmpNo)
                {
                    empForFace.EmpID = num;
                }
                if (string.IsNullOrEmpty(empForFace.CardID))
                {
                    empForFace.CardID = empForFace.CardID2;
                }
                // Photo and features always come from the employee record when it exists; if it
                // does not, Photo stays null, since no query selects it, and the check below
                // rejects the row.
                var empModel = EmployeeBll.Instance.GetByID(empId);
                if (empModel != null)
                {
                    empForFace.Photo = empModel.Photo;
                    empForFace.Photo1 = empModel.Photo1;
                    //人脸模型
                    empForFace.Feature = empModel.FaceFeature;
                    empForFace.MaskFeature = empModel.MaskFaceFeature;
                }
                // An employee without a stored photo is skipped by every send path, even if cards
                // or fingers exist.
                if (empForFace.Photo == null || empForFace.Photo.Length == 0) //无照片
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                LogHelper.logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Removes a caller-supplied set of employees from every terminal their door permissions
        /// reach. The card on the terminal is matched with the card passed in the model, not the
        /// stored one, and each device type then gets its own delete path.
        /// </summary>
        public static void DeleteFaceBatch(List<EmployeeModel> emps, Socket faceclient, FTP ftp)
        {
            List<EmpForFace> dataResults = new List<EmpForFace>();//已连接的设备IP
            SqlServerDatabase db2 = (SqlServerDatabase)DataBaseCom._db;//新建一个连接
            string c = @"CREATE TABLE #TEMP(EmpID int not null,EmpName varchar(40) not null,CardID varchar(50));";
            // CardID comes from the temp table, i.e. the caller's value, while CardID2 and UserNo
            // come from Employee.
            string s = @"SELECT E.EmpID,EE.UserNo,F.*,E.CardID,EE.CardID2,E.EmpName FROM #TEMP E
INNER JOIN (select DISTINCT d.FaceIP,d.FacePort,FD.HQDevId,FD.CommunicatePwd,FD.DevType,ec.EmployeeID AS EmpID from DoorList d 
inner join CompetenceList c on d.DoorNo = c.ValidDoorNo AND d.DeviceID=c.DeviceID
inner join CompetenceListD cd on cd.CompetenceGroupID=c.CompetenceGroupID
inner join EmpCompetenceList ec on ec.CompetenceGroupDID=cd.CompetenceGroupDID
INNER JOIN QuameNex_FaceDevList FD ON FD.DevIP=D.FaceIP 
where FD.ID is not null) F ON E.EmpID=F.EmpID
INNER JOIN Employee EE ON EE.EmpID=E.EmpID";

            using (SqlConnection conn = db2.GetConnection())
            {
                conn.Open();
                db2.ExecuteNonQuery(c, conn);
                foreach (EmployeeModel dt in emps)
                {
                    string d = string.Format("INSERT INTO #TEMP VALUES({0},'{1}','{2}')", dt.EmpID, SqlText(dt.EmpName), SqlText(dt.CardID));
                    db2.ExecuteNonQuery(d, conn);
                }

                dataResults = db2.ExecuteReader<EmpForFace>(conn, s, new { }).ToList();
            }
            // AD terminals are handled first, then Linux, then HQ; each call returns before the
            // next starts.
            DeleteFaceBatch(dataResults.Where(x => x.DevType == "AD" || string.IsNullOrEmpty(x.DevType)), faceclient, ftp);

            //LinuxFace
            DeleteFaceBatch_Linux(dataResults.Where(x => x.DevType == "FaceL"));

            //HQFace
            DeleteFaceBatch_HQ(dataResults.Where(x => x.DevType == "HQFace"));
        }

        /// <summary>
        /// 批量删除人脸，标识是否已下发
        /// </summary>
        /// <param name="dicEmpCom">key:权限组，value:需删人员</param>
        public static void DeleteFaceBatch(Dictionary<string, List<string>> dicEmpCom, Socket faceclient, FTP ftp)
        {
            List<EmpForFace> dataResults = new List<EmpForFace>();
            SqlServerDatabase db2 = (SqlServerDatabase)DataBaseCom._db;//新建一个连接
            // Rows pair an employee with a permission detail group ID, so terminals are found
            // through the group rather than through the employee's current assignments.
            string c = @"CREATE TABLE #TEMP(EmpID int not null,CompetenceGroupDID int not null);";
            // Matches every terminal of the given group for each listed employee; DISTINCT keeps
            // one row per employee and terminal when several doors of a group share a terminal.
            string s = @"SELECT DISTINCT E.EmpID,F.FaceIP,F.FacePort,F.HQDevId,F.CommunicatePwd,F.DevType,EE.CardID,EE.CardID2,EE.EmpName,EE.UserNo FROM #TEMP E
INNER JOIN (select DISTINCT d.FaceIP,d.FacePort,cd.CompetenceGroupDID,FD.HQDevId,FD.CommunicatePwd,FD.DevType from DoorList d 
inner join CompetenceList c on d.DoorNo = c.ValidDoorNo AND d.DeviceID=C.DeviceID
inner join CompetenceListD cd on cd.CompetenceGroupID=c.CompetenceGroupID
INNER JOIN QuameNex_FaceDevList FD ON FD.DevIP=D.FaceIP 
where FD.ID is not null) F ON E.CompetenceGroupDID=F.CompetenceGroupDID
INNER JOIN Employee EE ON EE.EmpID=E.EmpID";
            using (SqlConnection conn = db2.GetConnection())
            {
                conn.Open();
                db2.ExecuteNonQuery(c, conn);
                foreach (KeyValuePair<string, List<string>> dt in dicEmpCom)
                {
                    foreach (var empId in dt.Value)
                    {
                        // Both values are written as quoted strings into int columns, and SQL
                        // Server converts them; a non-numeric value fails the insert.
                        string d = string.Format("INSERT INTO #TEMP VALUES('{0}','{1}')", SqlText(empId), SqlText(dt.Key));
                        db2.ExecuteNonQuery(d, conn);
                    }
                }

                dataResults = db2.ExecuteReader<EmpForFace>(conn, s, new { }).ToList();
            }

            DeleteFaceBatch(dataResults.Where(x => x.DevType == "AD" || string.IsNullOrEmpty(x.DevType)), faceclient, ftp);
            
            //LinuxFace
            DeleteFaceBatch_Linux(dataResults.Where(x => x.DevType == "FaceL"));
            //HQFace
            DeleteFaceBatch_HQ(dataResults.Where(x => x.DevType == "HQFace"));
        }

        /// <summary>
        /// 通过指定权限的人脸
        /// </summary>
        /// <param name="dicEmpCom">key:权限组，value:员工ID</param>
        public static void DeleteFaceByEmpPublicCompetence(Dictionary<string, List<string>> dicEmpCom, Socket faceclient, FTP ftp)
        {
            List<EmpForFace> dataResults = new List<EmpForFace>();
            SqlServerDatabase db2 = (SqlServerDatabase)DataBaseCom._db;//新建一个连接
            // Here the key is a public authority group name, matched by name against the group
            // table.
            string c = @"CREATE TABLE #TEMP(EmpID int not null,CompGroupName nvarchar(100) not null);";
            string s = @"SELECT DISTINCT E.EmpID,F.FaceIP,F.FacePort,F.HQDevId,F.CommunicatePwd,F.DevType,EE.CardID,EE.CardID2,EE.UserNo,EE.EmpName FROM #TEMP E
INNER JOIN (select DISTINCT d.FaceIP,d.FacePort,G.Name AS CompGroupName,FD.HQDevId,FD.CommunicatePwd,FD.DevType from DoorList d 
INNER JOIN CompetenceListAuthority C ON C.DeviceID=d.DeviceID AND C.ValidDoorNo=D.DoorNo
INNER JOIN CompetenceListAuthorityGroup G ON G.Id=C.ObjectID
INNER JOIN QuameNex_FaceDevList FD ON FD.DevIP=D.FaceIP 
where FD.ID is not null) F ON E.CompGroupName=F.CompGroupName
INNER JOIN Employee EE ON EE.EmpID=E.EmpID";
            using (SqlConnection conn = db2.GetConnection())
            {
                conn.Open();
                db2.ExecuteNonQuery(c, conn);
                foreach (KeyValuePair<string, List<string>> dt in dicEmpCom)
                {
                    foreach (var empId in dt.Value)
                    {
                        string d = $"INSERT INTO #TEMP VALUES('{SqlText(empId)}','{SqlText(dt.Key)}')";
                        db2.ExecuteNonQuery(d, conn);
                    }
                }

                dataResults = db2.ExecuteReader<EmpForFace>(conn, s, new { }).ToList();
            }

            DeleteFaceBatch(dataResults.Where(x => x.DevType == "AD" || string.IsNullOrEmpty(x.DevType)), faceclient, ftp);
            //LinuxFace
            DeleteFaceBatch_Linux(dataResults.Where(x => x.DevType == "FaceL"));
            //HQFace
            DeleteFaceBatch_HQ(dataResults.Where(x => x.DevType == "HQFace"));
        }

        public static void DeleteFaceByEmpCompetence(string empCompetenceIDs, Socket faceclient, FTP ftp)
        {
            if (string.IsNullOrEmpty(empCompetenceIDs))
                return;

            // Finds the terminals that each listed employee-permission row grants, i.e. terminals
            // reachable through that row's permission detail group.
            string sql = string.Format(@"SELECT E.EmpID,E.UserNo,F.*,E.CardID,E.CardID2,E.EmpName FROM 
(select DISTINCT d.FaceIP,d.FacePort,FD.HQDevId,FD.CommunicatePwd,FD.DevType,ec.EmployeeID AS EmpID from DoorList d 
inner join CompetenceList c on d.DoorNo = c.ValidDoorNo AND d.DeviceID=c.DeviceID
inner join CompetenceListD cd on cd.CompetenceGroupID=c.CompetenceGroupID
inner join EmpCompetenceList ec on ec.CompetenceGroupDID=cd.CompetenceGroupDID
INNER JOIN QuameNex_FaceDevList FD ON FD.DevIP=D.FaceIP 
where FD.ID is not null AND ec.EmpCompetenceID IN({0})) F 
INNER JOIN Employee E ON E.EmpID=F.EmpID", SqlIdList(empCompetenceIDs));
            // The same result is filtered three times, once per device type.
            IEnumerable<EmpForFace> dataResults = DataBaseCom._db.ExecuteReader<EmpForFace>(sql, null);
            DeleteFaceBatch(dataResults.Where(x => x.DevType == "AD" || string.IsNullOrEmpty(x.DevType)), faceclient, ftp);

            //LinuxFace
            DeleteFaceBatch_Linux(dataResults.Where(x => x.DevType == "FaceL"));
            //HQFace
            DeleteFaceBatch_HQ(dataResults.Where(x => x.DevType == "HQFace"));
        }

        /// <summary>
        /// 按员工公共权限方式删除人脸
        /// </summary>
        public static void DeleteFaceByEmpPublicCompetence(string empPublicCompetenceIDs, Socket faceclient, FTP ftp)
        {
            if (string.IsNullOrEmpty(empPublicCompetenceIDs))
                return;

            // Lists the terminals each listed authority-employee row (CE.Id) grants, with the
            // employee's stored cards.
            string sql = string.Format(@"SELECT D.FaceIP,D.FacePort,E.EmpID,E.UserNo,E.EmpName,E.CardID,E.CardID2,F.DevType,F.CommunicatePwd,F.HQDevId FROM CompetenceListAuthorityEmployee CE
INNER JOIN Employee E ON E.EmpID=CE.EmployeeId
INNER JOIN CompetenceListAuthorityRight CR ON CR.EmployeeRightId=CE.Id
INNER JOIN CompetenceListAuthorityGroup G ON G.Id=CR.CompetenceListAuthorityGroupId
INNER JOIN CompetenceListAuthority C ON C.ObjectID=G.Id
INNER JOIN DoorList D ON D.DeviceID=C.DeviceID AND C.ValidDoorNo=D.DoorNo
INNER JOIN QuameNex_FaceDevList F ON F.DevIP=D.FaceIP
WHERE CE.Id IN({0}) AND F.ID IS NOT NULL", SqlIdList(empPublicCompetenceIDs));

            IEnumerable<EmpForFace> dataResults = DataBaseCom._db.ExecuteReader<EmpForFace>(sql, null);
            DeleteFaceBatch(dataResults.Where(x => x.DevType == "AD" || string.IsNullOrEmpty(x.DevType)), faceclient, ftp);
            //LinuxFace
            DeleteFaceBatch_Linux(dataResults.Where(x => x.DevType == "FaceL"));
            //HQFace
            DeleteFaceBatch_HQ(dataResults.Where(x => x.DevType == "HQFace"));
        }

        /// <summary>
        /// 忽略权限删除公共权限人脸
        /// </summary>
        public static void DeleteFaceByPublicComps(string compIds, string empIds, Socket faceclient, FTP ftp)
        {
            // Both lists are required; either one empty means nothing is deleted.
            if (string.IsNullOrEmpty(compIds) || string.IsNullOrEmpty(empIds))
                return;

            string sql = string.Format(@"SELECT D.FaceIP,D.FacePort,E.EmpID,E.UserNo,E.EmpName,E.CardID,E.CardID2,F.DevType,F.CommunicatePwd,F.HQDevId FROM CompetenceListAuthorityEmployee CE
INNER JOIN Employee E ON E.EmpID=CE.EmployeeId
INNER JOIN CompetenceListAuthorityRight CR ON CR.EmployeeRightId=CE.Id
INNER JOIN CompetenceListAuthorityGroup G ON G.Id=CR.CompetenceListAuthorityGroupId
INNER JOIN CompetenceListAuthority C ON C.ObjectID=G.Id
INNER JOIN DoorList D ON D.DeviceID=C.DeviceID AND C.ValidDoorNo=D.DoorNo
INNER JOIN QuameNex_FaceDevList F ON F.DevIP=D.FaceIP
WHERE C.Id IN ({0}) AND E.EmpID IN ({1}) AND F.ID IS NOT NULL", SqlIdList(compIds), SqlIdList(empIds));

            IEnumerable<EmpForFace> dataResults = DataBaseCom._db.ExecuteReader<EmpForFace>(sql, null);

            DeleteFaceBatch(dataResults.Where(x => x.DevType == "AD" || string.IsNullOrEmpty(x.DevType)), faceclient, ftp);
            //LinuxFace
            DeleteFaceBatch_Linux(dataResults.Where(x => x.DevType == "FaceL"));
            //HQFace
            DeleteFaceBatch_HQ(dataResults.Where(x => x.DevType == "HQFace"));
        }

        /// <summary>
        /// Linux人脸批量删除
        /// </summary>
        private static void DeleteFaceBatch_Linux(IEnumerable<EmpForFace> empForFaces)
        {
            // Same ID rule as the download path, read once for all Linux terminals of this call.
            bool cardID2AsEmpNo = OptionBll.Get("Card2AsEmpNo") == "1";
            Parallel.ForEach(empForFaces.GroupBy(x => x.FaceIP), g =>
                 {
                     try
                     {
                         StringBuilder empIDs = new StringBuilder();
                         foreach (var emp in g)
                         {
                             empIDs.Append(emp.EmpID).Append(",");
                         }
                         // One task row per terminal lists every employee in the group, including
                         // ones skipped below.
                         int taskId = FaceDevListDal.Instance.InsertQuameNex_FaceTask("Linux_DeleteEmp", "删除Linux人脸",
                             g.Key, 0, empIDs.ToString().TrimEnd(','), 1, "", "", 0);

                         foreach (var dt in g)
                         {
                             var empId = dt.EmpID;
                             // No leading-zero trimming here; a value that does not convert gives
                             // 0, which the option check treats as invalid.
                             int cardID2 = ConvertHelper.ToInt32(dt.CardID2, 0);
                             if (cardID2AsEmpNo && (cardID2 == 0 || cardID2 >= 65535))//卡2作为工号
                                 continue;

                             // The ID deleted on the device follows the same rule used when
                             // adding, e.g. CardID2 "315" with the option on deletes person "315".
                             // The result row still uses EmpID.
                             var dId = cardID2AsEmpNo ? cardID2 : dt.EmpID;
                             var res = LinuxFaceBll.Instance.DeletePeople(g.Key, dt.CommunicatePwd, dId.ToString());
                             FaceDevListDal.Instance.InsertQuameNex_FaceRecMsg(taskId.ToString(), string.Empty,
                                 DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), empId, res.IsSuccess,
                                 res.IsSuccess ? string.Empty : res.ErrorMessage);
                         }

                         FaceDevListDal.Instance.UpdateQuameNex_FaceTask("1", "设备执行命令成功", taskId.ToString());
                     }
                     catch (Exception ex)
                     {
                         LogHelper.logger.Error(ex);
                     }
                 });
        }

        /// <summary>
        /// 安卓人脸批量删除
        /// </summary>
        private static void DeleteFaceBatch(IEnumerable<EmpForFace> empForFaces, Socket faceclient, FTP ftp)
        {
            // Nothing happens for an empty set or without socket or FTP client.
            if (empForFaces.Count() == 0 || faceclient == null || ftp == null)
                return;

            bool cardID2AsEmpNo = OptionBll.Get("Card2AsEmpNo") == "1";

            // A folder path relative to the process's current directory, holding a sub-folder per
            // day, e.g. FaceTaskResults\ followed by the date as yyyy_MM_dd.
            if (!Directory.Exists("FaceTaskResults"))
            {
                Directory.CreateDirectory("FaceTaskResults");
            }

            string path = $@"FaceTaskResults\{DateTime.Now.ToString("yyyy_MM_dd")}";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // One sheet and one dispatch per terminal, in IP order, one after another, since each
            // may wait on _waitHandler.
            foreach (var g in empForFaces.GroupBy(x => x.FaceIP).OrderBy(x => x.Key))
            {
                try
                {
                    if (string.IsNullOrEmpty(g.Key)) continue;
                    DataTable dataTable = new DataTable("BatchImport");
                    DataColumn column1 = new DataColumn("user_type", Type.GetType("System.String"));
                    DataColumn column2 = new DataColumn("user_id", Type.GetType("System.String"));
                    DataColumn column3 = new DataColumn("user_name", Type.GetType("System.String"));
                    DataColumn column4 = new DataColumn("user_card", Type.GetType("System.String"));
                    dataTable.Columns.Add(column1);
                    dataTable.Columns.Add(column2);
                    dataTable.Columns.Add(column3);
                    dataTable.Columns.Add(column4);
                    List<int> empIds = new List<int>();
                    foreach (EmpForFace dt in g)
                    {
                        if (dt != null)
                        {
                            // Same validity rule as the Linux and HQ deletes: with the option on,
                            // 0 or 65535 and above is skipped and not listed in empIds.
                            int cardID2 = ConvertHelper.ToInt32(dt.CardID2, 0);
                            if (cardID2AsEmpNo)//卡2作为工号
                            {
                                if (cardID2 == 0 || cardID2 >= 65535)
                                    continue;//无效工号忽略
                            }
                            DataRow dr = dataTable.NewRow();
                            dr["user_type"] = "employee";
                            dr["user_name"] = dt.EmpName;
                            // The terminal is asked to delete by CardID2 number or EmpID,
                            // following the same rule used when adding.
                            dr["user_id"] = cardID2AsEmpNo ? cardID2 : dt.EmpID;
                            // The card used for matching falls back to CardID2 when CardID is
                            // empty.
                            dr["user_card"] = string.IsNullOrEmpty(dt.CardID) ? dt.CardID2 : dt.CardID;
                            dataTable.Rows.Add(dr);
                            empIds.Add(dt.EmpID);
                        }
                    }

                    //生成excle到本地
                    HSSFWorkbook xssWorkBook = ExcelHelper.BuildWorkbook(dataTable, string.Empty);
                    // The local and remote file names carry milliseconds, as the download folders
                    // do, so each terminal of the batch gets its own sheet.
                    string sheetName = DateTime.Now.ToString("yyyyMMdd_HHmmssfff");
                    // The local sheet goes straight into PhotoTempPath; the setting must exist,
                    // since ToString on a missing value throws and only this terminal's batch is
                    // lost.
                    string excelPath = ConfigurationManager.AppSettings["PhotoTempPath"].ToString() + "/" + sheetName + ".xls";
                    using (FileStream wirterOut = File.OpenWrite(excelPath))
                    {
                        xssWorkBook.Write(wirterOut);
                    }

                    string excelName = "deleteBatch" + sheetName + ".xlsx";
                    // Every delete sheet goes into the fixed BatchImport folder; the millisecond
                    // stamp keeps the names apart.
                    ftp.Upload(excelPath, "BatchImport/" + excelName);

                    //等待空下来
                    if (_batchFaceMsgID.Count >= MaxCommunicatingFaceDevCount)
                    {
                        // The same throttle as SendADFaceData: wait while the outstanding count is
                        // at the limit.
                        _waitHandler.WaitOne();
                    }

                    Dictionary<string, object> comm = new Dictionary<string, object>();
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    dict.Add("action", "delete_user_task");
                    dict.Add("file_name", excelName);
                    dict.Add("path", "BatchImport");
                    comm.Add("cmd", "dispatch");
                    comm.Add("data", dict);
                    int msgId = FaceDevListDal.Instance.GetTaskID();

                    // Registers the ID and the listed employees so replies and timeouts can be
                    // matched, as on the download path.
                    if (!_batchFaceMsgID.ContainsKey(msgId))
                    {
                        _batchFaceMsgID.TryAdd(msgId, DateTime.Now);//确保不会因响应不到导致无法持续通信，和 接收线程 配合使用
                        _faceTaskEmpIds.TryAdd(msgId, empIds);
                    }
                    comm.Add("msgid", msgId);
                    string buff = JSONhelper.ObjToJson(comm);
                    // Creates an empty file named after the message ID in today's folder and
                    // closes it at once.
                    using (File.CreateText($@"{path}\{msgId}.txt"))
                    {
                    }
                    // Unlike the download path, a task row is always inserted here, with the
                    // message ID the terminal will echo.
                    FaceDevListDal.Instance.InsertQuameNex_FaceTask("delete_user_task", "批量删除人脸", g.Key, msgId, buff, 1, "", "", 0);

                    //UDP发送
                    EndPoint point = new IPEndPoint(IPAddress.Parse(g.Key), 22334);
                    faceclient.SendTo(Encoding.GetEncoding("GBK").GetBytes(buff), point);
                    LogHelper.logger_Face.Info(string.Format("发送到{0} {1}", g.Key, buff));
                }
                catch (Exception ex)
                {
                    LogHelper.logger.Error(string.Format("下发人脸到{0}失败", g.Key), ex);
                }
            }
        }

        /// <summary>
        /// HQ人脸批量删除
        /// </summary>
        private static void DeleteFaceBatch_HQ(IEnumerable<EmpForFace> empForFaces)
        {
            // Same flow as the Linux delete, calling the HQ API with the terminal's HQDevId.
            bool cardID2AsEmpNo = OptionBll.Get("Card2AsEmpNo") == "1";
            Parallel.ForEach(empForFaces.GroupBy(x => x.FaceIP), g =>
               {
                   try
                   {
                       StringBuilder empIDs = new StringBuilder();
                       foreach (var emp in g)
                       {
                           empIDs.Append(emp.EmpID).Append(",");
                       }
                       int taskId = FaceDevListDal.Instance.InsertQuameNex_FaceTask("HQ_DeleteEmp", "删除HQ人脸",
                           g.Key, 0, empIDs.ToString().TrimEnd(','), 1, "", "", 0);

                       foreach (var dt in g)
                       {
                           var empId = dt.EmpID;
                           int cardID2 = ConvertHelper.ToInt32(dt.CardID2, 0);
                           if (cardID2AsEmpNo && (cardID2 == 0 || cardID2 >= 65535))//卡2作为工号
                               continue;

                           var dId = cardID2AsEmpNo ? cardID2 : dt.EmpID;
                           // Deletes by the same ID rule as the add path; the trailing 0 matches
                           // the fixed argument used by AddPerson.
                           var res = HQFaceBll.Instance.DeletePerson(g.Key, dt.CommunicatePwd, dt.HQDevId, dId.ToString(), 0);
                           FaceDevListDal.Instance.InsertQuameNex_FaceRecMsg(taskId.ToString(), string.Empty,
                               DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), empId, res.IsSuccess,
                               res.IsSuccess ? string.Empty : res.info.ErroMessage);
                       }

                       FaceDevListDal.Instance.UpdateQuameNex_FaceTask("1", "设备执行命令成功", taskId.ToString());
                   }
                   catch (Exception ex)
                   {
                       LogHelper.logger.Error(ex);
                   }
               });
        }

        /// <summary>
        /// 删除指定卡的开门设备中的人脸
        /// </summary>
        public static void DeleteDevCompetenceFaceByEmpID(string cardID, Socket faceclient)
        {
            // Matches on the card stored on the permission row (CardNo aliased as CardID), so the
            // card sent for deletion is that card rather than the employee's current CardID.
            string sql = $@"SELECT DISTINCT E.EmpID,E.UserNo,EC.CardNo AS CardID,E.CardID2,E.EmpName,D.FaceIP,D.FacePort,FD.CommunicatePwd,FD.DevType,FD.HQDevId
FROM Employee E
INNER JOIN EmpCompetenceList EC ON E.EmpID=EC.EmployeeID
INNER JOIN CompetenceListD CD ON EC.CompetenceGroupDID=CD.CompetenceGroupDID
INNER JOIN CompetenceList C ON C.CompetenceGroupID=CD.CompetenceGroupID
INNER JOIN DoorList D ON D.DeviceID=C.DeviceID AND D.DoorNo=C.ValidDoorNo
INNER JOIN QuameNex_FaceDevList FD ON FD.DevIP=D.FaceIP 
where FD.ID is not null AND EC.CardNo='{SqlText(cardID)}'";
            var dataResults = DataBaseCom._db.ExecuteReader<EmpForFace>(sql, null);

            // Linux and HQ terminals are cleared in batches first; AD terminals then get one
            // individual delete command per row rather than a sheet.
            DeleteFaceBatch_Linux(dataResults.Where(x => x.DevType == "FaceL"));
            DeleteFaceBatch_HQ(dataResults.Where(x => x.DevType == "HQFace"));

            bool cardID2AsEmpNo = OptionBll.Get("Card2AsEmpNo") == "1";
            foreach (EmpForFace dt in dataResults.Where(x => x.DevType == "AD" || string.IsNullOrEmpty(x.DevType)))
            {
                // Only the fields that DeleteFace reads are copied.
                EmployeeModel model = new EmployeeModel();
                model.EmpName = dt.EmpName;
                model.EmpID = dt.EmpID;
                model.CardID = dt.CardID;
                model.CardID2 = dt.CardID2;
                model.UserNo = dt.UserNo;
                // Sends a single-user delete over UDP for this row's terminal; failures are logged
                // inside DeleteFace.
                DeleteFace(dt.FaceIP, model, faceclient, cardID2AsEmpNo);
            }
        }

        /// <summary>
        /// 删除指定卡的开门设备中的人脸
        /// </summary>
        public static void DeletePublicCompetenceFaceByCardID(string cardID, Socket faceclient)
        {
            if (string.IsNullOrEmpty(cardID))
                return;

            // Public-authority counterpart: terminals granted through the authority groups of the
            // entries holding this card, with the entry's card used as CardID.
            string sql = $@"SELECT D.FaceIP,D.FacePort,F.DevType,F.CommunicatePwd,F.HQDevId,E.EmpID,E.UserNo,E.EmpName,CE.CardNo AS CardID,E.CardID2 
FROM CompetenceListAuthorityEmployee CE
INNER JOIN Employee E ON E.EmpID=CE.EmployeeId
INNER JOIN CompetenceListAuthorityRight CR ON CR.EmployeeRightId=CE.Id
INNER JOIN CompetenceListAuthorityGroup G ON G.Id=CR.CompetenceListAuthorityGroupId
INNER JOIN CompetenceListAuthority C ON C.ObjectID=G.Id
INNER JOIN DoorList D ON D.DeviceID=C.DeviceID AND C.ValidDoorNo=D.DoorNo
INNER JOIN QuameNex_FaceDevList F ON D.FaceIP=F.DevIP
WHERE CE.CardNo='{SqlText(cardID)}' AND F.ID IS NOT NULL";

            var dataResults = DataBaseCom._db.ExecuteReader<EmpForFace>(sql, null);
            DeleteFaceBatch_Linux(dataResults.Where(x => x.DevType == "FaceL"));
            DeleteFaceBatch_HQ(dataResults.Where(x => x.DevType == "HQFace"));

            bool cardID2AsEmpNo = OptionBll.Get("Card2AsEmpNo") == "1";
            foreach (EmpForFace dt in dataResults.Where(x => x.DevType == "AD" || string.IsNullOrEmpty(x.DevType)))
            {
                EmployeeModel model = new EmployeeModel();
                model.EmpName = dt.EmpName;
                model.EmpID = dt.EmpID;
                model.CardID = dt.CardID;
                model.CardID2 = dt.CardID2;
                model.UserNo = dt.UserNo;
                DeleteFace(dt.FaceIP, model, faceclient, cardID2AsEmpNo);
            }
        }

        /// <summary>
        /// Sends one delete_user_info command over UDP. It returns quietly for a null model, an
        /// invalid CardID2 ID when the option is on, or a missing socket, and records a task row
        /// before sending so the reply can be matched.
        /// </summary>
        public static void DeleteFace(string faceIp, EmployeeModel mod, Socket faceclient, bool cardID2AsEmpNo)
        {
            try
            {
                if (mod == null)
                    return;
                int cardID2 = ConvertHelper.ToInt32(mod.CardID2, 0);
                if (cardID2AsEmpNo)//卡2作为工号
                {
                    if (cardID2 == 0 || cardID2 >= 65535)
                        return;
                }
                if (faceclient == null)
                    return;
                Dictionary<string, object> comm = new Dictionary<string, object>();
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("action", "delete_user_info");
                dict.Add("user_type", "employee");
                dict.Add("user_name", mod.EmpName);
                // The ID sent follows the same rule used when adding: CardID2 number with the
                // option on, EmpID otherwise.
                dict.Add("user_id", cardID2AsEmpNo ? cardID2.ToString() : mod.EmpID.ToString());
                dict.Add("user_card", string.IsNullOrEmpty(mod.CardID) ? mod.CardID2 : mod.CardID);
                comm.Add("cmd", "dispatch");
                comm.Add("data", dict);
                int msgId = FaceDevListDal.Instance.GetTaskID();
                comm.Add("msgid", msgId);
                string buff = JSONhelper.ObjToJson(comm);
                // The task row also stores the name and card, which the batch paths leave empty.
                FaceDevListDal.Instance.InsertQuameNex_FaceTask("delete_user_info", "删除人脸", faceIp, msgId, buff, 1, mod.EmpName, mod.CardID, 0);

                //UDP发送
                Encoding.Default.GetBytes(buff);
                EndPoint point = new IPEndPoint(IPAddress.Parse(faceIp), 22334);
                faceclient.SendTo(Encoding.GetEncoding("GBK").GetBytes(buff), point);
            }
            catch (Exception ex)
            {
                // mod cannot be null here, since a null model returned before the try body did
                // anything else.
                LogHelper.logger.Error(string.Format("ip={0} empId={1}", faceIp, mod.EmpID), ex);
            }
        }

        public static string GetPublicGroupNameByCardID(string cardid)
        {
            string sql = $@"SELECT G.Name FROM CompetenceListAuthorityEmployee CE
INNER JOIN Employee E ON E.EmpID=CE.EmployeeId
INNER JOIN CompetenceListAuthorityRight CR ON CR.EmployeeRightId=CE.Id
INNER JOIN CompetenceListAuthorityGroup G ON G.Id=CR.CompetenceListAuthorityGroupId
WHERE CE.CardNo='{SqlText(cardid)}'";
            // ExecuteScalar returns the first column of the first row, so an entry in several
            // groups yields just one name; with no ORDER BY, which one is not fixed.
            var val = DataBaseCom._db.ExecuteScalar(sql);
            if (val != null)
                return val.ToString();

            return string.Empty;
        }

        /// <summary>
        /// 发送接收过车命令
        /// </summary>
        public static void SendAuthenticateCmd(Socket faceclient, int recordId, string faceIp)
        {
            // Asks a terminal for its authentication log, using recordId as the message ID.
            // Replies containing "authenticate_log" bypass the task tables in ResoveFaceMsg and go
            // to Event_RcvMsg_Monitor with the sender IP.
            try
            {
                if (faceclient == null)
                    return;
                Dictionary<string, object> comm = new Dictionary<string, object>();
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("action", "authenticate_log");
                comm.Add("cmd", "request");
                comm.Add("data", dict);
                comm.Add("msgid", recordId);
                string buff = JSONhelper.ObjToJson(comm);

                //UDP发送
                Encoding.Default.GetBytes(buff);
                EndPoint point = new IPEndPoint(IPAddress.Parse(faceIp), 22334);
                faceclient.SendTo(Encoding.GetEncoding("GBK").GetBytes(buff), point);
                LogHelper.logger_Face.Info(string.Format("发送到{0} {1}", faceIp, buff));
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
            }
        }

        /// <summary>
        /// 请求抓拍的图片
        /// </summary>
        public static void SendCaptureCmd(Socket faceclient, string empName, string cardId, string faceIp)
        {
            // Requests a captured picture for a user under the "Capture" path with message ID 0. A
            // reply containing "verification_log" and no "fail" raises Event_FaceCapture.
            try
            {
                if (faceclient == null)
                    return;
                Dictionary<string, object> comm = new Dictionary<string, object>();
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("action", "verification_log");
                dict.Add("user_name", empName);
                dict.Add("user_card", cardId);
                dict.Add("path", "Capture");
                comm.Add("cmd", "request");
                comm.Add("data", dict);
                comm.Add("msgid", 0);
                string buff = JSONhelper.ObjToJson(comm);

                //UDP发送
                Encoding.Default.GetBytes(buff);
                EndPoint point = new IPEndPoint(IPAddress.Parse(faceIp), 22334);
                faceclient.SendTo(Encoding.GetEncoding("GBK").GetBytes(buff), point);
                LogHelper.logger_Face.Info(string.Format("发送到{0} {1}", faceIp, buff));
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
            }
        }

        /// <summary>
        /// 请求体温
        /// </summary>
        public static void SendTemperatureCmd(Socket faceclient, string empId, string recordId, string faceIp, string cardId)
        {
            // Requests a temperature record for a user; replies containing "temperature_log" are
            // passed to Event_RcvMsg_Monitor, as authentication replies are.
            try
            {
                if (faceclient == null)
                    return;
                Dictionary<string, object> comm = new Dictionary<string, object>();
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("action", "temperature_log");
                dict.Add("user_id", empId);
                dict.Add("recordId", recordId);
                dict.Add("user_card", cardId);
                comm.Add("cmd", "request");
                comm.Add("data", dict);
                comm.Add("msgid", 0);
                string buff = JSONhelper.ObjToJson(comm);

                //UDP发送
                Encoding.Default.GetBytes(buff);
                EndPoint point = new IPEndPoint(IPAddress.Parse(faceIp), 22334);
                faceclient.SendTo(Encoding.GetEncoding("GBK").GetBytes(buff), point);
                LogHelper.logger_Face.Info(string.Format("发送到{0} {1}", faceIp, buff));
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
            }
        }

        /// <summary>
        /// 过车事件
        /// </summary>
        public static event Delegate_FaceCapture Event_FaceCapture;

        /// <summary>
        /// 过车监控事件
        /// </summary>
        public static event Delegate_UDP Event_ExportRcvMsg;

        /// <summary>
        /// Pairs of (message text, sender IP): the key is the message and the value is the IP, the
        /// reverse of what the name KeyValuePair might suggest.
        /// </summary>
        private static ConcurrentQueue<KeyValuePair<string, string>> FaceMsg = new ConcurrentQueue<KeyValuePair<string, string>>();

        /// <summary>
        /// 监控人脸
        /// </summary>
        public static void ReceiveFaceSocketMsg(Socket faceclient)
        {
            try
            {
                // A 2 MiB buffer (2 × 1024 × 1024 = 2097152 bytes), so a datagram larger than that
                // cannot be received whole.
                byte[] recv = new byte[2097152];
                int len = -1;
                EndPoint remoteEP = new IPEndPoint(IPAddress.Any, 0);
                try
                {
                    // Receive errors, such as a socket timeout, are swallowed here, leaving len at
                    // -1 so nothing is queued.
                    len = faceclient.ReceiveFrom(recv, ref remoteEP);
                }
                catch { }
                if (len > 0)
                {
                    // Replies are decoded as UTF-8 and queued with the sender's IP for
                    // ResoveFaceMsg, keeping the receive call short.
                    string receiveMessage = Encoding.UTF8.GetString(recv, 0, len);
                    FaceMsg.Enqueue(new KeyValuePair<string, string>(receiveMessage, ((IPEndPoint)remoteEP).Address.ToString()));
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception e)
            {
                LogHelper.logger.Error(e);
            }
        }

        /// <summary>
        /// Handles at most one queued reply per call, sleeping 500 ms when the queue is empty, so
        /// the caller must call it in a loop. Checks run on the raw text in a fixed order: capture,
        /// monitor, export, then task replies.
        /// </summary>
        public static void ResoveFaceMsg()
        {
            try
            {
                if (FaceMsg.Count == 0)
                {
                    Thread.Sleep(500);
                    return;
                }

                KeyValuePair<string, string> kv;
                FaceMsg.TryDequeue(out kv);
                string tempStr = kv.Key;
                if (tempStr.Length == 0)
                    return;
                LogHelper.logger_Face.Info("收到内容" + tempStr);
                // Capture and monitor replies are recognised by substring before any JSON parsing,
                // so they never touch the task tables.
                if (tempStr.Contains("verification_log") && !tempStr.Contains("fail"))
                {
                    Event_FaceCapture?.Invoke();
                    return;
                }
                if (tempStr.Contains("temperature_log") || tempStr.Contains("authenticate_log"))
                {
                    Event_RcvMsg_Monitor?.Invoke(tempStr, kv.Value);
                    return;
                }

                Dictionary<string, object> revData = JSONhelper.DeserializeStringToDictionary<string, object>(tempStr);
                // A missing or non-numeric msgid gives 0 rather than an exception, but indexing
                // revData requires the key to be present.
                int msgID = ConvertHelper.ToInt32(revData["msgid"], 0);
                // Export replies are not task-tracked; only the final one, with no user_id in its
                // data, raises Event_ExportRcvMsg with the sender IP.
                if (tempStr.Contains("export_employee"))
                {
                    var dict = JSONhelper.DeserializeStringToDictionary<string, string>(revData["data"].ToString());
                    if (!dict.ContainsKey("user_id"))
                    {
                        Event_ExportRcvMsg?.Invoke(kv.Value);
                    }
                    return;
                }

                // Replies whose message ID has no task row are dropped without a result row.
                DataTable dt = FaceDevListDal.Instance.GetFaceTaskByID(revData["msgid"]);
                if (dt == null || dt.Rows.Count == 0)
                    return;
                // Runs before the cleanup below, so per-user replies first remove their employee
                // from the pending list.
                RecordResult(tempStr, revData, msgID);

                // A reply with "action" but no "user_id" is treated as the final reply of a batch,
                // e.g. 10 outstanding with limit 10: removal leaves 9, Set releases one waiting
                // sender, and the employee list is discarded so no timeout is logged for it.
                if (tempStr.Contains("action") && !tempStr.Contains("user_id"))
                {
                    //批量下发删除等最后结果
                    if (_batchFaceMsgID.ContainsKey(msgID))
                    {
                        DateTime temp;
                        _batchFaceMsgID.TryRemove(msgID, out temp);
                        if (_batchFaceMsgID.Count <= MaxCommunicatingFaceDevCount)
                        {
                            _waitHandler.Set();
                        }
                    }
                    if (_faceTaskEmpIds.ContainsKey(msgID))
                    {
                        List<int> empIds;
                        _faceTaskEmpIds.TryRemove(msgID, out empIds);
                    }
                }

                // An "ok" with no action field marks the command as received by the device, status
                // 0.
                if (tempStr.Contains("ok") && !tempStr.Contains("action"))
                {
                    FaceDevListDal.Instance.UpdateQuameNex_FaceTask("0", "设备收到命令", ConvertHelper.ToString(dt.Rows[0]["TaskID"]));
                }
                // An "ok" together with the stored command text, e.g. import_employee, marks the
                // task executed; a "fail" with that text marks it failed.
                if (tempStr.Contains("ok") && tempStr.Contains(ConvertHelper.ToString(dt.Rows[0]["TaskCommand"])))
                {
                    FaceDevListDal.Instance.UpdateQuameNex_FaceTask("1", "设备执行命令成功", ConvertHelper.ToString(dt.Rows[0]["TaskID"]));
                }
                if (tempStr.Contains("fail") && tempStr.Contains(ConvertHelper.ToString(dt.Rows[0]["TaskCommand"])))
                {
                    FaceDevListDal.Instance.UpdateQuameNex_FaceTask("0", "设备执行命令失败", ConvertHelper.ToString(dt.Rows[0]["TaskID"]));
                }
            }
            catch (Exception e)
            {
                LogHelper.logger.Error(e);
            }
        }

        /// <summary>
        /// 接受人脸设备的消息
        /// </summary>
        private static void RecordResult(string strMsg, Dictionary<string, object> revData, int msgID)
        {
            // Stores one result row per reply, including acknowledgements. Employee ID 0, success
            // and empty error text are kept unless the data field names an action, user_id, ret or
            // an error code.
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            var empId = 0;
            var flag = true;
            var res = string.Empty;
            if (revData["data"].ToString().Contains("action"))
            {
                var dict = JSONhelper.DeserializeStringToDictionary<string, string>(revData["data"].ToString());
                if (dict.ContainsKey("user_id"))
                {
                    // A per-user reply removes that employee from the message's pending list, and
                    // the list itself is removed once empty, so a later timeout finds nothing to
                    // log.
                    empId = ExtendHelper.GetInt(dict["user_id"]);
                    if (_faceTaskEmpIds.ContainsKey(msgID))
                    {
                        if (_faceTaskEmpIds[msgID].Contains(empId))
                        {
                            _faceTaskEmpIds[msgID].Remove(empId);
                        }
                        if (_faceTaskEmpIds[msgID].Count == 0)
                        {
                            List<int> empIds;
                            _faceTaskEmpIds.TryRemove(msgID, out empIds);
                        }
                    }
                }
                if (dict.ContainsKey("ret"))
                {
                    // Only the exact text "fail" in ret marks failure; any other value counts as
                    // success.
                    flag = dict["ret"].ToString() != "fail";
                }
                if (dict.ContainsKey("error_code_num"))
                {
                    // Numeric codes 500 to 508 map to the same nine messages as the named codes
                    // below; any other code is stored as received.
                    res = dict["error_code_num"].ToString();
                    if (res == "500")
                        res = "解析Id无效或设备数据库无此ID";
                    else if (res == "501")
                        res = "下载文件不存在或者失败";
                    else if (res == "502")
                        res = "任务正在进行中";
                    else if (res == "503")
                        res = "设备异常";
                    else if (res == "504")
                        res = "设备人员容量已满";
                    else if (res == "505")
                        res = "未检测到有效的人脸信息";
                    else if (res == "506")
                        res = "未能提取到特征值";
                    else if (res == "507")
                        res = "文件大小受到限制";
                    else if (res == "508")
                        res = "其他异常";
                }
                else if (dict.ContainsKey("error_code"))
                {
                    res = dict["error_code"].ToString();
                    if (res == "id_not_exits")
                        res = "解析Id无效或设备数据库无此ID";
                    else if (res == "file_not_exits")
                        res = "下载文件不存在或者失败";
                    else if (res == "task_is_run")
                        res = "任务正在进行中";
                    else if (res == "device_error")
                        res = "设备异常";
                    else if (res == "max_user")
                        res = "设备人员容量已满";
                    else if (res == "no_face")
                        res = "未检测到有效的人脸信息";
                    else if (res == "no_feature")
                        res = "未能提取到特征值";
                    else if (res == "file_limited")
                        res = "文件大小受到限制";
                    else if (res == "error_undefine")
                        res = "其他异常";
                }
            }
            // Uses the receive time and the raw reply text, keyed by message ID rather than the
            // task ID used by the Linux and HQ paths.
            FaceDevListDal.Instance.InsertQuameNex_FaceRecMsg(msgID.ToString(), strMsg, now, empId, flag, res);
        }

        /// <summary>
        /// 记录超时回复的人脸下发日志
        /// </summary>
        /// <param name="obj">下发消息ID</param>
        public static void RecordOutTimeResult(Object obj)
        {
            // Logs a timeout for every employee still pending under a message ID. obj must be a
            // boxed int; anything else throws in the cast and is only logged. Once the list has
            // been removed by a final reply or by an earlier call, nothing happens.
            try
            {
                int msgID = (int)obj;
                if (!_faceTaskEmpIds.ContainsKey(msgID))
                    return;

                List<int> empIds;
                _faceTaskEmpIds.TryRemove(msgID, out empIds);
                if (empIds == null || empIds.Count == 0)
                    return;

                //记录日志
                string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                string c = @"CREATE TABLE #Temp(EmpId INT)";
                // One batch inserts a failed row with the timeout message for each pending
                // employee and sets the task to status 0 with the same message and time.
                string s = $@"INSERT INTO QuameNex_FaceRecMsg (TaskID,RecMsg,RecTime,EmpID,IsSuccess,ErrorMessage) SELECT {msgID},'','{now}',EmpId,0,'等待回复超时' FROM #Temp;
UPDATE QuameNex_FaceTask SET TaskStatus = 0,TaskResult='等待回复超时',RunTime='{now}' where TaskID ={msgID}";

                SqlServerDatabase db2 = (SqlServerDatabase)DataBaseCom._db;
                using (SqlConnection conn = db2.GetConnection())
                {
                    conn.Open();
                    db2.ExecuteNonQuery(c, conn);
                    foreach (int empId in empIds)
                    {
                        // Inserts run on the same connection as the CREATE, since the temp table
                        // exists only there.
                        string d = $"INSERT INTO #TEMP VALUES({empId})";
                        db2.ExecuteNonQuery(d, conn);
                    }
                    db2.ExecuteNonQuery(s, conn);
                }
            }
            catch (Exception e)
            {
                LogHelper.logger.Error(e);
            }
        }

        /// <summary>
        /// 新增删除任务
        /// </summary>
        public static void DeleteTask_Add(LinuxFaceDeleteTaskModel mod)
        {
            // The current time is stored as the last attempt before inserting; Id is filled from
            // the identity column.
            mod.LastDeleteTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            DataBaseCom._db.InsertIdentityBy(mod, "Id");
        }

        public static void DeleteTask_Remove(int Id)
        {
            DataBaseCom._db.ExecuteNonQuery($"DELETE LinuxFaceDeleteTask WHERE ID={Id}");
        }

        public static void DeleteTask_Update(int Id, string error)
        {
            var now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Records the attempt time and the error text, with quotes doubled.
            DataBaseCom._db.ExecuteNonQuery($"UPDATE LinuxFaceDeleteTask SET LastDeleteTime='{now}',LastError='{SqlText(error)}' WHERE ID={Id}");
        }

        /// <summary>
        /// 处理异步照片下发任务
        /// </summary>
        /// <param name="faceclient">UDP客户端</param>
        /// <param name="ftp">设备下发时使用</param>
        public static void UpdateFaceImageTask(Socket faceclient, FTP ftp)
        {
            // 查询待处理任务列表
            List<FaceImageTask> taskInfos = DataBaseCom._db.GetAll<FaceImageTask>().Where(X => X.TaskStatus == 0).ToList();
            // Only tasks with status 0 are picked up; each one is set to 1 or 2 below, so it is
            // not run again.
            if (taskInfos.Count == 0)
                return;

            // 执行异步任务
            foreach (var taskInfo in taskInfos)
            {
                try
                {
                    // EmpType 0 means an employee pushed through the batch path; any other value
                    // uses the visitor path with the same ID.
                    if (taskInfo.EmpType == 0)//员工
                    {
                        DownLoadFaceBatchByEmpId(taskInfo.SourceFaceIP, taskInfo.Empid, faceclient, ftp);
                    }
                    else//访客
                    {
                        DownLoadFace_Visitor(taskInfo.SourceFaceIP, taskInfo.Empid, faceclient, ftp);
                    }
                    // Status 1 means no exception reached this loop; the download methods log most
                    // device errors themselves, so it does not mean every terminal accepted the
                    // photo.
                    UpdateFaceImageTask(taskInfo.TaskID, true, string.Empty);
                }
                catch (Exception ex)
                {
                    LogHelper.logger.Error(ex);
                    UpdateFaceImageTask(taskInfo.TaskID, false, ex.Message);
                }
            }
        }

        /// <summary>
        /// 入库任务信息
        /// </summary>
        public static void UpdateFaceImageTask(int taskId, bool isSuccess, string err)
        {
            // Status 1 for success and 2 for failure, with the error text quoted and the run time
            // set to now.
            string sql = string.Format("Update FaceEmpImageTask SET TaskStatus={0},TaskRemark='{1}',RunTime='{2}' WHERE TaskID={3}",
                   isSuccess ? 1 : 2, SqlText(err), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), taskId);
            DataBaseCom._db.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string SqlText(string value)
        {
            // Doubles single quotes for use inside a SQL literal, e.g. a'b becomes a''b; null
            // stays null, which string.Format writes as empty.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 只保留ID列表中的数字、逗号和空格
        /// </summary>
        private static string SqlIdList(string ids)
        {
            // Null passes through unchanged and is written as nothing when formatted.
            if (ids == null)
                return null;
            // Keeps only digits, commas and spaces, e.g. "1,2); x" becomes "1,2".
            return new string(ids.Where(ch => (ch >= '0' && ch <= '9') || ch == ',' || ch == ' ').ToArray());
        }

        #endregion

        #region 访客下发人脸

        /// <summary>
        /// 人脸数据同步下发
        /// </summary>
        public static void DownLoadFace_Visitor(string ignoreFaceIp, int empID, Socket faceclient, FTP ftp)
        {
            // Pushes one visitor's USB photo to every face terminal of the visitor's permission
            // except ignoreFaceIp, uploading the photo to the FTP root first. Linux terminals get
            // a direct add with an end time; any other device type gets a UDP add_visitor command
            // naming the uploaded file.
            var visitor = TEmployeeBll.Instance.GetByID(empID);
            if (visitor == null) return;

            string PhotoTempPath = ConfigurationManager.AppSettings["PhotoTempPath"].Replace("//", "\\");
            string imageFile = string.Empty;
            string ftpName = visitor.EmpName + "_" + visitor.EmpID + ".jpg";
            // Without a USB photo nothing is sent at all.
            if (visitor.USBPhoto == null || visitor.USBPhoto.Length == 0)
                return;
            // imageFile is set only when the file was written; otherwise it stays empty and is
            // passed on as such.
            if (ExtendHelper.ToFile(visitor.USBPhoto, PhotoTempPath, ftpName))//先使用USB照片
            {
                imageFile = PhotoTempPath + ftpName;
            }
            //人脸照片上传到ftp
            if (ftp != null)
            {
                // Uploaded to the FTP root under the bare file name, which SendAndriodFace_Visitor
                // then sends as img_path.
                ftp.Upload(imageFile, ftpName);
            }

            string compId = GetVisitorPermId(visitor);
            // No permission means no terminals, so the method stops after the photo upload.
            if (string.IsNullOrEmpty(compId))
                return;
            var compDid = ConvertHelper.ToInt32(compId, 0);
            DataTable doorDt;
            //为兼容旧版本访客身份映射权限
            if (visitor.CompetenceGroupType == 0)
            {
                // Type 0 resolves the ID as a door permission detail group; other types resolve it
                // as a public authority group.
                doorDt = CompetenceGroupDBll.Instance.GetFaceDevicesByGroupId(compDid);
            }
            else
            {
                doorDt = CompetenceListAuthorityGroupBll.Instance.GetFaceDevicesByVisitorGroupDId(compDid);
            }
            //企业号转数字卡
            string name = visitor.EmpName;
            string card_Done = visitor.CardID;
            // card_Done is the raw card for logging and for UDP terminals, while card is the
            // converted form sent to Linux terminals.
            string card = visitor.CardID.GenerateCardID();
            //结束时间,访客机，IDButton无下发的结束时间
            string endTime = visitor.EndTime.ToString("yyyy-MM-dd HH:mm:ss");

            // Each terminal row is handled in parallel and independently; an exception on one is
            // logged and does not stop the others.
            Parallel.For(0, doorDt.Rows.Count, i =>
            {
                try
                {
                    string ip = doorDt.Rows[i]["FaceIP"].ToString();
                    if (ip != ignoreFaceIp)
                    {
                        string devName = doorDt.Rows[i]["DevName"].ToString();
                        // Only "FaceL" takes the direct API; every other device type, HQ included,
                        // falls through to the UDP command.
                        if (doorDt.Rows[i]["DevType"].ToString() == "FaceL")
                        {
                            string pwd = doorDt.Rows[i]["CommunicatePwd"].ToString();
                            SendToLinuxFace_Visitor(visitor.EmpID, imageFile, endTime, new FaceDevListModel { DevIP = ip, DevName = devName, CommunicatePwd = pwd }, name, card_Done, card);
                        }
                        else
                            SendAndriodFace_Visitor(faceclient, ftpName, visitor.EmpID, name, card_Done, ip);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.logger.Error(ex);
                }
            });
        }

        public static string SendToLinuxFace_Visitor(int visitorID, string imageFile, string endTime, FaceDevListModel dev, string visitorName, string card_Done, string card)
        {
            try
            {
                // Creates the task row first so every outcome, including offline, can update it.
                // The method returns a one-line status text for display.
                var taskId = FaceDevListDal.Instance.InsertQuameNex_FaceTask("add_visitor", "访客机下发人脸", dev.DevIP, 0, string.Empty, 1, visitorName, card_Done, 0);
                bool isOnLine = false;
                // Tries the online check up to three times, 20 ms apart, before giving up.
                isOnLine = PublicMethod.IsOnline(dev.DevIP);
                if (!isOnLine)
                {
                    Thread.Sleep(20);
                    isOnLine = PublicMethod.IsOnline(dev.DevIP);
                }
                if (!isOnLine)
                {
                    Thread.Sleep(20);
                    isOnLine = PublicMethod.IsOnline(dev.DevIP);
                }
                if (isOnLine)
                {
                    // The device ID is the visitor ID plus 90000000, e.g. visitor 15 becomes
                    // "90000015"; the flag true and endTime bound the visitor's validity.
                    var res = LinuxFaceBll.Instance.AddPeople(dev.DevIP, dev.CommunicatePwd, (visitorID + 90000000).ToString(), card, visitorName, imageFile, "0", string.Empty, true, endTime);
                    if (res.IsSuccess)
                    {
                        // This overload takes an extra argument, 1, that the employee paths do not
                        // pass.
                        FaceDevListDal.Instance.UpdateQuameNex_FaceTask("1", "设备执行命令成功", 1, taskId.ToString());
                        return $"[{dev.DevName}]发送人脸成功\r\n";
                    }
                    else
                    {
                        FaceDevListDal.Instance.UpdateQuameNex_FaceTask("0", res.ErrorMessage, 1, taskId.ToString());
                        return $"[{dev.DevName}]发送人脸失败：{res.ErrorMessage}\r\n";
                    }
                }
                FaceDevListDal.Instance.UpdateQuameNex_FaceTask("0", "设备不在线", 1, taskId.ToString());
                return $"[{dev.DevName}]发送人脸失败：设备不在线\r\n";
            }
            catch (Exception e)
            {
                LogHelper.logger.Error(e);
                return $"[{dev.DevName}]发送人脸异常：{e.Message}\r\n";
            }
        }

        public static void SendAndriodFace_Visitor(Socket faceclient, string ftpName, int visitorId, string visitorName, string cardId, string FaceIP)
        {
            // The image path is only the file name, since DownLoadFace_Visitor uploaded the photo
            // to the FTP root.
            var imgPath = ftpName;

            Dictionary<string, object> comm = new Dictionary<string, object>();
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("action", "add_visitor");
            // Unlike the Linux path, the raw visitor ID is sent, without the 90000000 offset.
            dict.Add("user_id", visitorId.ToString());
            dict.Add("user_name", visitorName);
            dict.Add("user_card", cardId);
            dict.Add("img_path", imgPath);
            int msgId = FaceDevListDal.Instance.GetTaskID();
            comm.Add("cmd", "dispatch");
            comm.Add("data", dict);
            // The message ID is sent as text here, while the other commands send it as a number.
            comm.Add("msgid", msgId.ToString());
            string buff = JSONhelper.ObjToJson(comm);

            EndPoint point = new IPEndPoint(IPAddress.Parse(FaceIP), 22334);
            // The datagram goes out before the task row is inserted, so a reply arriving very fast
            // may find no task row in ResoveFaceMsg.
            faceclient.SendTo(Encoding.GetEncoding("GBK").GetBytes(buff), point);
            FaceDevListDal.Instance.InsertQuameNex_FaceTask("add_visitor", "访客机下发人脸", FaceIP, msgId, buff, 1, visitorName, cardId, 0);
            LogHelper.logger_Face.Info("发送消息：" + buff);
        }

        private static string GetVisitorPermId(TEmployeeModel visitor)
        {
            var enterPerm = string.Empty;
            // Type 0 with ID 0 means the permission is known only by name: the first detail group
            // with that exact name supplies its ID. No match leaves the result empty, and the
            // caller then stops.
            if (visitor.CompetenceGroupType == 0 && visitor.CompetenceGroupId == 0)
            {
                var mod = CompetenceGroupDBll.Instance.GetAllList().Where(t => t.CompetenceGroupDName == visitor.CompetenceGroupName).FirstOrDefault();
                if (mod != null)
                {
                    enterPerm = mod.CompetenceGroupDID.ToString();
                }
            }
            else
            {
                // Any other case uses the stored ID as it is, whichever group table its type
                // refers to.
                enterPerm = visitor.CompetenceGroupId.ToString();
            }
            return enterPerm;
        }

        /// <summary>
        /// Its argument is the sender IP of a final export reply, as raised from ResoveFaceMsg.
        /// </summary>
        public delegate void Delegate_UDP(object msg);

        public delegate void Delegate_FaceCapture();

        public delegate void Delegate_RcvMsg(string msg, string endPoint, NetworkStream stream);

        /// <summary>
        /// Receives the raw reply text and the sender IP of temperature and authentication replies.
        /// </summary>
        public delegate void Delegate_RcvMsg_Monitor(string msg, string endPoint);

        public delegate void Delegate_Wait(int msgId);

        #endregion
    }
}
