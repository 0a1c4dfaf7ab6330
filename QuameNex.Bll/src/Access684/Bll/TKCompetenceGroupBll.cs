/*
 * Manages elevator-control permission groups and the links between groups and card numbers,
 * returning each add, update and delete outcome as a serialized JsonMessage. Before a group is
 * added or renamed, the name is checked against all stored groups. A delete is refused while any
 * card-list row still points at the group. Inside a transaction, a delete removes the group and
 * then its competence list. Card-to-group links are written and deleted with raw SQL through
 * DataBaseCom._db and read back as a map from group ID to card numbers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Transactions;
using QuameNex.Common;
using QuameNex.Common.Provider;
using QuameNex.Model;
using System.Linq;
using QuameNex.Dal;

namespace QuameNex.Access684.Bll
{
    /// <summary>
    /// 梯控权限组
    /// </summary>
    public class TKCompetenceGroupBll
    {
        /// <summary>
        /// Callers reach the class through this shared instance from SingletonProvider rather than
        /// by constructing it.
        /// </summary>
        public static TKCompetenceGroupBll Instance
        {
            get { return SingletonProvider<TKCompetenceGroupBll>.Instance; }
        }

        /// <summary>
        /// 获取所有梯控权限组
        /// </summary>
        /// <returns></returns>
        public IEnumerable<TKCompetenceGroupModel> GetAll()
        {
            return TKCompetenceGroupDal.Instance.GetAll();
        }

        /// <summary>
        /// 判断权限组是否已存在
        /// </summary>
        /// <param name="CompetenceGroupName">权限组名称</param>
        /// <param name="CompetenceGroupID">权限组ID</param>
        /// <returns></returns>
        public bool HasComGroupBy(string CompetenceGroupName, int CompetenceGroupID = 0)
        {

            // Loads every group and compares names in memory with exact, case-sensitive equality.
            // Excluding the row with the given ID lets an update keep its own name, for example
            // renaming group 5 to its current name finds no conflict. With the default of 0, any
            // same-named group whose ID isn't 0 counts.
            return
                TKCompetenceGroupDal.Instance.GetAll().ToList().Any(
                    n => (n.CompetenceGroupName == CompetenceGroupName && n.CompetenceGroupID != CompetenceGroupID));
        }

        /// <summary>
        /// 判断梯控权限组是否已使用
        /// </summary>
        /// <param name="CompetenceGroupID">权限组ID</param>
        /// <returns></returns>
        public bool HasGroupBy(int CompetenceGroupID)
        {
            // A group is in use when any card-list row carries its ID. The whole card list is
            // loaded to check this.
            return TKCardListDal.Instance.GetAll().ToList().Exists(n => n.CompetenceGroupID == CompetenceGroupID);
        }

        /// <summary>
        /// 添加梯控权限组
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string AddGroup(TKCompetenceGroupModel model)
        {
            int ret = 0;
            string message = "AddFailed";
            // No ID is passed, so any existing group with this name blocks the insert.
            if (HasComGroupBy(model.CompetenceGroupName))
                message = "梯控权限组名称已存在";
            else
            {
                // The value returned by the insert becomes both the success test and the Data
                // field. A result of 0 or less keeps the "AddFailed" message.
                ret = TKCompetenceGroupDal.Instance.InsertIdentityBy(model, "competencegroupid");
                if (ret > 0)
                {
                    message = "添加成功";
                }
            }
            return new JsonMessage() { Data = ret.ToString(), Message = message, Success = ret > 0 }.ToString();
        }
        /// <summary>
        /// 更新梯控权限组
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string UpdateGroup(TKCompetenceGroupModel model)
        {
            int ret = 0;
            string message = "UpdateFailed";
            // Passes the group's own ID so that the group itself is not reported as a duplicate.
            if (HasComGroupBy(model.CompetenceGroupName, model.CompetenceGroupID))
                message = "权限组名称已存在";
            else
            {
                TKCompetenceGroupDal.Instance.Get(model.CompetenceGroupID.ToString(), "CompetenceGroupID");
                ret = TKCompetenceGroupDal.Instance.Update(model, "competencegroupid", model.CompetenceGroupID.ToString());
                if (ret > 0)
                {
                    message = "UpdateSuccess";
                }
            }
            return new JsonMessage() { Data = ret.ToString(), Message = message, Success = ret > 0 }.ToString();
        }

        /// <summary>
        /// 删除梯控权限组
        /// </summary>
        /// <param name="CompetenceGroupID">权限组ID</param>
        /// <returns></returns>
        public string DeleteGroup(int CompetenceGroupID)
        {
            int ret = 0;
            string message = "DeleteFailed";
            if (HasGroupBy(CompetenceGroupID))
                message = "梯控权限组已经使用";
            else
            {
                // The group delete and the competence-list delete share this scope, so both commit
                // together or neither does.
                using (var tran = new TransactionScope())
                {
                    try
                    {
                        TKCompetenceGroupDal.Instance.Get(CompetenceGroupID.ToString(), "CompetenceGroupID");
                        ret = TKCompetenceGroupDal.Instance.Delete(CompetenceGroupID, "competencegroupid");
                        if (ret > 0)
                        {
                            //删除权限组对应的权限分组
                            TKCompetenceListDal.Instance.DeleteCompetenceListByGID(CompetenceGroupID);

                            message = "DeleteSuccess";
                            // Complete is reached only when the group row was deleted and the list
                            // delete returned without throwing. Otherwise, disposing the scope
                            // rolls both back.
                            tran.Complete();
                        }
                    }
                    catch (Exception mex)
                    {
                        message = "DeleteFailed" + mex.Message;
                    }
                }

            }
            return new JsonMessage() { Data = ret.ToString(), Message = message, Success = ret > 0 }.ToString();
        }

        /// <summary>
        /// 删除权限组卡关系
        /// </summary>
        /// <param name="ids"></param>
        public void DeleteCardPermGroupRelate(string ids)
        {
            // Each comma-separated ID is trimmed, has its single quotes doubled and is wrapped in
            // quotes. For example, "3, 5" becomes '3','5'. A null or empty ids gives a single
            // empty value, so the statement becomes IN ('').
            string idList = string.Join(",", (ids ?? string.Empty).Split(',')
                .Select(p => "'" + p.Trim().Replace("'", "''") + "'"));
            string sql = string.Format("DELETE TK_Card_PermGroup WHERE ID IN ({0})", idList);
            DataBaseCom._db.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// 增加梯控权限组和卡的关系
        /// </summary>
        /// <param name="cards">卡号列表</param>
        /// <param name="groupId">梯控权限组ID</param>
        public void AddCardPermGroupRelate(List<string> cards, int groupId)
        {
            using (TransactionScope tran = new TransactionScope())
            {
                // All inserts run on one connection opened inside the transaction scope.
                using (SqlConnection con = ((SqlServerDatabase)DataBaseCom._db).GetConnection())
                {
                    con.Open();
                    foreach (var card in cards)
                    {
                        // A null card is written as an empty card number, and quotes in the card
                        // number are doubled before it is placed in the SQL.
                        string sql = string.Format("Insert INTO TK_Card_PermGroup (CardNo,GroupID)VALUES('{0}',{1})", (card ?? string.Empty).Replace("'", "''"),
                                                   groupId);
                        ((SqlServerDatabase)DataBaseCom._db).ExecuteNonQuery(sql, con);
                    }
                    // The scope is completed only after every insert has run, so an exception on
                    // any card leaves none of the links committed.
                    tran.Complete();
                }
            }
        }


        /// <summary>
        /// 梯控权限组信息(主控)
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, List<string>> GetAllCardPermGroupRelates()
        {
            DataTable dt = TKCompetenceGroupDal.Instance.GetAllCardPermGroupRelates();
            Dictionary<int, List<string>> ret = new Dictionary<int, List<string>>();
            foreach (DataRow row in dt.Rows)
            {
                // When GroupID can't be converted, 0 is passed as the fallback value.
                int gId = ConvertHelper.ToInt32(row["GroupID"], 0);
                string cardId = row["CardNo"].ToString();
                // Rows are grouped by group ID in the order they are read. For example, rows
                // (1,A), (1,B), (2,C) give {1: [A, B], 2: [C]}.
                if (!ret.ContainsKey(gId))
                    ret.Add(gId, new List<string>());
                ret[gId].Add(cardId);
            }
            return ret;
        }

    }
}
