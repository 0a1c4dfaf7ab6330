/*
 * Pairs a FaceIP with an EmpID in LinuxFaceDeleteTask, with string fields for the last delete time
 * and the last error.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Face
{
    [TableName("LinuxFaceDeleteTask")]
    public class LinuxFaceDeleteTaskModel
    {
        public int Id { get; set; }
        public string FaceIP { get; set; }
        public int EmpID { get; set; }
        public string LastDeleteTime { get; set; }
        public string LastError { get; set; }
    }
}
