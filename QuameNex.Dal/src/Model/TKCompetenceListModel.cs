/*
 * Holds settings for each group and device in TKCompetenceList: DeviceName, three mode strings,
 * UsedTimes, AvailableFloor text and an EndValidity date.
 */
using QuameNex.Common.Data;
using System;

namespace QuameNex.Model
{
    [TableName("TKCompetenceList")]
    public class TKCompetenceListModel
    {
        public int CompetenceListID { get; set; }
        public int CompetenceGroupID { get; set; }
        public int DeviceID { get; set; }
        public string DeviceName { get; set; }
        public string ElevatorMode { get; set; }
        public string FloorMode { get; set; }
        public string BalanceMode { get; set; }
        public int UsedTimes { get; set; }
        public string AvailableFloor { get; set; }
        /// <summary>
        /// EndValidity is a non-nullable DateTime, so when unset it holds DateTime.MinValue.
        /// </summary>
        public DateTime EndValidity { get; set; }
    }
}
