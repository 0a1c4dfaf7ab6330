/*
 * Tracks face-device tasks in QuameNex_FaceTask and the device replies to them in
 * QuameNex_FaceRecMsg. A task is inserted with status 0 and later updated with its status, result,
 * run count and timestamps. Replies are inserted, or upserted per TaskID and EmpID. The two
 * GetDown methods sort a task's replies by their text: exact acknowledgements are excluded,
 * replies containing ok or success count as done, and the rest are returned as failures.
 */
using System;
using QuameNex.Common.Data;
using QuameNex.Common.Provider;
using QuameNex.Model;
using System.Data;

namespace QuameNex.Dal
{
    public class FaceDevListDal : BaseRepository<FaceDevListModel>
    {
        public static FaceDevListDal Instance { get { return SingletonProvider<FaceDevListDal>.Instance; } }

        public int InsertQuameNex_FaceTask(string TaskCommand, string TaskName, string  FaceIP, int MsgID, 
            string TaskContents, int RunCount, string EmpName, string CardID, int EmpID = 0)
        {
            // SELECT @@IDENTITY in the same batch returns the new TaskID through ExecuteScalar,
            // and a DBNull result gives 0. FacePort is fixed at 22334 and TaskStatus starts at 0.
            string sql = "insert into QuameNex_FaceTask(TaskCommand,TaskName,FaceIP,FacePort,MsgID,TaskStatus,TaskSetTime,TaskContents,RunCount,EmpName,CardID,EmpID) values (@TaskCommand,@TaskName,@FaceIP,@FacePort,@MsgID,@TaskStatus,@TaskSetTime,@TaskContents,@RunCount,@EmpName,@CardID,@EmpID) SELECT @@IDENTITY";

            object obj = DataBaseCom._db.ExecuteScalar(sql, new { TaskCommand = TaskCommand, TaskName = 
                TaskName, FaceIP = FaceIP,
                FacePort = 22334, MsgID = MsgID, TaskStatus = 0, 
                TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), TaskContents = TaskContents, 
                RunCount = RunCount,EmpName=EmpName,CardID=CardID,EmpID=EmpID });
            if (obj != DBNull.Value)
            {
                return Convert.ToInt32(obj);
            }
        
            return 0;
        }

