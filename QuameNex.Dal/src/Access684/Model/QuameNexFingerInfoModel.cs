/*
 * Per-device fingerprint row of QuameNex_FingerInfo holding ten code slots, five per hand, each
 * paired by name with an integer IsForce value. SqlServerDatabase fills and writes it by matching
 * property names to columns.
 */
using QuameNex.Common.Data;

namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 指纹用户
    /// </summary>
    [TableName("QuameNex_FingerInfo")]
    public class QuameNexFingerInfoModel
    {
        /// <summary>
        /// BaseRepository keys Get, Delete, Update and Insert on the first property DbProperties
        /// yields; in declaration order that is UserID, so a UserID of 0 makes Insert use an
        /// identity insert.
        /// </summary>
        public int UserID { get; set; }
        public int EmpID { get; set; }
        public int DevID { get; set; }
        // An unset code is written and read as "" (an empty slot), as SendLinuxFingers expects.
        public string LeftCode1 { get; set; } = "";
        public string LeftCode2 { get; set; } = "";
        public string LeftCode3 { get; set; } = "";
        public string LeftCode4 { get; set; } = "";
        public string LeftCode5 { get; set; } = "";
        public string RightCode1 { get; set; } = "";
        public string RightCode2 { get; set; } = "";
        public string RightCode3 { get; set; } = "";
        public string RightCode4 { get; set; } = "";
        public string RightCode5 { get; set; } = "";
        /// <summary>
        /// Stored as int rather than bool, so ChangeType converts the column value with
        /// Convert.ChangeType; each flag pairs with the code slot of the same hand and number.
        /// </summary>
        public int Left1IsForce { get; set; }
        public int Left2IsForce { get; set; }
        public int Left3IsForce { get; set; }
        public int Left4IsForce { get; set; }
        public int Left5IsForce { get; set; }
        public int Right1IsForce { get; set; }
        public int Right2IsForce { get; set; }
        public int Right3IsForce { get; set; }
        public int Right4IsForce { get; set; }
        public int Right5IsForce { get; set; }
    }
}
