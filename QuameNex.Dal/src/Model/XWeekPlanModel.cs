/*
 * Row class for table XWeekPlan: an ID, a PlanName and seven integer columns, W0 through W6, one
 * property per column.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model
{
    [TableName("XWeekPlan")]
    public class XWeekPlanModel
    {
        public int ID { get; set; }
        public string PlanName { get; set; }
        public int W0 { get; set; }
        public int W1 { get; set; }
        public int W2 { get; set; }
        public int W3 { get; set; }
        public int W4 { get; set; }
        public int W5 { get; set; }
        public int W6 { get; set; }
    }
}
