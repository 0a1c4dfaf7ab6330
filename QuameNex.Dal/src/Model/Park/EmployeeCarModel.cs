/*
 * Links an EmpId to a car in a park, with CarType and Period. CarModel's constructor reads Id,
 * ParkId, CarNo, CarType and Period from it.
 */
using QuameNex.Common.Data;

namespace QuameNex.Model.Park
{
    [TableName("Park_EmployeeCar")]
    public class EmployeeCarModel
    {
        public int Id { get; set; }
        public int EmpId { get; set; }
        public string ParkId { get; set; }
        public string CarNo { get; set; }
        public int CarType { get; set; }
        public string Period { get; set; }
        public string Operator { get; set; }
        public string OperateTime { get; set; }
    }
}
