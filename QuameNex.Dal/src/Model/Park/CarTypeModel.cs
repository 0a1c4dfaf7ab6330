/*
 * Maps an int CarType to its TypeName in Park_CarType.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Park
{
    [TableName("Park_CarType")]
    public class CarTypeModel
    {
        public int CarType { get; set; }
        public string TypeName { get; set; }
    }
}
