/*
 * Data access for cards, per-card access permissions and the card/finger/face/vein enable
 * switches. Every query goes through DataBaseCom._db, mostly with values bound from anonymous
 * objects. The strWhere and where parameters are instead appended as raw SQL after "where 1=1", so
 * callers pass fragments that begin with AND. Card numbers live in Cardlist and in the Employee
 * columns CardID to CardID4, and each GetCardIDByEmpID variant searches one of those columns.
 */
using System;
using System.Collections.Generic;
using QuameNex.Common;
using QuameNex.Common.Provider;
using QuameNex.Common.Data;
using QuameNex.Model;
using System.Data;


namespace QuameNex.Dal
{
    public class CardlistDal : BaseRepository<CardlistModel>
    {
        public static CardlistDal Instance { get { return SingletonProvider<CardlistDal>.Instance; } }

        /// <summary>
        /// Returns cards whose IsSend flag is 0; the filter is an AND fragment passed to GetWhere.
        /// </summary>
        public IEnumerable<CardlistModel> GetCardList()
        {
            return GetWhere(" AND IsSend=0");
        }

        public void UpdateIsTKSended(string cardNo, bool isTKSended)
        {
            // Matches on the CardID column; the flag is written as 1 or 0 into the SQL text, while
            // the card value is bound.
            int tksended = isTKSended ? 1 : 0;
            string strSql = String.Format(@"UPDATE Cardlist SET IsTKSended={0} WHERE CardID=@CardNo", tksended);
            DataBaseCom._db.ExecuteNonQuery(strSql, new { CardNo = cardNo });
        }

        /// <summary>
        /// 获取最大的数字卡序号，没有则为0
        /// </summary>
        public int GetMaxCardNo()
        {
            // ISNUMERIC keeps only numeric card numbers, and the CAST sorts them as numbers, so 10
            // ranks above 9 where a text sort would put 9 first.
            string sql = "SELECT TOP 1 CardNo FROM Cardlist WHERE ISNUMERIC(CardNo)=1 ORDER BY CAST(CardNo AS INT) DESC";
            return ConvertHelper.ToInt32(DataBaseCom._db.ExecuteScalar(sql), 0);
        }

        public IEnumerable<CardlistModel> GetCardList(int CardType)
        {
            // CardType is formatted into the SQL as an integer, so only unsent cards of that type
            // match.
            return GetWhere(string.Format(" AND IsSend=0 AND CardType={0}", CardType));
        }

        //根据CardID更新
        public int UpdateCardidById(string newCardId, string whereCardId)
        {
            // Both statements run as one batch, renaming the card in Cardlist and in
            // Employee.CardID together; the returned count comes from the single ExecuteNonQuery
            // covering both.
            string sql1 = "update Cardlist set CardID=@NewCardID where CardID=@CardID";
            string sql2 = ";update Employee set CardID=@NewCardID where CardID=@CardID";
            return DataBaseCom._db.ExecuteNonQuery(sql1 + sql2, new { NewCardID = newCardId,CardID= whereCardId });
        }
        //according to The IsSend and CardID to modify
        public int UpdateCardidById(string Cardid, int IsSend)
        {
            // Sets the IsSend flag and clears both LockDate and UnlockDate to empty text.
            string sql1 = "update Cardlist set IsSend=@IsSend,LockDate='',UnlockDate='' where CardID=@CardID";
            return DataBaseCom._db.ExecuteNonQuery(sql1, new { IsSend = IsSend, CardID = Cardid });
        }
        //according to The IsLoss,LockDate,UnlockDate and CardID to modify
        public int UpdateIsLossById(string Cardid, int IsLoss)
        {
            //1代表挂失 0代表不挂失
            string strdate = string.Empty;
            // IsLoss 1 stamps today's yyyy-MM-dd date into LockDate, and any other value stamps
            // UnlockDate. For example, IsLoss 0 produces "update Cardlist set
            // IsLoss=0,UnlockDate='<today>' where CardID=@CardID".
            if (IsLoss == 1)
            {
                strdate = string.Format(",LockDate='{0}'", DateTime.Now.ToString("yyyy-MM-dd"));
            }
            else
            {
                strdate = string.Format(",UnlockDate='{0}'", DateTime.Now.ToString("yyyy-MM-dd"));
            }

            string sql1 = string.Format("update Cardlist set IsLoss={0}{1} where CardID=@CardID",IsLoss,strdate);
            return DataBaseCom._db.ExecuteNonQuery(sql1, new { CardID = Cardid });
        }
        //设备挂失时修改卡镜中的挂失标记
        public int UpdateIsLossAllocateGrd(string Cardid,int IsLoss)
        {
            // Copies the loss flag into CardFlag of every AllocateGrd row that holds that card.
            string sql1 = "update AllocateGrd set CardFlag=@IsLoss where CardID=@CardID";
            return DataBaseCom._db.ExecuteNonQuery(sql1, new { IsLoss = IsLoss, CardID = Cardid });
        }

