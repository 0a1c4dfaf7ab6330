using QuameNex.Common.Data;

namespace QuameNex.Model.Access683
{
    /// <summary>
    /// Maps to DReaderList. It shares DriveID with Device.
    /// </summary>
    [TableName("DReaderList")]
    public class Door
    {
        public int ReaderID { get; set; }
        public int DriveID { get; set; }
        public int EmpID { get; set; }
    }
}