        public int UpdateQuameNex_FaceTask(string TaskStatus, string TaskResult,string TaskID)
        {
            // Stamps RunTime with the current time, as yyyy-MM-dd HH:mm:ss text, along with the
            // status and result.
            string sql = string.Format(@"update QuameNex_FaceTask set TaskStatus = @TaskStatus,TaskResult=@TaskResult,RunTime=@RunTime where TaskID = @TaskID");

            return DataBaseCom._db.ExecuteNonQuery(sql, new { TaskStatus = TaskStatus, TaskResult = TaskResult, RunTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), TaskID = TaskID });
        }

        public int UpdateQuameNex_FaceTask(string TaskStatus, string TaskResult, int RunCount,string TaskID)
        {
            string sql = string.Format(@"update QuameNex_FaceTask set TaskStatus = @TaskStatus,TaskResult=@TaskResult,RunTime=@RunTime,RunCount=@RunCount where TaskID = @TaskID");

            return DataBaseCom._db.ExecuteNonQuery(sql, new { TaskStatus = TaskStatus, TaskResult = TaskResult, 
                RunTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),RunCount= RunCount, TaskID = TaskID });
        }

        public int UpdateFaceTask(int RunCount, string TaskID)
        {
            // Also resets TaskSetTime to now whenever the run count is written.
            string sql = string.Format(@"update QuameNex_FaceTask set RunCount = @RunCount,TaskSetTime=@TaskSetTime where TaskID = @TaskID");

            return DataBaseCom._db.ExecuteNonQuery(sql, new { RunCount = RunCount,TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), TaskID = TaskID });
        }
        
        public int GetTaskID()
        {
            int taskID = 0;

            // Returns the highest taskid plus one, or 1 for an empty table; for example, 41 gives
            // 42. It only reads and writes nothing.
            string sql = "select top 1 taskid from QuameNex_FaceTask order by taskid desc";

            DataTable dt = DataBaseCom._db.ExecuteDataTable(sql);

            if (dt.Rows.Count > 0)
            {
                taskID = Convert.ToInt32(dt.Rows[0][0])+1;
            }
            else
            {
                taskID = 1;
            }

            return taskID;
        }

        public DataTable GetFaceTaskByID(object taskID)
        {
            string sql = @"select * from QuameNex_FaceTask where taskID = @taskID";

            return DataBaseCom._db.ExecuteDataTable(sql, new { taskID = taskID });
        }
        /// <summary>
        /// Finds the task rows recorded for one employee and message id.
        /// </summary>
        public DataTable GetFaceTaskByIDs(object EmpID,object MsgID)
        {
            string sql = @"select * from QuameNex_FaceTask where EmpID = @EmpID and MsgID=@MsgID";

            return DataBaseCom._db.ExecuteDataTable(sql, new { EmpID = EmpID ,MsgID=MsgID});
        }
        public int InsertQuameNex_FaceRecMsg(string TaskID, string RecMsg, string RecTime)
        {
             // Short form: EmpID 0, IsSuccess 0 and an empty ErrorMessage, always inserting a new
             // row.
             string sql = @"insert into QuameNex_FaceRecMsg(TaskID,RecMsg,RecTime,EmpID,IsSuccess,ErrorMessage) values (@TaskID,@RecMsg,@RecTime,@EmpID,@IsSuccess,@ErrorMessage)";

            return DataBaseCom._db.ExecuteNonQuery(sql, new { TaskID = TaskID, RecMsg = RecMsg, RecTime = RecTime
                , EmpID = 0, IsSuccess = 0, ErrorMessage = string.Empty });
        }

        public int InsertQuameNex_FaceRecMsg(string TaskID, string RecMsg, string RecTime,int empId,bool isSuccess,string errorMessage)
        {
            // When EmpID is above 0 and a row exists for the same TaskID and EmpID, that row is
            // updated. EmpID 0, or no match, inserts a new row.
            string sql = @"IF @EmpID>0 AND EXISTS(SELECT 1 FROM QuameNex_FaceRecMsg WHERE TaskID=@TaskID AND EmpID=@EmpID)
	UPDATE QuameNex_FaceRecMsg SET RecMsg=@RecMsg,RecTime=@RecTime,IsSuccess=@IsSuccess,ErrorMessage=@ErrorMessage WHERE TaskID=@TaskID AND EmpID=@EmpID
ELSE insert into QuameNex_FaceRecMsg(TaskID,RecMsg,RecTime,EmpID,IsSuccess,ErrorMessage) values (@TaskID,@RecMsg,@RecTime,@EmpID,@IsSuccess,@ErrorMessage)";

            return DataBaseCom._db.ExecuteNonQuery(sql, new
            {
                TaskID = TaskID,
                RecMsg = RecMsg,
                RecTime = RecTime,
                EmpID = empId,
                IsSuccess = isSuccess,
                ErrorMessage = errorMessage
            });
        }


        public int GetDownOKCountByTaskID(int taskid)
        {
            int count = 0;
            // Builds the two acknowledgement texts for this task; for task 7 the first is
            // {"cmd":"reply","data":"ok","msgid":7}. Messages equal to either text are excluded.
            string okstr = "{\"cmd\":\"reply\",\"data\":\"ok\",\"msgid\":" + taskid + "}";
            string okstrNew = "{\"cmd\":\"reply\",\"data\":{\"action\":\"import_employee\",\"ret\":\"ok\"},\"msgid\":" + taskid + "}";
            // Counts the remaining messages that contain ok or success anywhere; COUNT always
            // returns one row.
            string sql = "select COUNT(1) from QuameNex_FaceRecMsg where taskID = " + taskid + "and recmsg!='" + okstr + "'and recmsg!='" + okstrNew + "'" + " and (charindex('ok',RecMsg)>0 or charindex('success',RecMsg)>0 )";

            DataTable dt = DataBaseCom._db.ExecuteDataTable(sql);

            if (dt.Rows.Count > 0)
            {
                count = Convert.ToInt32(dt.Rows[0][0]);
            }
            return count;
        }

        public DataTable GetDownFailCountByTaskID(int taskid)
        {
            string okstr = "{\"cmd\":\"reply\",\"data\":\"ok\",\"msgid\":" + taskid + "}";
            string okstrNew = "{\"cmd\":\"reply\",\"data\":{\"action\":\"import_employee\",\"ret\":\"ok\"},\"msgid\":" + taskid + "}";
            // Keeps the same acknowledgement exclusions as GetDownOKCountByTaskID, but selects
            // messages containing neither ok nor success and returns the rows themselves, not a
            // count.
            string sql = "select * from QuameNex_FaceRecMsg where taskID = " + taskid + "and recmsg!='" 
                + okstr + "'and recmsg!='" + okstrNew + "'" + " and charindex('ok',RecMsg)=0  and charindex('success',RecMsg)=0";

            return DataBaseCom._db.ExecuteDataTable(sql);
        }
    }
}
