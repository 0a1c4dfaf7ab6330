/*
 * Describes one FaceEmpImageTask row: the employee id and type, the source device IP, an int
 * status with a remark, and a RunTime.
 */
using QuameNex.Common.Data;
using System;

namespace QuameNex.Model.Face
{
    /// <summary>
    /// 人脸照片同步任务
    /// </summary>
    [TableName("FaceEmpImageTask")]
    public class FaceImageTask
    {
        public int TaskID { get; set; }
        public int Empid { get; set; }
        public int EmpType { get; set; }
        public string SourceFaceIP { get; set; }
        public int TaskStatus { get; set; }
        public string TaskRemark { get; set; }
        /// <summary>
        /// RunTime is a non-nullable DateTime, so an unset instance holds DateTime.MinValue.
        /// </summary>
        public DateTime RunTime { get; set; }
    }
}
