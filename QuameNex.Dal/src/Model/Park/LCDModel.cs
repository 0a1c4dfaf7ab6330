/*
 * Describes one Park_LCDDev device: name, IP and port, mask, MAC, version, ChannelId, location,
 * city, weather URL and creation time.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Park
{
    [TableName("Park_LCDDev")]
    public class LCDModel
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string IP { get; set; }
        /// <summary>
        /// Port is an int, while IP, NetMask and MAC are strings.
        /// </summary>
        public int Port { get; set; }
        public string NetMask { get; set; }
        public string MAC { get; set; }
        public string DevVer { get; set; }
        public string ChannelId { get; set; }
        public string Location { get; set; }
        public string City { get; set; }
        public string WeatherUrl { get; set; }
        public string CreateTime { get; set; }
    }
}
