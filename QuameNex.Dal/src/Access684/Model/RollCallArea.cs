/*
 * Maps rows of the RollCallArea table to an integer ID and a name.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 点名区域
    /// </summary>
    [TableName("RollCallArea")]
    public class RollCallArea
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }
}