        /// <summary>
        /// 删除卡时执行 当1:M卡 掉卡的时候 赋1给卡标志
        /// </summary>
        /// <param name="Cardid"></param>
        /// <param name="EmpID"></param>
        /// <returns></returns>
        public int DeleteIsLossAllocateGrd(string Cardid, int EmpID)
        {
            //当1:M卡 掉卡的时候 赋1给卡标志         
            string sql1 = "update AllocateGrd set CardFlag=1,CardOld=@CardID where EmpID=@EmpID";
            // Touches every AllocateGrd row of the employee, not only one card: CardFlag becomes 1
            // and CardOld keeps the card number.
            return DataBaseCom._db.ExecuteNonQuery(sql1, new { CardID = Cardid, EmpID = EmpID });
        }

        /// <summary>

        /// 删除卡时执行，查询该卡的卡状态

        /// </summary>

        /// <param name="Cardid"></param>
        /// <returns></returns>
        public int DeleteIsLossAllocateGrd(string Cardid)
        {
            string sql1 = "select * from AllocateGrd where CardID=@CardID";
            DataTable dt = DataBaseCom._db.ExecuteDataTable(sql1, new { CardID = Cardid });
            // Returns CardFlag of the first matching row; -1 is returned when no row matches and
            // is also the conversion fallback.
            return dt.Rows.Count > 0 ? ConvertHelper.ToInt32(dt.Rows[0]["CardFlag"], -1) : -1;
        }

        //Dll业务层函数部分
        /// <summary>
        /// 根据人员编号查看他所在权限组的中央控制器编号 
        /// 并把中央控制器编号获取 查询中央控制器对应的所有的中央控制器分组名
        /// </summary>
        /// <param name="CardID"></param>
        /// <returns></returns>
        public DataTable GetCtrlIDByEmpID(string CardID)
        {
            // Takes a card number despite the method name: it joins the card's AllocateGrd rows to
            // DGDetail by dgmID and returns each controller id once.
            string sql = @"select distinct DGDetail.CtrlID from AllocateGrd
                            inner join DGDetail on AllocateGrd.dgmID=DGDetail.dgmID
                            where AllocateGrd.CardID=@CardID";
            return DataBaseCom._db.ExecuteDataTable(sql, new { CardID = CardID });
        }
        /// <summary>
        /// 对应权限组下的设备
        /// </summary>
        /// <param name="CompetenceGroupID"></param>
        /// <returns></returns>
        public DataTable GetDeviceCompetenceListTo(int CompetenceGroupID)
        {
            // Returns each device id once for the given permission group.
            string sql = @"select distinct DeviceID from CompetenceListD where CompetenceGroupDID=@CompetenceGroupID";
            return DataBaseCom._db.ExecuteDataTable(sql
                , new { CompetenceGroupID = CompetenceGroupID });
        }
        /// <summary>
        /// 根据单卡单权限查看设备
        /// </summary>
        /// <param name="CardNo"></param>
        /// <returns></returns>
        public DataTable GetEmpCompetenceBy(string CardNo)
        {
            // Aliases the columns to CardID, Passwd and PermID and returns one row per permission
            // group, in ascending group order.
            string sql = @"select CardNo as CardID,PassWord as Passwd,DuressPwd,UserState,
                            ValidTimes,ValidPeriodEnd,CompetenceListD.CompetenceGroupDID as PermID
                            from EmpCompetenceList
                            inner join CompetenceListD on EmpCompetenceList.CompetenceGroupDID=CompetenceListD.CompetenceGroupDID
                            where CardNo=@CardNo
                            order by CompetenceListD.CompetenceGroupDID asc";
            return DataBaseCom._db.ExecuteDataTable(sql
                , new { CardNo = CardNo });
        }

