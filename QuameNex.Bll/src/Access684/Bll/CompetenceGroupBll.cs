/*
 * Business logic for permission groups, reached through one shared instance. Plain add, update and
 * delete calls go straight to CompetenceGroupDal. The checked versions call HasComGroupBy first
 * and return a JsonMessage string. HasComGroupBy reads every group and compares names in memory.
 * DeleteGroup removes a group and its CompetenceListDal and CompetenceListDDal rows inside one
 * transaction. Two read methods serialize the groups to JSON, one of them shaped as tree nodes.
 */
namespace QuameNex.Access684.Bll {
    using System;
    using System.Data;
    using System.Linq;
    using System.Transactions;
    using QuameNex.Access684.Dal;
    using QuameNex.Access684.Model;
    using QuameNex.Common;
    using QuameNex.Model;
    using QuameNex.Common.Data;
    using QuameNex.Access684.Bll;

    /// <summary>
    /// 权限组Bll(静态构造,单例模式)
    /// </summary>
    public class CompetenceGroupBll {
        public static CompetenceGroupBll Instance {
            get { return QuameNex.Common.Provider.SingletonProvider<CompetenceGroupBll>.Instance; }
        }

        /// <summary>
        /// 权限组树型列表
        /// </summary>
        public string CompetenceGroupJson() {
            // Groups are ordered by ID and each becomes a tree node with the same icon class. The
            // attributes object repeats the id and name and adds the code and remark, so group 3
            // named Admin gives {id:3, text:"Admin", iconCls:"icon-bullet_green",
            // attributes:{id:3, text:"Admin", code, remark}}.
            var data = CompetenceGroupDal.Instance.GetAll().ToList().OrderBy(n => n.CompetenceGroupID).Select(n =>
                new {
                    id = n.CompetenceGroupID,
                    text = n.CompetenceGroupName,
                    iconCls = "icon-bullet_green",
                    attributes = new { id = n.CompetenceGroupID, text = n.CompetenceGroupName, code = n.CompetenceGroupCode, remark = n.Remark }
                });
            return JSONhelper.ToJson(data);
        }

        /// <summary>
        /// 添加权限组
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public int Add(CompetenceGroupModel model) {
            return CompetenceGroupDal.Instance.Insert(model);
        }

        /// <summary>
        /// 编辑权限组
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public int Update(CompetenceGroupModel model) {
            return CompetenceGroupDal.Instance.Update(model);
        }

        /// <summary>
        /// 删除权限组
        /// </summary>
        public int Delete(int keyid) {
            return CompetenceGroupDal.Instance.Delete(keyid);
        }

        //判断权限组名称是否被已存在-单个权限
        public bool HasComGroupBy(string CompetenceGroupName, int CompetenceGroupID = 0) {
            // Names must match exactly, and the row whose ID equals CompetenceGroupID is skipped.
            // With groups 1 "A" and 2 "B", ("A", 1) is false, because a group may keep its own
            // name, while ("A", 2) is true. Adding uses the default 0, so no row is skipped unless
            // one has ID 0.
            return CompetenceGroupDal.Instance.GetAll().ToList().Any(n => n.CompetenceGroupName == CompetenceGroupName && (n.CompetenceGroupID != CompetenceGroupID));
        }
        /// <summary>
        /// 添加权限组-单个权限
        /// </summary>
        public string AddGroup(CompetenceGroupModel model) {
            int i = 0;
            string msg = "AddFailed";
            model.CompetenceGroupCode = 1;
            if (HasComGroupBy(model.CompetenceGroupName)) {
                msg = "权限组名称已存在！";
            } else {
                // The code from GetMaxComGroupCode replaces the placeholder 1 set above. The
                // placeholder stays only when the name is a duplicate and nothing is written.
                model.CompetenceGroupCode = CompetenceGroupDal.Instance.GetMaxComGroupCode();
                i = CompetenceGroupDal.Instance.InsertIdentityBy(model, "competencegroupid");
                if (i > 0) {
                    msg = "添加成功";
                }
            }
            // Data carries the insert result as text, and Success is true only when that result is
            // positive.
            return new JsonMessage { Data = i.ToString(), Message = msg, Success = i > 0 }.ToString();
        }
        /// <summary>
        /// 编辑权限组-单个权限
        /// </summary>
        public string UpdateGroup(CompetenceGroupModel model) {
            int i = 0;
            string msg = "UpdateFailed";
            if (HasComGroupBy(model.CompetenceGroupName, model.CompetenceGroupID)) {
                msg = "权限组名称已存在！";
            } else {
                i = CompetenceGroupDal.Instance.Update(model, "competencegroupid", model.CompetenceGroupID.ToString());
                if (i > 0) {
                    msg = "UpdateSuccess";
                }
            }
            return new JsonMessage { Data = i.ToString(), Message = msg, Success = i > 0 }.ToString();
        }
        /// <summary>
        /// 删除权限组-单个权限
        /// </summary>
        public string DeleteGroup(int CompetenceGroupID) {
            int i = 0;
            string msg = "DeleteFailed";
            using (TransactionScope scope = new TransactionScope()) {
                try {
                    // The dependent list rows are removed, and Complete is called, only when this
                    // delete hit at least one row. A missing group therefore leaves the scope
                    // uncommitted and returns DeleteFailed with Data "0".
                    i = CompetenceGroupDal.Instance.Delete(CompetenceGroupID, "competencegroupid");
                    if (i > 0) {
                        CompetenceListDal.Instance.DeleteCompetenceListBy(CompetenceGroupID);
                        CompetenceListDDal.Instance.DeleteCompetenceListDBy(CompetenceGroupID);
                        msg = "DeleteSuccess";
                        scope.Complete();
                    }
                } catch (Exception e) {
                    // The exception text is added to the message, and i is reset so Success is
                    // false, because the scope rolled back.
                    i = 0;
                    msg = "DeleteFailed" + e.Message;
                }
            }
            return new JsonMessage { Data = i.ToString(), Message = msg, Success = i > 0 }.ToString();
        }
        /// <summary>
        /// 传权限组对象
        /// </summary>
        /// <returns></returns>
        public string GetCompetenceGroup() {
            return JSONhelper.ToJson(CompetenceGroupDal.Instance.GetAll());
        }
    }
}
