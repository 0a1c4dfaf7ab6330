/*
 * Holds advertising content for one LCDDevID: a HasAdv flag, an UpdateTime, four text slots and
 * three file slots.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Park
{
    [TableName("Park_LCDAdv")]
    public class LCDAdModel
    {
        public int LCDDevID { get; set; }
        public bool HasAdv { get; set; }
        public string UpdateTime { get; set; }
        /// <summary>
        /// The slot counts are fixed at four text fields and three file fields; any slot left unset
        /// stays null.
        /// </summary>
        public string Text1 { get; set; }
        public string Text2 { get; set; }
        public string Text3 { get; set; }
        public string Text4 { get; set; }
        public string File1 { get; set; }
        public string File2 { get; set; }
        public string File3 { get; set; }
    }
}