        /// <summary>
        /// 根据卡号查询访客权限
        /// </summary>
        /// <param name="CardNo"></param>
        /// <returns></returns>
        public DataTable GetVisitorCompetenceBy(string CardNo)
        {
            // Same shape as GetEmpCompetenceBy, but read from VisitorCompetenceList and without
            // DuressPwd.
            string sql = @"select CardNo as CardID,PassWord as Passwd,UserState,
                            ValidTimes,ValidPeriodEnd,CompetenceListD.CompetenceGroupDID as PermID
                            from VisitorCompetenceList
                            inner join CompetenceListD on VisitorCompetenceList.CompetenceGroupDID=CompetenceListD.CompetenceGroupDID
                            where CardNo=@CardNo
                            order by CompetenceListD.CompetenceGroupDID asc";
            return DataBaseCom._db.ExecuteDataTable(sql
                , new { CardNo = CardNo });
        }
        /// <summary>
        /// 根据单卡单权限查看设备
        /// </summary>
        /// <param name="CardNo"></param>
        /// <returns></returns>
        public DataTable GetEmpCompetenceByToPermID(string CardNo)
        {
            // DISTINCT and GROUP BY both reduce the result to one PermID row per group the card
            // holds.
            string sql = @"select distinct CompetenceListD.CompetenceGroupDID as PermID
                            from EmpCompetenceList
                            inner join CompetenceListD on EmpCompetenceList.CompetenceGroupDID=CompetenceListD.CompetenceGroupDID
                            where CardNo=@CardNo
                            group by CompetenceListD.CompetenceGroupDID";
            return DataBaseCom._db.ExecuteDataTable(sql
                , new { CardNo = CardNo });
        }
        /// <summary>
        /// 更新对应人员单卡单权限的状态
        /// </summary>
        /// <param name="CardID"></param>
        /// <param name="UserState"></param>
        /// <returns></returns>
        public int UpdateEmpCompetenceBy(string CardID, int UserState)
        {
            // Sets UserState on every EmpCompetenceList row of the card, whatever its group.
            string sql = @"update EmpCompetenceList set UserState=@UserState where CardNo=@CardID";
            return DataBaseCom._db.ExecuteNonQuery(sql
                , new { CardID = CardID, UserState = UserState });
        }
        /// <summary>
        /// 访客删除
        /// </summary>
        /// <param name="CardID"></param>
        /// <param name="EmpID"></param>
        /// <returns></returns>
        public int DeleteVisitorCompetenceBy(string CardID, int EmpID)
        {
            // Deletes only rows that match both the employee and the card number.
            string sql = "delete VisitorCompetenceList where EmployeeID=@EmployeeID and CardNo=@CardID";
            return DataBaseCom._db.ExecuteNonQuery(sql
                , new { CardID = CardID, EmployeeID = EmpID });
        }

        /// <summary>
        /// 查询设备对应的设备序列号
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public DataTable GetDeviceSerialNumberBy(int DeviceID)
        {
            string sql=@"select DeviceSerialNumber from DeviceList where DeviceID=@DeviceID";
            return DataBaseCom._db.ExecuteDataTable(sql
                ,new { DeviceID = DeviceID });
        }

