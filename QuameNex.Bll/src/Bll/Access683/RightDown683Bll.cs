/*
 * Inserts RightDown683 rows for an employee through the shared accessor. Each row starts with
 * Status 0 and the local creation time stored as text. The second overload also records the card
 * ID and the employee number.
 */
using QuameNex.Model.Access683;
using QuameNex.Common.Provider;
namespace QuameNex.Bll.Access683
{
    public class RightDown683Bll
    {
        public static RightDown683Bll Instance
        {
            get
            {
                return SingletonProvider<RightDown683Bll>.Instance;
            }
        }
        #region 683卡片下放
        public int AddRightDown683(int empID)
        {
            RightDown683Model model = new RightDown683Model();
            model.EmpID = empID;
            model.Status = 0;
            // The format is a zero-padded 24-hour local time string that is always 19 characters
            // long.
            model.CreateTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return DataBaseCom._db.InsertNoIdentity(model);
        }

        /// <summary>
        /// Unlike the one-argument overload, this one fills CardID and EmpNo, storing both exactly
        /// as given.
        /// </summary>
        public int AddRightDown683(int empID, string cardID,string empNo)
        {
            RightDown683Model model = new RightDown683Model();
            model.EmpID = empID;
            model.Status = 0;
            model.EmpNo = empNo;
            model.CardID = cardID;
            model.CreateTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return DataBaseCom._db.InsertNoIdentity(model);
        }
        #endregion
    }
}
