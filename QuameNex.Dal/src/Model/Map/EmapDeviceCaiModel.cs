/*
 * Stores an ID, a name, m_iNo_map, m_iType, and int m_iX and m_iY values for one EmapDeviceCai
 * row.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Map
{
    [TableName("EmapDeviceCai")]
    public class EmapDeviceCaiModel
    {
        public int ID { get; set; }
        public int m_iNo_map { get; set; }
        public string name { get; set; }
        public int m_iType { get; set; }
        public int m_iX { get; set; }
        public int m_iY { get; set; }
    }
}
