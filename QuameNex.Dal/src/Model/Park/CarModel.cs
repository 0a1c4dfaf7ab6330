/*
 * Carries car authorisation fields under snake_case names. The parameterless constructor leaves
 * them unset, and the second constructor fills them from an EmployeeCarModel.
 */
namespace QuameNex.Model.Park
{
    public class CarModel
    {
        public string begin_time { get; set; }
        public string end_time { get; set; }
        public string user_name { get; set; }
        public string user_no { get; set; }
        public string carnum { get; set; }
        public string tel { get; set; }
        public string address { get; set; }
        public int car_type { get; set; }
        public int opt_type { get; set; }
        public int car_state { get; set; }
        public string parkid { get; set; }
        public string authchannel { get; set; }
        public int inmodel { get; set; }

        public CarModel() { }

        /// <summary>员工车辆 -> 平台授权参数；optType 1添加 2变更 3删除</summary>
        public CarModel(EmployeeCarModel car, int optType, string userName, string authChannel)
        {
            begin_time = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // A null car throws NullReferenceException here, at the first read of car; end_time
            // copies Period unchanged.
            end_time = car.Period;
            user_name = userName;
            // user_no is the car Id offset by 20000000, so Id 15 gives "20000015".
            user_no = (20000000 + car.Id).ToString();
            carnum = car.CarNo;
            tel = string.Empty;
            address = string.Empty;
            car_type = car.CarType;
            opt_type = optType;
            parkid = car.ParkId;
            // This constructor never sets car_state or inmodel, so both stay 0. tel and address
            // are set to empty strings, not null.
            authchannel = authChannel;
        }
    }
}
