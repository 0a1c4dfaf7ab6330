namespace QuameNex.Access684.Model
{
    /// <summary>
    /// 权限来源：员工(权限组)或人员(个人权限)，对应 EmpCompetenceList.Category
    /// </summary>
    public enum RecordFromEnum
    {
        员工 = 0,
        人员 = 1
    }
}
