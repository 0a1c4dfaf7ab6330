/*
 * Manages employee records for an access-control and attendance system: reading and writing
 * through EmployeeDal, validating new or edited employees, issuing and recycling cards, and
 * granting or removing device permissions. Adding or editing follows one path: duplicate and
 * department-capacity checks, then the database write, then a history row, then card handling,
 * then a background thread that pushes department permissions and face data to devices. Deleting
 * and terminating go the other way, recycling cards and removing face data and car records. Most
 * add, edit and delete operations report their outcome as a JsonMessage string whose Success flag
 * is true when the last database result was positive. Each collaborator is reached through its own
 * shared Instance, so calls here act on process-wide objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using QuameNex.Common;
using QuameNex.Common.Data;
using QuameNex.Dal;
using QuameNex.Dal.HR;
using QuameNex.Model;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using QuameNex.Model.Park;
using QuameNex.Dal.Access684;
using QuameNex.Access684.Model;
using QuameNex.Access684.Bll;
using QuameNex.Bll.Access684;
using QuameNex.Bll.Park;

namespace QuameNex.Bll
{
    /// <summary>
    /// 员工BLL
    /// </summary>
    public class EmployeeBll
    {
        #region 基本操作

        /// <summary>
        /// 唯一实例
        /// </summary>
        public static EmployeeBll Instance
        {
            get
            {
                // The single shared EmployeeBll comes from the generic singleton provider, and the
                // class itself holds no fields, so every caller shares the same stateless object.
                return Provider.SingletonProvider<EmployeeBll>.Instance;
            }
        }

        #region 自增主键返回插入
        /// <summary>
        /// 自增主键返回插入
        /// </summary>
        /// <param name="entity">实体</param>
        /// <param name="filed">自增字段</param>
        /// <returns></returns>
        public int InsertIdentityBy(EmployeeModel entity, string filed)
        {
            // Returns the value of the auto-increment column named by filed for the new row;
            // AddNewEmp relies on a positive result as the new EmpID.
            return EmployeeDal.Instance.InsertIdentityBy(entity, filed);
        }
        #endregion

        /// <summary>
        /// 按条件获取列表
        /// </summary>
        /// <param name="where">条件：例如： " AND StaffNo='S004'"</param>
        /// <returns></returns>
        public IEnumerable<EmployeeModel> GetWhere(string where)
        {
            // The condition is appended to the query as raw SQL text and must begin with AND, as
            // in the example in the summary; text values in it are not escaped here, so callers
            // pass them through SqlText first.
            return EmployeeDal.Instance.GetWhere(where);
        }

        /// <summary>
        /// 获取用于选择器的人员表数据
        /// S+部门名称是用于默认图片
        /// </summary>
        /// <returns></returns>
        public DataTable GetTableForSelect(string where)
        {
            return EmployeeDal.Instance.GetTableForSelect(where);
        }

        /// <summary>
        /// 获得选择器用数据数据
        /// </summary>
        /// <param name="where"></param>
        /// <returns></returns>
        public IEnumerable<EmployeeModel> GetForSelect(string where)
        {
            return EmployeeDal.Instance.GetForSelect(where);
        }

        #endregion

        #region 添加实体
        /// <summary>
        /// 增加员工
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public int Add(EmployeeModel model)
        {
            // Passes the result of the plain insert straight back to the caller; no duplicate or
            // capacity checks run on this path, unlike AddNewEmp.
            return EmployeeDal.Instance.Insert(model);
        } 
        #endregion

        #region 修改实体
        public int Update(EmployeeModel model)
        {
            // Writes the whole model back without the validation, permission or password syncing
            // that UpdateEmp performs.
            return EmployeeDal.Instance.Update(model);
        }
        #endregion

        #region 删除实体
        /// <summary>
        /// 删除 - 单个【已绑定卡片的人员不允许删除】
        /// </summary>
        public int Delete(int keyid)
        {
            //人卡绑定则不允许删除
            DataTable dtbl_Emp = EmployeeDal.Instance.GetEmpByEmp(keyid);
            // If no row comes back for keyid, the card check is skipped and the delete below still
            // runs.
            if (dtbl_Emp.Rows.Count > 0)
            {
                // A value in any of the four card columns blocks deletion and returns -1, so
                // callers can tell a card-bound employee apart from a delete that affected 0 rows.
                if (!string.IsNullOrEmpty(dtbl_Emp.Rows[0]["CardID"].ToString())
                    || !string.IsNullOrEmpty(dtbl_Emp.Rows[0]["CardID2"].ToString())
                    || !string.IsNullOrEmpty(dtbl_Emp.Rows[0]["CardID3"].ToString())
                    || !string.IsNullOrEmpty(dtbl_Emp.Rows[0]["CardID4"].ToString()))
                    return -1;
            }
            
            return EmployeeDal.Instance.Delete(keyid, "EmpID");
        }

        /// <summary>
        /// 删除 - 批量
        /// </summary>
        public string Delete(string empids, bool isZDDZ)
        {
            // Only the last id's delete result is kept. For "3,5" where 3 is deleted and 5 is not,
            // Message is DeleteSuccess because one id succeeded, while Data is "0" and Success is
            // false.
            int returnInt = 0;
            // Each piece must parse as an integer; an empty piece, such as one left by a trailing
            // comma, makes Convert.ToInt32 throw and stops the loop part way.
            string[] idArray = empids.Split(',');
            string strMessage = "DeleteFailed";

            for (int i = 0; i < idArray.Length; i++)
            {                
                int keyid = Convert.ToInt32(idArray[i]);
                // The model is read before the delete because the sync row and history record
                // below need EmpNo and the other fields after the row is gone.
                EmployeeModel mod = EmployeeDal.Instance.Get(idArray[i], "EmpID");

                returnInt = EmployeeDal.Instance.Delete(keyid, "EmpID");


                //再删除员工的取电时段;
                EmpDutyDayDal.Instance.DeleteWhere(string.Format(" AND Empid={0}", keyid));

                // The duty-day rows above are removed whether or not the employee row was deleted;
                // only the sync and history steps depend on a positive result.
                if (returnInt > 0)
                {
                    // With the external sync switched on, a DeleteEmployee row is queued for this
                    // EmpNo with an empty card id.
                    if (isZDDZ && mod != null)
                    {
                        SyncCardUpdate_ZDDZ("DeleteEmployee", mod.EmpNo, string.Empty);                        
                    }
                    if (mod != null)
                        EmployeeDal.Instance.Add_UpdateEmpModel(mod, 3);
                    strMessage = "DeleteSuccess";
                }
            }

            //开线程进行zj_ParkCarLog表同步
            new System.Threading.Thread(DeleteEmpCars).Start(empids);
            return new JsonMessage
            {
                Data = returnInt.ToString(),
                Message = strMessage,
                Success = returnInt > 0
            }.ToString();
        }
        /// <summary>
        /// 开线程进行zj_ParkCarLog表同步
        /// </summary>
        /// <param name="info">参数对应传过来的员工主键集合</param>
        private void DeleteEmpCars(object info)
        {
            try
            {
                // The thread start argument is the original comma-separated id string passed by
                // Delete.
                string infos = (string)info;
                EmpCarBll.Instance.DeleteByEmpIds(infos);
            }
            catch (Exception ex)
            {
                // Failures on this thread are only logged, because an exception thrown here would
                // not reach the caller of Delete.
                LogHelper.logger.Error(ex);
            }
        }

        /// <summary>
        /// 【添加，修改，删除】人员同步接口
        /// </summary>
        /// <param name="updateKey">接口标识：最大长度20</param>
        /// <param name="empNo">人员编号</param>        
        /// <param name="cardId">卡ID</param>
        public void SyncCardUpdate_ZDDZ(string updateKey, string empNo, string cardId)
        {
            // Each call adds a row with Status 0, so one employee action can queue several rows,
            // such as one BindCard row per card in AddNewEmp.
            string strSql = "INSERT INTO ZD_UpdateStatus (Updatekey,empno,CardID,[Status]) VALUES(@updateKey,@empNo,@cardId,0)";
            // Values are sent as named parameters taken from the anonymous object, so they are not
            // spliced into the SQL text.
            DataBaseCom._db.ExecuteNonQuery(strSql, new { updateKey, empNo, cardId });
        }


        /// <summary>
        /// 删除指纹【仅限65-门禁系统:删除QuameNex_FingerInfo，删除所有设备该指纹用户，再重新下载用户指纹】
        /// </summary>
        public string DeleteFinger(string empids)
        {
            // As in batch Delete, Data and Success reflect only the last id, while the message
            // turns to BatchDelSuccess once any id deletes a row.
            int returnInt = 0;
            string[] idArray = empids.Split(',');
            string strMessage = "BatchDelFailed";

            for (int i = 0; i < idArray.Length; i++)
            {
                // Each id is matched against the UserID column of the fingerprint info table, not
                // against EmpID.
                returnInt = QuameNexFingerInfoDal.Instance.Delete(Convert.ToInt32(idArray[i]), "UserID");              

                if (returnInt > 0)
                {                    
                    strMessage = "BatchDelSuccess";
                }
            }

            return new JsonMessage
            {
                Data = returnInt.ToString(),
                Message = strMessage,
                Success = returnInt > 0                
            }.ToString();
        }
        /// <summary>
        /// 删除指定设备的人员指纹
        /// </summary>
        public string DeleteFingerData(string empids, int devID)
        {
            // Same result pattern as DeleteFinger: the last result drives Success, and any
            // positive result sets the success message.
            int returnInt = 0;
            string[] idArray = empids.Split(',');
            string strMessage = "BatchDelFailed";

            for (int i = 0; i < idArray.Length; i++)
            {
                // Fingerprint entries are matched through QuameNex_FingerInfo, so a user with no
                // fingerprint info row deletes nothing.
                returnInt = FingerUserListDal.Instance.DeleteWhere(" and UserID = (select EmpID from QuameNex_FingerInfo where UserID ='" + Convert.ToInt32(idArray[i]) + "') and DevID = '" + devID + "'");

                if (returnInt > 0)
                {
                    strMessage = "BatchDelSuccess";
                }
            }

            return new JsonMessage
            {
                Data = returnInt.ToString(),
                Message = strMessage,
                Success = returnInt > 0
            }.ToString();
        }
        #endregion

        #region 重复性验证
        #region 判断人员编号是否重复
        /// <summary>
        /// 自动判断新增还是修改
        /// 判断人员编号是否存在
        /// </summary>
        /// <param name="empno">人员编号</param>
        /// <returns></returns>
        public bool HasEmpBy(string empno, int empid = 0)
        {
            // empid defaults to 0 for a new employee; UpdateEmp passes the employee's own id so
            // its own row is not counted as a duplicate.
            bool isExec = false;
            DataTable dt = EmployeeDal.Instance.GetEmpByempno(empno, empid);
            if (dt.Rows.Count > 0)
            {
                isExec = true;
            }
            return isExec;
        }
        #endregion

        #region 是否有重复指纹编号
        /// <summary>
        /// 判断指纹编号是否存在
        /// </summary>
        /// <param name="fingerId">指纹编号</param>
        /// <returns></returns>
        public bool HasEmpByFingerId(int fingerId, int empid = 0)
        {
            // A fingerprint number of 0 means none was assigned, so it never counts as a duplicate
            // and no query runs.
            if (fingerId == 0)
                return false;

            // Rows belonging to empid are excluded, so an edited employee keeping its own number
            // passes; with the default 0 every row is checked.
            return EmployeeDal.Instance.GetWhere(string.Format(" AND FP3UserId={0} and EmpID!={1}", fingerId, empid)).Count() > 0;
        } 
        #endregion

        #region 判断同部门是否存在相同人员名称
        /// <summary>
        /// 判断同部门是否存在相同人员名称
        /// </summary>
        /// <returns></returns>
        public bool HasEmpNameBy(string empName, int depid = 0)
        {
            // All employees are loaded into memory for the check.
            return EmployeeDal.Instance.GetAllEmp().ToList().Any(n => n.EmpName == empName && n.DptID == depid);
        } 
        #endregion

        #region 验证人员卡号是否重复
        /// <summary>
        /// 主卡重复验证
        /// </summary>
        /// <param name="cardId">卡号</param>
        /// <returns></returns>
        public bool HasEmpCardId(string cardId)
        {
            bool isExec = false;
            // The empty-card check comes first, so a blank card never reaches the query; 0 is
            // passed as the employee to exclude, so every holder counts.
            if (!string.IsNullOrEmpty(cardId) && EmployeeDal.Instance.IsEmpByCardId(cardId, 0).Rows.Count > 0)
            {
                isExec = true;
            }
            return isExec;
        } 
        #endregion

        #region 验证人员卡号2是否重复
        /// <summary>
        /// 辅卡2重复验证
        /// </summary>
        /// <param name="cardId">卡号</param>
        /// <returns></returns>
        public bool HasEmpCardId2(string cardId, int empID)
        {
            bool isExec = false;
            // Unlike HasEmpCardId, the given employee is passed as the one to exclude, so an
            // employee re-saving its own card is not flagged.
            if (!string.IsNullOrEmpty(cardId) && EmployeeDal.Instance.IsEmpByCardId(cardId, empID).Rows.Count > 0)
            {
                isExec = true;
            }
            return isExec;
        }
        #endregion

        #region 卡号重复，链接排查
        private string ValidaCardIdMsg(string idCode, string cardId)
        {
            // Builds the message prefix that shows the identity code and the card number derived
            // from it, so a clash can be traced back to its source.
            return string.Format("身份验证码:{0}，生成卡号:{1}。", idCode, cardId);
        }
        #endregion
        #endregion

        #region 保存新增人员

        /// <summary>
        /// 保存新增人员
        /// </summary>
        public string AddNewEmp(EmployeeModel model, EmployeeModel model_card, bool isZDDZ, Socket faceclient, FTP ftp)
        {
            // Any exception is rethrown to the caller, so none of the steps below are undone by
            // this method if a later step fails.
            try
            {
                int returnInt = 0;
                string strMessage = "AddFailed";

                #region 验证
                // The department is read before the DptID check because it is needed again later
                // to download department permissions.
                DepartmentModel depMod = DepartmentDal.Instance.Get(model.DptID.ToString(), "DptID");
                if (model.DptID > 0)
                {
                    int empCountByDpt = EmployeeDal.Instance.CountWhere(new { DptID = model.DptID });                    
                    // A LimitCount of 0 or less means no limit; with a limit of 50 and 50
                    // employees already in the department, the add stops with DptLimitCount.
                    if (depMod.LimitCount > 0 && empCountByDpt >= depMod.LimitCount)
                    {
                        strMessage = "DptLimitCount";
                        // Every goto Next leaves returnInt at 0, so the returned JSON has Success
                        // false and carries the validation message.
                        goto Next;
                    }
                }
                #region 新增人员卡片号验证                
                if (HasEmpCardId(model_card.CardID) && !string.IsNullOrEmpty(model.CardID))
                {
                    strMessage = "卡号已存在！";
                    goto Next;
                } 
                #endregion

                #region 编号重复验证
                // The number is checked against all employees because a new record has no id of
                // its own yet.
                if (HasEmpBy(model.EmpNo))
                {
                    strMessage = "人员编号已存在！";
                    goto Next;
                } 
                #endregion

                #region 指纹编号重复验证
                if (HasEmpByFingerId(model.FP3UserId))
                {
                    strMessage = "指纹编号已存在！";
                    goto Next;
                }
                #endregion

                #region 身份验证码
                // When identity codes are in use, the card number is derived from the code and
                // replaces any card typed in, on both the employee model and the card model.
                if (LoginUtil.IsUseIDCode && !string.IsNullOrEmpty(model.IDCode))
                {
                    model.CardID = ConvertHelper.ToHex(model.IDCode, 16);
                    model_card.CardID = model.CardID;
                    if (HasEmpCardId(model.CardID) && !string.IsNullOrEmpty(model.CardID))
                    {
                        strMessage = ValidaCardIdMsg(model.IDCode, model.CardID) + "卡号已存在！";
                        goto Next;
                    }

                    // The derived card must be absent both from employee card columns and from the
                    // card list before the employee is saved.
                    if (CardlistBll.Instance.IsCardidBy(model.CardID) && !string.IsNullOrEmpty(model.CardID))
                    {
                        strMessage = ValidaCardIdMsg(model.IDCode, model.CardID) + "此卡已被使用！";
                        goto Next;
                    }
                    model_card.CardID = model.CardID;
                }
                #endregion 
                #endregion

                #region 保存数据
                // A positive result is the new EmpID taken from the identity column and is used
                // below as the card owner.
                returnInt = EmployeeDal.Instance.InsertIdentityBy(model, "empid");
                #region 保存成功后新增部分操作
                if (returnInt > 0)
                {
                    //用于历史数据的查询
                    EmployeeDal.Instance.Add_UpdateEmpModel(model, 1);

                    // Links the card model to the newly created employee before cards are issued.
                    model_card.EmpID = returnInt;

                    // Cards are issued only if at least one of the four card fields is filled;
                    // with none, the add still reports success.
                    if (!string.IsNullOrEmpty(model_card.CardID) || !string.IsNullOrEmpty(model_card.CardID2) || !string.IsNullOrEmpty(model_card.CardID3) || !string.IsNullOrEmpty(model_card.CardID4))
                    {
                        string sendCardReault = CardlistBll.Instance.IssueCard(model_card);
                        // Success is read by position: the four characters starting at offset 11
                        // of the returned string must read "true"; a string shorter than 15
                        // characters makes Substring throw, which the catch rethrows.
                        if (sendCardReault.Substring(11, 4) == "true")
                        {
                            if (isZDDZ)
                            {
                                if (!string.IsNullOrEmpty(model_card.CardID))
                                {
                                    // One BindCard sync row is queued for each non-empty card, so
                                    // an employee with a main card and card 3 produces two rows.
                                    Instance.SyncCardUpdate_ZDDZ("BindCard", model.EmpNo, model_card.CardID);
                                }
                                if (!string.IsNullOrEmpty(model_card.CardID2))
                                {
                                    Instance.SyncCardUpdate_ZDDZ("BindCard", model.EmpNo, model_card.CardID2);
                                }
                                if (!string.IsNullOrEmpty(model_card.CardID3))
                                {
                                    Instance.SyncCardUpdate_ZDDZ("BindCard", model.EmpNo, model_card.CardID3);
                                }
                                if (!string.IsNullOrEmpty(model_card.CardID4))
                                {
                                    Instance.SyncCardUpdate_ZDDZ("BindCard", model.EmpNo, model_card.CardID4);
                                }
                            }
                            // Runs with isAdd true, so the background step only grants permissions
                            // and removes none.
                            DownLoadDptPerm(depMod, model_card, faceclient, ftp, true, null);
                            strMessage = "AddSuccessfully";
                        }
                        else
                        {
                            // When issuing fails, the new employee row is removed again and the
                            // card result string is returned as is instead of a new JsonMessage.
                            Delete(returnInt);
                            strMessage = "AddFailed";
                            return sendCardReault;
                        }
                    }
                    else
                    {
                        strMessage = "AddSuccessfully";
                    }
                }
                #endregion

                #endregion

                Next:
                return new JsonMessage
                {
                    Data = returnInt.ToString(),
                    Message = strMessage,
                    Success = returnInt > 0                    
                }.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region 修改实体
        /// <summary>
        /// 修改实体
        /// </summary>
        /// <param name="model">员工实体</param>
        /// <param name="oldDptName">原部门名称</param>
        /// <returns></returns>
        public string UpdateEmp(EmployeeModel model, string oldDptName, bool isChangeDpt, Socket faceclient, FTP ftp, bool isDMCourt)
        {
            int returnInt = 0;
            string strMessage = "EditFailed";

            #region 验证

            // Passing model.EmpID excludes the employee being edited from the duplicate search.
            if (HasEmpBy(model.EmpNo, model.EmpID))
            {
                strMessage = "人员编号已存在";
                goto Next;
            }

            //指纹编号验证
            if (HasEmpByFingerId(model.FP3UserId, model.EmpID))
            {
                strMessage = "指纹编号已存在！";
                goto Next;
            }
            #endregion

            // The previous department is found by name; if the name is missing or matches nothing,
            // depMod is null and the background removal step is skipped.
            DepartmentModel depMod = DepartmentBll.Instance.GetWhere(string.Format(" AND DptName='{0}'", SqlText(oldDptName))).FirstOrDefault();
            // The target department is always loaded, because the permission download below needs
            // it even when the department did not change.
            DepartmentModel newDep = DepartmentDal.Instance.Get(model.DptID.ToString(), "DptID");//准备更换的部门信息

            #region 检查更换部门后容量是否足够
            // Capacity is checked only when the department changes, so an employee staying in a
            // full department can still be saved.
            if (isChangeDpt && model.DptID > 0)
            {
                int empCountByDpt = EmployeeDal.Instance.CountWhere(new { DptID = model.DptID });                
                if (newDep.LimitCount > 0 && empCountByDpt >= newDep.LimitCount)
                {
                    strMessage = "DptLimitCount";
                    goto Next;
                }
            }
            #endregion

            #region 保存信息
            // Only the fields copied below are written by the update, through the
            // EmployeeUpdateModel mapping.
            EmployeeUpdateModel empModel = new EmployeeUpdateModel();
            empModel.UserNo = model.UserNo;
            empModel.EmpNo = model.EmpNo;
            empModel.EmpName = model.EmpName;
            empModel.Sex = model.Sex;
            empModel.NationName = model.NationName;
            empModel.BirthDay = model.BirthDay;
            empModel.DptID = model.DptID;
            empModel.IDCard = model.IDCard;
            empModel.Address = model.Address;
            empModel.Phone = model.Phone;
            empModel.DptName = model.DptName;
            empModel.Photo = model.Photo;
            empModel.Photo1 = model.Photo1;
            empModel.Pwd = model.Pwd;
            empModel.IDCode = model.IDCode;
            empModel.IsVisitors = model.IsVisitors;
            empModel.FP3UserId = model.FP3UserId;
            empModel.CardID = model.CardID;
            empModel.CardID2 = model.CardID2;
            empModel.CardID3 = model.CardID3;
            empModel.CardID4 = model.CardID4;
            empModel.IsDoor = model.IsDoor;
            empModel.Ispatrol = model.IsPatrol;
            empModel.Ischeck = model.IsCheck;
            empModel.Ispark = model.IsPark;
            empModel.IsTK = model.IsTK;
            empModel.AntiPassEnable = model.AntiPassEnable;
            empModel.Remark = model.Remark;
            empModel.WorkComp = model.WorkComp;
            empModel.WorkPos = model.WorkPos;
            empModel.CarNo = model.CarNo;
            empModel.IsTerminated = model.IsTerminated;
            empModel.DuressPwd = model.DuressPwd;
            empModel.FaceUserType = model.FaceUserType;
            empModel.IsShortTerm = model.IsShortTerm;

            #region 身份验证码
            if (LoginUtil.IsUseIDCode && !string.IsNullOrEmpty(empModel.IDCode))
            {                
                // Reads the card currently stored for the employee so it can be compared with the
                // card derived from the identity code.
                DataTable dt = EmployeeDal.Instance.GetEmpByEmp(model.EmpID);
                string cardstr = string.Empty;
                if (dt.Rows.Count > 0 && !string.IsNullOrEmpty(dt.Rows[0]["CardID"].ToString()))
                {
                    cardstr = dt.Rows[0]["CardID"].ToString();
                }
                string tempstr = ConvertHelper.ToHex(empModel.IDCode, 16); 

                // For example, a stored card of "" and any non-empty derived value count as a
                // change and trigger the duplicate checks and card recycling.
                bool IsChangeCard = tempstr != cardstr;

                if (IsChangeCard && !string.IsNullOrEmpty(tempstr))
                {
                    // These checks run only when the card changes, so re-saving with the same
                    // identity code does not find the employee's own card.
                    if (HasEmpCardId(tempstr))
                    {
                        strMessage = ValidaCardIdMsg(empModel.IDCode, tempstr) + "人员卡号已存在！";                        
                        goto Next;
                    }

                    if (CardlistBll.Instance.IsCardidBy(tempstr))
                    {
                        strMessage = ValidaCardIdMsg(empModel.IDCode, tempstr) + "此卡已被使用！";
                        goto Next;
                    }

                }

                // The result is overwritten by UpdateIdCode on the next line, which writes the
                // derived card to the same Employee row, so both report that row.
                returnInt = EmployeeUpdateDal.Instance.Update(empModel, "empid", model.EmpID.ToString());
                // When the identity code is used, the employee's main card is rewritten with the
                // derived card number.
                returnInt = CardlistDal.Instance.UpdateIdCode(tempstr, model.EmpID.ToString());
                // Success here depends on the card update; the recycling step below runs only when
                // it changed at least one row.
                if (returnInt > 0)
                {
                    if (IsChangeCard)
                    {
                        #region 对原来的员工卡进行回收
                        // The employee row is read again after the update to get the card value
                        // now stored there, which is passed to ExchangeCard as the old card.
                        DataTable dt_cardId = EmployeeDal.Instance.GetEntity(model.EmpID);
                        if (dt_cardId.Rows.Count > 0)
                        {

                            string OldCardId = ConvertHelper.ToString(dt_cardId.Rows[0]["CardID"]);
                            // The exchange receives the new and old card numbers and the face
                            // client and FTP handles, and sets the success message only when it
                            // returns true.
                            if (CardlistBll.Instance.ExchangeCard(model.EmpID, tempstr, OldCardId, 1, faceclient, ftp))
                            {
                                strMessage = "EditSuccessfully";
                            }
                        }

                        //设置辅卡卡片状态
                        if (!string.IsNullOrEmpty(empModel.CardID2))
                        {
                            // Each non-empty auxiliary card is set to state 1 through its card id,
                            // and returnInt takes the last of these results.
                            returnInt = CardlistDal.Instance.UpdateCardidById(empModel.CardID2, 1);
                        }
                        if (!string.IsNullOrEmpty(empModel.CardID3))
                        {
                            returnInt = CardlistDal.Instance.UpdateCardidById(empModel.CardID3, 1);
                        }
                        if (!string.IsNullOrEmpty(empModel.CardID4))
                        {
                            returnInt = CardlistDal.Instance.UpdateCardidById(empModel.CardID4, 1);
                        }
                        strMessage = "EditSuccessfully";
                        #endregion
                    }
                    else
                    {
                        strMessage = "EditSuccessfully";
                    }
                }                
            }
            else
            {
                // Without identity codes, the employee row is written directly and returnInt is
                // that update's result.
                returnInt = EmployeeUpdateDal.Instance.Update(empModel, "empid", model.EmpID.ToString());
            }
            #endregion
            
            // Runs whenever validation passed, not only on a department change, and passes the old
            // department so its permission can be removed first.
            DownLoadDptPerm(newDep, model, faceclient, ftp, false, depMod);     //更换部门重新下方权限组

            //更新密码
            SyncEmpPressionPassword(model.Pwd, model.EmpID.ToString(), model.DuressPwd);

            //用于历史数据的查询
            EmployeeDal.Instance.Add_UpdateEmpModel(model, 2);

            #endregion
            Next:

            return new JsonMessage
            {
                Data = returnInt.ToString(),
                Message = strMessage,
                Success = returnInt > 0                
            }.ToString();
        }
        public void DownLoadDptPerm(DepartmentModel dpt, EmployeeModel emp, Socket faceclient, FTP ftp, bool isAdd, DepartmentModel oldDpt)
        {
            // Departments without a permission group id skip the download entirely, and the work
            // runs on a new thread, so the caller does not wait for device traffic.
            if (dpt.CompetenceGroupDID > 0)
            {
                // The array order must match the indexes read back in Synchronize_DowloadDptPerm:
                // department, employee, face client, FTP, add flag, old department.
                object[] para = new object[] { dpt, emp, faceclient, ftp, isAdd, oldDpt };
                new Thread(Synchronize_DowloadDptPerm).Start(para);
            }
        }
        /// <summary>
        /// 同步权限组
        /// </summary>
        /// <param name="para"></param>
        private void Synchronize_DowloadDptPerm(object para)
        {
            try
            {
                // Unpacks the arguments in the order DownLoadDptPerm packed them; a wrong type at
                // any index throws and is logged below.
                object[] parm = (object[])para;

                DepartmentModel dpt = (DepartmentModel)parm[0];
                EmployeeModel emp = (EmployeeModel)parm[1];
                Socket faceclient = (Socket)parm[2];
                FTP ftp = (FTP)parm[3];
                bool isAdd = (bool)parm[4];
                DepartmentModel oldDpt = (DepartmentModel)parm[5];

                if (isAdd)
                {
                    PermAdd(dpt, emp, faceclient, ftp);
                }
                else
                {
                    // For an edit, the old permission is removed before the new one is added, so
                    // when the department is unchanged the same permission is deleted and then
                    // granted again. With no old department found there is nothing to remove.
                    if (oldDpt != null) PermDelete(oldDpt, emp, faceclient, ftp);
                    PermAdd(dpt, emp, faceclient, ftp);
                }
            }
            catch (Exception ex)
            {
                // Errors on this thread are only logged; the add or edit has already returned its
                // result to the caller.
                LogHelper.logger.Error(ex);
            }
        }

        /// <summary>
        /// 添加权限组
        /// </summary>
        /// <param name="dpt">部门</param>
        /// <param name="emp">员工</param>
        /// <param name="faceclient">FACE客户端</param>
        /// <param name="ftp">FTP</param>
        private void PermAdd(DepartmentModel dpt, EmployeeModel emp, Socket faceclient, FTP ftp)
        {
            // PermType 1 uses the authority-employee and right tables; any other value uses the
            // per-employee competence list.
            if (dpt.PermType == 1)
            {
                // Loads existing entries for the department so the employee is not inserted twice.
                List<CompetenceListAuthorityEmployeeModel> mods = CompetenceListAuthorityEmployeeBll.Instance.GetByDepartmentId(dpt.DptID);
                List<CompetenceListAuthorityRightModel> rightMods = new List<CompetenceListAuthorityRightModel>();

                CompetenceListAuthorityEmployeeModel empMod = new CompetenceListAuthorityEmployeeModel();
                empMod.Arming = (int)Arming.Setup;
                empMod.IsDownload = (int)Download.YesDowload;
                // The creating user is taken from the shared login state, so a user must be logged
                // in when this runs.
                empMod.CreateBy = LoginUtil._user.KeyId;
                empMod.CreateDate = DateTime.Now;
                // When the department has a permission period, it becomes the end of validity and
                // the start is the current time.
                if (!string.IsNullOrEmpty(dpt.PermPeriod))
                {
                    empMod.ValidPeriodEnd = dpt.PermPeriod;
                    empMod.ValidPeriodStart = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                }

                Dictionary<int, string> dic = new Dictionary<int, string>();
                empMod.EmployeeId = ConvertHelper.ToInt32(emp.EmpID);
                // The card number is left-padded with zeros to 11 digits, so "12345" becomes
                // "00000012345".
                empMod.CardNo = emp.CardID.PadLeft(11, '0');
                // If the employee already has an entry, the dictionary stays empty, no right rows
                // are added and the download call gets an empty id list.
                if (!mods.Exists(x => x.EmployeeId == emp.EmpID))
                {
                    int returnInt = CompetenceListAuthorityEmployeeDal.Instance.InsertIdentityBy(empMod, "id");
                    if (returnInt > 0)
                    { dic.Add(returnInt, empMod.CardNo); }
                }

                foreach (var item in dic)
                {
                    // The permission key combines card and row id, for example "00000012345-87"
                    // for row 87.
                    int permid = CompetenceGroupDBll.Instance.SaveOrFindKey(item.Value + "-" + item.Key);

                    CompetenceListAuthorityRightModel rightMod = new CompetenceListAuthorityRightModel();
                    // Each right row gets a new GUID without hyphens as its id.
                    rightMod.Id = Guid.NewGuid().ToString("N");
                    rightMod.PermID = permid;
                    rightMod.EmployeeRightId = item.Key;
                    rightMod.CompetenceListAuthorityGroupId = dpt.CompetenceGroupDID;

                    rightMods.Add(rightMod);
                }

                if (rightMods.Count > 0)
                { CompetenceListAuthorityRightDal.Instance.BatchAdd(rightMods); }

                // For one new row with id 87 the id string is "87"; the trailing 0 is passed to
                // the shared download routine.
                string empIDString = string.Join(",", dic.Select(t => t.Key).ToArray<int>());
                CompetenceListAuthorityGroupBll.Instance.DownloadPermissonCommon(empIDString, 0);
            }
            else
            {
                EmpCompetenceListModel empMod = new EmpCompetenceListModel();
                empMod.CompetenceGroupDID = dpt.CompetenceGroupDID;
                empMod.IsDownload = true;
                empMod.Arming = (int)Arming.Setup;
                //授权时间

                if (!string.IsNullOrEmpty(dpt.PermPeriod))
                {
                    empMod.ValidPeriodEnd = dpt.PermPeriod;
                    empMod.ValidPeriodStart = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                }

                // Adds the employee to the department's permission group with the main card, the
                // fixed value 1 and an empty string.
                EmpCompetenceListBll.Instance.AddCompetenceList(empMod, emp.EmpID.ToString(), emp.CardID, 1, "");
            }

            List<string> empIDs = new List<string>() { emp.EmpID.ToString() };
            // Face data is synchronized for this single employee on both permission paths.
            FaceTaskBll.DownLoadFaceBatchByFaceIPs(string.Empty, faceclient, ftp, -1, empIDs);//(人脸同步)
        }

        /// <summary>
        /// 删除权限组
        /// </summary>
        /// <param name="dpt">部门</param>
        /// <param name="emp">员工</param>
        /// <param name="faceclient">FACE客户端</param>
        /// <param name="ftp">FTP</param>
        private void PermDelete(DepartmentModel dpt, EmployeeModel emp, Socket faceclient, FTP ftp)
        {
            if (dpt.PermType == 1)
            {
                // The entry is found by employee id and the main card with its quotes escaped;
                // with no match nothing is removed.
                CompetenceListAuthorityEmployeeModel authMod = CompetenceListAuthorityEmployeeBll.Instance.GetWhere(string.Format(" AND EmployeeId={0} AND CardNo='{1}'", emp.EmpID, SqlText(emp.CardID))).FirstOrDefault();
                if (authMod == null)
                    return;

                // The group is looked up by the department's group id so its Name can be passed
                // when right rows are deleted.
                CompetenceListAuthorityGroupModel delMod = CompetenceListAuthorityGroupBll.Instance.GetAll().FirstOrDefault(x => x.Id == dpt.CompetenceGroupDID);
                
                string competenceListAuthorityEmployeeIds = authMod.Id.ToString();//删除前准备，必须放在前面

                // Face data is removed before the device and table entries, since those deletions
                // use the same entry id.
                FaceTaskBll.DeleteFaceByEmpPublicCompetence(competenceListAuthorityEmployeeIds, faceclient, ftp);
                CompetenceListAuthorityBll.Instance.DeleteDeviceCom(competenceListAuthorityEmployeeIds, dpt.CompetenceGroupDID.ToString());

                CompetenceListAuthorityRightDal.Instance.Delete(competenceListAuthorityEmployeeIds, delMod.Name);
            }
            else
            {
                // Same lookup for the per-employee competence list; with no matching entry nothing
                // is removed.
                EmpCompetenceListModel authMod = EmpCompetenceListBll.Instance.GetWhere(string.Format(" AND EmployeeId={0} AND CardNo='{1}'", emp.EmpID, SqlText(emp.CardID))).FirstOrDefault();
                if (authMod == null)
                    return;

                string competenceListAuthorityEmployeeIds = authMod.EmpCompetenceID.ToString();//删除前准备，必须放在前面

                FaceTaskBll.DeleteFaceByEmpCompetence(competenceListAuthorityEmployeeIds, faceclient, ftp);
                // The competence list row is removed after its face data has been deleted from
                // devices.
                EmpCompetenceListBll.Instance.DeleteEmpCompetenceList(competenceListAuthorityEmployeeIds);
            }
        }

        #endregion 修改结束

        /// <summary>
        /// 根据员工编号返回员工头像
        /// </summary>
        /// <param name="EmpID"></param>
        /// <returns></returns>
        public DataTable GetPhotoById(int EmpID)
        {
            // Returns whatever table the data layer builds for this id; an unknown id is handled
            // there.
            return EmployeeDal.Instance.GetPhotoById(EmpID);
        }
        /// <summary>
        /// 根据员工编号返回员工证件照
        /// </summary>
        /// <param name="EmpID"></param>
        /// <returns></returns>
        public DataTable GetPhoto1ById(int EmpID)
        {
            // Reads the second photo field for the employee, separate from the head image returned
            // by GetPhotoById.
            return EmployeeDal.Instance.GetPhoto1ById(EmpID);
        }

        #region 更新不胁迫密码和胁迫密码
        /// <summary>
        /// 修改员工密码时
        /// 若系统有权限组功能将密码修改并同步到EmpCompetenceList表
        /// 使人员指纹机可以用新密码开门
        /// </summary>
        /// <param name="newPwd">新密码</param>
        /// <param name="empId">员工ID</param>
        /// <param name="DuressPwd">胁迫密码</param>
        public void SyncEmpPressionPassword(string newPwd, string empId, string DuressPwd = "")
        {
            // Builds the SET clause from whichever values are given: only a password gives
            // "[PassWord]=@newPwd", both give "[PassWord]=@newPwd,[DuressPwd]=@duressPwd", and
            // neither sends no statement at all.
            string strSql = string.Empty;
            if (!string.IsNullOrEmpty(newPwd))
                strSql = "[PassWord]=@newPwd";
            if (!string.IsNullOrEmpty(DuressPwd))
            {
                if (!string.IsNullOrEmpty(strSql))
                    strSql += ",";
                strSql = string.Format("{0}[DuressPwd]=@duressPwd", strSql);
            }
            if (!string.IsNullOrEmpty(strSql))
            {
                strSql = string.Format("update EmpCompetenceList set {0} where EmployeeID=@empId", strSql);
                // All three parameters are always supplied; a parameter not named in the clause is
                // not referenced by the statement.
                DataBaseCom._db.ExecuteNonQuery(strSql, new { newPwd, duressPwd = DuressPwd, empId });
            }
        }
        #endregion

        /// <summary>
        /// 根据卡号获取访客信息
        /// </summary>
        /// <param name="cardNo"></param>
        /// <returns></returns>
        public EmployeeModel GetVisitorsEmployee(string cardNo)
        {
            // An empty or null card number is rejected with an exception instead of returning
            // null.
            if (string.IsNullOrEmpty(cardNo))
            { throw new ArgumentException("cardNo is null"); }

            // Matches only the cardNo column; the value has its single quotes doubled first.
            var emps = EmployeeDal.Instance.GetWhere(" and cardNo ='" + SqlText(cardNo) + "'");
            if (emps == null || emps.Count() <= 0)
            {
                return null;
            }
            return emps.FirstOrDefault();
        }
        /// <summary>
        /// 根据编号查询
        /// </summary>
        /// <param name="empNo"></param>
        /// <returns></returns>

        public EmployeeModel GetByNo(string empNo)
        {
            // Returns null when no employee has this number; the number is escaped before it goes
            // into the condition.
            return EmployeeDal.Instance.GetWhere(string.Format(" AND EmpNo='{0}'", SqlText(empNo))).FirstOrDefault();
        }

        #region 批量离开
        /// <summary>
        /// 批量离开
        /// </summary>
        /// <param name="mods"></param>
        public void BatchTerminate(List<EmployeeModel> mods, Socket faceSocket, FTP ftp, bool isDMCourt = false)
        {
            // Only employees whose termination date is today or earlier get their face data
            // removed and cards recycled.
            List<EmployeeModel> modsTemp = mods.Where(x => x.TerminateDate <= DateTime.Now.Date).ToList();
            FaceTaskBll.DeleteFaceBatch(modsTemp, faceSocket, ftp);     //删除实体//删除权限组(人脸同步)
            modsTemp.ForEach(x =>
            {
                // Recycles all four cards of each due employee; null is passed where Terminate
                // passes a face socket.
                CardlistBll.Instance.RecedeCard(x.EmpID, x.CardID, x.CardID2, x.CardID3, x.CardID4, null);
                
            });
            // The full list is passed on, including entries with later termination dates that were
            // not processed above.
            EmployeeDal.Instance.BatchTerminate(mods);

            // Among the due employees, only outsourced ones (IsOutSource 1) are written to the
            // operation log.
            modsTemp = modsTemp.Where(x => x.IsOutSource == 1).ToList();
            if (modsTemp.Count > 0)
            {
                StringBuilder empName = new StringBuilder();
                foreach (var item in modsTemp)
                {
                    empName.Append(item.EmpName);
                    empName.Append(',');
                }

                // The trailing comma is removed before logging, so "A,B," becomes "A,B"; the list
                // is known to be non-empty here.
                OperateLogBll.Log("自动删除离职的外包人员", empName.Remove(empName.Length - 1, 1).ToString(), OperationType.Other);
            }
        }
        #endregion

        #region 离职
        /// <summary>
        /// 离职
        /// </summary>
        /// <param name="mod"></param>
        /// <param name="terminateDate"></param>
        /// <param name="faceSocket"></param>
        public int Terminate(EmployeeModel mod, DateTime terminateDate, Socket faceSocket)
        {
            // A date of today or earlier gives 1 and recycles the cards now; a future date only
            // stores the date with the flag 0.
            int isTerminated = ConvertHelper.ToDateTime(terminateDate) <= DateTime.Now.Date ? 1 : 0;
            if (isTerminated == 1)
            {
                CardlistBll.Instance.RecedeCard(mod.EmpID, mod.CardID, mod.CardID2, mod.CardID3, mod.CardID4, faceSocket);                
            }
            // The date is stored as yyyy-MM-dd without a time, and the data layer's result is
            // returned.
            return EmployeeDal.Instance.Terminate(mod.EmpID, terminateDate.ToString("yyyy-MM-dd"), isTerminated);
        }
        /// <summary>
        /// 离职
        /// </summary>
        /// <param name="faceSocket"></param>
        /// <param name="ftp"></param>
        public void AutoTerminate(Socket faceSocket,FTP ftp)
        {
            // Selects employees whose termination date has passed by the database clock and who
            // are not yet marked as terminated.
            List<EmployeeModel> mods = EmployeeDal.Instance.GetWhere(" AND TerminateDate<=SYSDATETIME() AND IsTerminated=0").ToList();
            // The flag is set on the in-memory models before they are passed to BatchTerminate.
            mods.ForEach(x => { x.IsTerminated = true; });
            BatchTerminate(mods, faceSocket, ftp);
        }
        #endregion

        public EmployeeModel GetByID(int empID)
        {
            // The id is an integer, so it is formatted into the condition without quoting; null is
            // returned when no row matches.
            return EmployeeDal.Instance.GetWhere(string.Format(" AND EmpID={0}", empID)).FirstOrDefault();
        }

        public EmployeeModel GetByCardID(string cardId)
        {
            // The escaped value is reused for all four columns, so a card in any slot finds its
            // owner.
            string safeCardId = SqlText(cardId);
            return EmployeeDal.Instance.GetWhere(string.Format(" AND (CardID='{0}' OR CardID2='{1}' OR CardID3='{2}' OR CardID4='{3}')", safeCardId, safeCardId, safeCardId, safeCardId)).FirstOrDefault();
        }

        public EmployeeModel GetByCardID(string cardId, int cardIndex)
        {
            string where = string.Empty;
            // Index 1 maps to the CardID column and 2 to 4 to CardID2 to CardID4, so index 3 gives
            // CardID3='value'; any other index returns null without a query.
            if (cardIndex == 1) { where = string.Format("CardID='{0}'", SqlText(cardId)); }
            else if (cardIndex > 1 && cardIndex <= 4)
            { where = string.Format("CardID{0}='{1}'", cardIndex, SqlText(cardId)); }
            else { return null; }

            return EmployeeDal.Instance.GetWhere(string.Format(" AND {0}", where)).FirstOrDefault();
        }

        public int UpdatePhotoByNo(string empNo, byte[] Photo)
        {
            // Replaces the stored photo for the employee with this number; the data layer's result
            // is returned.
            return EmployeeDal.Instance.UpdatePhotoByNo(empNo, Photo);
        }

        public IEnumerable<EmployeeModel> GetAll()
        {
            // Loads every employee row through the data layer.
            return EmployeeDal.Instance.GetAll();
        }

        /// <summary>
        /// 更改考勤是否使用  
        /// </summary>
        /// <param name="empId"></param>
        /// <param name="isCheck"></param>
        public void UpdateIsCheck(int empId, bool isCheck)
        {
            // The flag is written as 1 or 0 into the IsCheck column of the one employee.
            string value = isCheck ? "1" : "0";
            EmployeeDal.Instance.UpdateFields("Employee", string.Format("IsCheck={0}", value), string.Format(" AND EmpID={0}", empId));
        }


        public void UpdateFeature(int empId, string feature, string maskFeature)
        {
            // Both face feature strings are written together as parameters, so passing null for
            // one overwrites that column as well.
            string sql = "UPDATE Employee SET FaceFeature=@feature,MaskFaceFeature=@maskFeature WHERE EmpID=@id";
            DataBaseCom._db.ExecuteNonQuery(sql, new { feature, maskFeature, id = empId });
        }

        /// <summary>
        /// 条件字符串中的文本值转义（单引号）
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SqlText(string value)
        {
            // Doubles each single quote so the value stays inside a quoted SQL literal, for
            // example a'b becomes a''b; null stays null.
            return value == null ? null : value.Replace("'", "''");
        }
    }    
}
