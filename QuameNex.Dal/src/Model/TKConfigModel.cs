/*
 * Stores configuration as ConfigName and ConfigValue string pairs keyed by ID.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("TKConfig")]
    public class TKConfigModel
    {
        public int ID { get; set; }
        public string ConfigName { get; set; }
        public string ConfigValue { get; set; }
    }
}