        /// <summary>
        /// 判断卡号是否存在 不存在返回0
        /// </summary>
        /// <param name="CardID"></param>
        /// <returns></returns>
        public int GetCardIDByEmpID(string CardID)
        {
            // Returns the EmpID of the first row whose CardID equals the value, or 0 when none
            // does; the three variants below repeat this for CardID2, CardID3 and CardID4.
            int EmpId = 0;
            string sql = "select EmpID from Employee where CardID=@CardID";
            DataTable dt=DataBaseCom._db.ExecuteDataTable(sql, new { CardID = CardID });
            if (dt.Rows.Count>0)
            {
                EmpId = Convert.ToInt32(dt.Rows[0][0]);
            }
            return EmpId;
        }
        /// <summary>
        /// 判断卡2号是否存在 不存在返回0
        /// </summary>
        /// <param name="CardID2"></param>
        /// <returns></returns>
        public int GetCardIDByEmpID2(string CardID2)
        {
            int EmpId = 0;
            string sql = "select EmpID from Employee where CardID2=@CardID2";
            DataTable dt = DataBaseCom._db.ExecuteDataTable(sql, new { CardID2 = CardID2 });
            if (dt.Rows.Count > 0)
            {
                EmpId = Convert.ToInt32(dt.Rows[0][0]);
            }
            return EmpId;
        }
        /// <summary>
        /// 判断卡3号是否存在 不存在返回0
        /// </summary>
        /// <param name="CardID3"></param>
        /// <returns></returns>
        public int GetCardIDByEmpID3(string CardID3)
        {
            int EmpId = 0;
            string sql = "select EmpID from Employee where CardID3=@CardID3";
            DataTable dt = DataBaseCom._db.ExecuteDataTable(sql, new { CardID3 = CardID3 });
            if (dt.Rows.Count > 0)
            {
                EmpId = Convert.ToInt32(dt.Rows[0][0]);
            }
            return EmpId;

        }
        /// <summary>
        /// 判断卡4号是否存在 不存在返回0
        /// </summary>
        /// <param name="CardID4"></param>
        /// <returns></returns>
        public int GetCardIDByEmpID4(string CardID4)
        {
            int EmpId = 0;
            string sql = "select EmpID from Employee where CardID4=@CardID4";
            DataTable dt = DataBaseCom._db.ExecuteDataTable(sql, new { CardID4 = CardID4 });
            if (dt.Rows.Count > 0)
            {
                EmpId = Convert.ToInt32(dt.Rows[0][0]);
            }
            return EmpId;
        }
        //推送给读卡器进出记录卡号的读取
        public DataTable GetReaderCard(string where)
        {
            // The where text is appended directly after "where 1=1", so it must start with a space
            // and AND; each CardID comes back once.
            string sql = @"select distinct DeviceRecordS.CardID from DeviceRecordS
                            inner join DeviceList on DeviceRecordS.DeviceSerialNumber=DeviceList.DeviceSerialNumber where 1=1" + where;
            return DataBaseCom._db.ExecuteDataTable(sql);
        }

        public int UpdateIdCode(string newCardId, string empId)
        {
            // Only Employee.CardID changes; Cardlist is left as it is.
            string sql = "update Employee set CardID=@NewCardID where EmpID=@EmpID";
            return DataBaseCom._db.ExecuteNonQuery(sql, new { NewCardID = newCardId, EmpID = empId });
        }

        /// <summary>
        /// 设置门禁权限
        /// </summary>
        /// <param name="strWhere"></param>
        /// <param name="ISAccess"></param>
        /// <returns></returns>
        public int UpdateISAccessById(string strWhere, int ISAccess)
        {
            // strWhere is appended after "where 1=1 ", so an empty string updates ISAccess on
            // every Cardlist row.
            string sql = "update Cardlist set ISAccess=@ISAccess where 1=1 " + strWhere;
            return DataBaseCom._db.ExecuteNonQuery(sql, new { ISAccess = ISAccess });
        }
        /// <summary>
        /// 获取模式授权启用状态
        /// </summary>
        /// <returns></returns>
        public CardEnableStatus GetEnableStatus()
        {
            CardEnableStatus m = new CardEnableStatus();
            // A SELECT without FROM yields exactly one row. Each subquery returns its Code when
            // that Code's entry has Status 1, and NULL otherwise.
            string sql = @"SELECT (select Code From Sys_Dics where CategoryId=15 and Code=0 and Status=1) as IsCard,
                            (select Code From Sys_Dics where CategoryId = 15 and Code = 1 and Status = 1) as IsFinger,
                            (select Code From Sys_Dics where CategoryId = 15 and Code = 2 and Status = 1) as IsFace,
                            (select Code From Sys_Dics where CategoryId = 15 and Code = 3 and Status = 1) as IsVein";
            DataRow dt = DataBaseCom._db.ExecuteDataRow(sql, new { });
            // A NULL column turns into empty text, so a switch is on only when the column holds
            // its own code. With Code 2 active, IsFace holds 2 and IsCardID3 is true.
            m.IsCardID1 = dt["IsCard"].ToString()=="0";
            m.IsCardID2 = dt["IsFinger"].ToString() == "1";
            m.IsCardID3 = dt["IsFace"].ToString() == "2";
            m.IsCardID4 = dt["IsVein"].ToString() == "3";
            return m;
        }
    }
}
