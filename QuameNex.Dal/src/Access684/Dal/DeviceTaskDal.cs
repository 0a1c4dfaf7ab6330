/*
 * Sets a task to status 4 with its set time, and queues a video play request by inserting a row
 * into VideoTasks.
 */
namespace QuameNex.Access684.Dal
{
    using QuameNex.Access684.Model;
    using QuameNex.Common.Data;
    using QuameNex.Common.Provider;

    public class DeviceTaskDal : BaseRepository<DeviceTaskModel>
    {
        #region 单例实体
        public static DeviceTaskDal Instance { get { return SingletonProvider<DeviceTaskDal>.Instance; } }
        #endregion

        public int UpdateTaskBy(int TaskID, string TaskSetTime)
        { 
            // Status 4 is written whatever the current status is; no row changes when no task has
            // this ID.
            string strSql = @"update DeviceTask set TaskStatus=4,TaskSetTime=@TaskSetTime where TaskID=@TaskID";
            return _db.ExecuteNonQuery(strSql, new { TaskID = TaskID, TaskSetTime = TaskSetTime });
        }

        #region  直接播放视频调用
        /// <summary>
        /// 调用直接播放视频
        /// </summary>
        /// <param name="SortNo"></param>
        /// <param name="DeviceRecNo"></param>
        /// <returns></returns>
        public int InsertVideoTask(int SortNo, int DeviceRecNo)
        {
            // The insert names no columns, so VideoTasks must have exactly these two columns in
            // this order, SortNo first.
            string strSql = $@"insert into VideoTasks values(@SortNo,@DeviceRecNo)";
            return _db.ExecuteNonQuery(strSql, new { SortNo = SortNo, DeviceRecNo = DeviceRecNo });
        }
        #endregion
    }
}
