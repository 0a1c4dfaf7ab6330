/*
 * Department row model for tree selection. Each read of children asks Department_SelectDal for the
 * departments under this DptID. Non-admins get the overload that also takes their KeyId and
 * UserOperatorID, and admins get the unrestricted one.
 */
using QuameNex.Common.Data;
using QuameNex.Dal;
using System.Collections.Generic;
using System.ComponentModel;
namespace QuameNex.Model
{
    [TableName("Department")]
    [Description("部门管理")]
    public class Department_SelectModel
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
        public IEnumerable<Department_SelectModel> children
        {
            get
            {
                // Reads LoginUtil._user, so a logged-in user must be set before children is read.
                if (!LoginUtil._user.IsAdmin)
                {
                    return Department_SelectDal.Instance.GetChildren(LoginUtil._user.KeyId, LoginUtil._user.UserOperatorID, DptID);
                }
                else
                {
                    return Department_SelectDal.Instance.GetChildren(DptID);
                }
            }
        }
    }
}
