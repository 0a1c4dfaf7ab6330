/*
 * Row model for the Department table. children returns the departments whose DptParntID equals
 * this DptID, and each read of it loads every department through GetAll and filters in memory.
 */
using QuameNex.Common.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
namespace QuameNex.Model
{
    [TableName("Department")]
    [Description("部门管理")]
    public class Department_AllModel
    {
        [Description("DptID")]
        public int DptID { get; set; }

        [Description("DptParntID")]
        public int DptParntID { get; set; }

        [Description("DptParntNo")]
        public string DptParntNo { get; set; }

        [Description("DptParntName")]
        public string DptParntName { get; set; }

        [Description("DptNo")]
        public string DptNo { get; set; }

        [Description("DptName")]
        public string DptName { get; set; }

        [DbField(false)]
        public IEnumerable<Department_AllModel> children
        {
            get
            {
                return DataBaseCom._db.GetAll<Department_AllModel>().Where(d => d.DptParntID == DptID);
            }
        }
    }
}
