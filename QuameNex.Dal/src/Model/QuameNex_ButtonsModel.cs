/*
 * A QuameNex_Buttons row: a KeyId with ButtonName and ButtonEName.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("QuameNex_Buttons")]
    public class QuameNex_ButtonsModel
    {
        public int KeyId { get; set; }
        public string ButtonName { get; set; }
        public string ButtonEName { get; set; }
    }
}
