/*
 * Keeps a register of access cards and ties it to employees and door-device rights. It can add
 * card numbers, pick or create a card to hand out, bind up to four cards to an employee, take
 * cards back, swap one card for another, and mark cards lost or found. Storage goes through the
 * CardlistDal, EmployeeDal and rights DAL singletons, and most public operations return a
 * serialized JsonMessage. Card lookups go through Get, and every new row takes its CardNo from
 * NextCardNo. After a card's state changes, its device rights are updated: directly when the card
 * has an EmpCompetenceList entry, otherwise through its CompetenceListAuthorityEmployee grants.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using QuameNex.Common;
using QuameNex.Common.Provider;
using QuameNex.Dal;
using System.Data;
using QuameNex.Common.Data;
using System.Net.Sockets;
using QuameNex.Dal.HR;
using QuameNex.Access684.Model;
using QuameNex.Access684.Dal;
using QuameNex.Access684.Bll;
using QuameNex.Bll.Access684;
using QuameNex.Bll.Access683;

namespace QuameNex.Bll
{
    /// <summary>
    /// Holds no state of its own; all data sits behind the DAL singletons, so one shared instance
    /// serves every caller.
    /// </summary>
    public class CardlistBll
    {
        public static CardlistBll Instance
        {
            // Callers reach the class through this property, which returns the instance held by
            // SingletonProvider, rather than constructing it.
            get { return SingletonProvider<CardlistBll>.Instance; }
        }

        public int Update(QuameNex.Model.CardlistModel model)
        {
            // Passes the model straight to the DAL and returns the DAL's result count unchanged.
            return CardlistDal.Instance.Update(model);
        }

        public void UpdateIsTKSended(string cardNo, bool isTKSended)
        {
            // Passes straight through; nothing here checks that the card number exists first.
            CardlistDal.Instance.UpdateIsTKSended(cardNo, isTKSended);
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="keyid"></param>
        /// <returns></returns>
        public int Delete(int keyid)
        {
           // Deletes by the "id" key column and returns whatever count the DAL reports.
           return  CardlistDal.Instance.Delete(keyid, "id");
        }

        /// <summary>
        /// 卡是否已使用
        /// </summary>
        /// <param name="cardid"></param>
        /// <returns></returns>
        public bool IsCardUsed(string cardid)
        {
            // "Used" here means the stored IsSend flag is set. An unknown card counts as unused.
            // ExchangeCard uses this check both to reject a new card that is already issued and to
            // confirm the issue afterwards.
            var entity = Get(cardid);
            if (entity == null)
            {
                return false;
            }
            return entity.IsSend;
        }

        /// <summary>
        /// 获得实体
        /// </summary>
        /// <param name="cardid"></param>
        /// <returns></returns>
        public Model.CardlistModel Get(string cardid)
        {
            // Single quotes are doubled so the value stays inside the SQL literal, so O'1 becomes
            // O''1. A null id is searched as an empty string. Only the first matching row is
            // returned, or null if none matches.
            return CardlistDal.Instance.GetWhere(string.Format(" AND CardID='{0}'", (cardid ?? string.Empty).Replace("'", "''"))).FirstOrDefault();
        }

        /// <summary>
        /// 卡号是否存在
        /// </summary>
        /// <param name="cardid"></param>
        /// <returns></returns>
        public bool IsCardidBy(string cardid)
        {
            // Loads the whole card table and compares in memory. The result is true only for an
            // exact CardID match whose IsSend is set, so it answers the same question as
            // IsCardUsed without going through the quoted SQL filter.
            return CardlistDal.Instance.GetAll().ToList().Any(n => n.CardID == cardid && n.IsSend);
        }

        /// <summary>
        /// 新卡序号：现有最大CardNo加一，补足五位
        /// </summary>
        private static string NextCardNo()
        {
            // The value is worked out afresh on every call. PadLeft only adds leading zeros and
            // never cuts digits, so 7 becomes "00007" while 123456 stays "123456".
            return (CardlistDal.Instance.GetMaxCardNo() + 1).ToString().PadLeft(5, '0');
        }

        /// <summary>
        /// 添加新卡号
        /// </summary>
        /// <param name="cardId"></param>
        /// <param name="isSended">是否已发卡</param>
        /// <returns></returns>
        public void AddOrUpdate(string cardId, bool isSended)
        {
            // A card not found is inserted with ISAccess already on. A card that is found keeps
            // its row and CardNo; only ISAccess and IsSend are rewritten.
            var entity = Get(cardId);
            if (entity == null)
            {
                entity = new Model.CardlistModel();
                // The new CardNo is the highest existing CardNo plus one, padded to five digits,
                // e.g. a highest of "00007" gives "00008".
                entity.CardNo = NextCardNo();
                entity.CardID = cardId;
                entity.IsSend = isSended;
                entity.ISAccess = true;

                // The return value of the insert is ignored, so a failed insert goes unreported to
                // the caller.
                CardlistDal.Instance.InsertIdentityBy(entity, "id");
            }
            else
            {
                // Targets the found row by its ID and writes isSended as 1 or 0 into a raw SET
                // fragment. All other columns stay as stored.
                CardlistDal.Instance.UpdateFields("Cardlist", string.Format("ISAccess=1,IsSend={0}", isSended?1:0),string.Format(" AND ID={0}",entity.ID));
            }
        }

        /// <summary>
        /// 添加新卡号
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string AddCard(Model.CardlistModel model)
        {
            // r stays 0 unless an insert runs, so it also serves as the success test below. The
            // message starts out as the failure text.
            int r = 0;
            bool isSuccess = true;
            string message = "AddFailed";
            // Ids are padded with zeros on the left to 11 characters before the lookup and before
            // storing, so "12345" becomes "00000012345". Longer ids are left unchanged. The
            // caller's model is changed too, and a null CardID throws here.
            model.CardID = model.CardID.PadLeft(11, '0');

            // A duplicate is not inserted; the result reports failure with Data "0".
            if (Get(model.CardID) != null)
            {               
                message = "卡号已存在！";
                isSuccess = false;
            }
            else
            {
                // New cards start out not issued, not lost, not damaged and without access. Only
                // the card type is taken from the caller.
                Model.CardlistModel entity = new Model.CardlistModel();
                entity.CardNo = NextCardNo();
                entity.CardID = model.CardID;
                entity.IsSend = false;
                entity.IsLoss = false;
                entity.IsDmg = false;
                entity.ISAccess = false;
                entity.CardType = model.CardType;
                r = CardlistDal.Instance.InsertIdentityBy(entity, "id");
            }

            // Only a positive insert count switches the message to AddSuccess and sets success.
            // Data carries r either way.
            if (r > 0)
            {
                message = "AddSuccess";
                isSuccess = true;
            }

            JsonMessage resultMsg = new JsonMessage()
            {
                Data = r.ToString(),
                Message = message,
                Success = isSuccess
            };

            // The caller receives the JSON text produced by JsonMessage.ToString, not the object.
            return resultMsg.ToString();
        }

        #region 发卡
        /// <summary>
        /// 获取一个可用的卡
        /// </summary>
        /// <param name="isWG26">是否采用WG26</param>
        /// <returns></returns>
        public string GetNewCard(bool isWG26=false)
        {
            //有人使用过的卡
            List<Model.CardlistModel> cardHasBeenUsed = CardlistDal.Instance.GetAll().OrderBy(x => x.CardID).ToList();
            // The list is sorted by CardID, so an id made only of zeros (or an empty id) comes
            // first. It is dropped here so it is never handed out. Only the first entry is
            // checked, so at most one such row is removed.
            if (cardHasBeenUsed.Count > 0 && string.IsNullOrEmpty(cardHasBeenUsed.First().CardID.TrimStart('0')))
            {
                cardHasBeenUsed.RemoveAt(0);
            }
            // An existing card that has not been issued takes priority over generating a new id.
            // It is returned as-is, without any write.
            var card = cardHasBeenUsed.FirstOrDefault(x=>x.IsSend==false);
            if (card!=null)
            {
                //已使用，未在卡库发过的卡(退卡)
                return  card.CardID;
            }

            //寻找一个没人使用过的卡
            Int32 Region = 0; //系统代码(范围：0-255)
            Int32 Floor = 0; //第几层(范围：0-254)
            Int32 Position = 1; //第几个卡(范围：0-65535)
            // Candidates are Region in 3 digits, then Floor in 3 digits, then Position in 5
            // digits. The search starts at "00000000001"; for example, Region 0, Floor 2, Position
            // 17 gives "00000200017".
            string cardID = string.Empty;
            while (true)
            {
                cardID = Region.ToString().PadLeft(3, '0') + Floor.ToString().PadLeft(3, '0') + Position.ToString().PadLeft(5, '0');
                // An id that is not in the table is inserted as an unissued type-0 card and
                // returned. If the insert reports no row, an empty string is returned and the
                // search stops.
                if (cardHasBeenUsed.FirstOrDefault(x => x.CardID == cardID) == null)
                {
                    //新卡
                    Model.CardlistModel entity = new Model.CardlistModel();
                    // CardNo is the highest existing CardNo plus one, padded to five digits; with
                    // "00041" the highest it is "00042". Numbers above 99999 give six digits.
                    entity.CardNo = NextCardNo();
                    entity.CardID = cardID;
                    entity.IsSend = false;
                    entity.IsLoss = false;
                    entity.IsDmg = false;
                    entity.ISAccess = false;
                    entity.CardType = 0;
                    if (CardlistDal.Instance.InsertIdentityBy(entity, "id") > 0)
                    {
                        return cardID;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else if (cardHasBeenUsed.FirstOrDefault(x => x.CardID == cardID).IsSend == false)
                {
                    //已使用，未在卡库发过的卡
                    return cardHasBeenUsed.FirstOrDefault(x => x.CardID == cardID).CardID;
                }
                else
                {
                    //寻找下一张卡
                    Position++;
                    // Position wraps to 0 after 65535 and moves on to the next floor; Floor wraps
                    // to 0 after 254. For example, if Region 0, Floor 0, Position 65535 is taken,
                    // the next candidate is "00000100000". After a wrap, position 0 is tried as
                    // well.
                    if (Position > 65535)
                    {
                        Position = 0;
                        Floor++;
                        if (Floor > 254)
                        {
                            Floor = 0;
                            if (isWG26)//如果采用WG26卡号需要超出范围停止
                            {
                                // With WG26 the search never leaves region 000: running out of
                                // floors ends it with a logged error and an empty result.
                                LogHelper.logger.Error("GetNewCard,卡号超出范围");
                                return string.Empty;
                            }
                            else
                            {
                                Region++;
                            }
                        }
                        //超出范围不再寻找
                        if (Region > 255)
                        {
                            // Region 256 would need a fourth digit in its part of the id, so the
                            // search ends once region 255 has been used up.
                            break;
                        }
                    }
                }
            }
            // Reached only through the break above. Callers get the same empty string as in the
            // WG26 stop, so they cannot tell the two apart.
            LogHelper.logger.Error("GetNewCard,卡号超出范围");
            return string.Empty;
        }

        /// <summary>
        /// Takes a comma-separated list and inserts each id that is not already stored. Unlike the
        /// model overload, it does no zero padding. r keeps only the last insert's count, and
        /// isSuccess follows the last id handled. With "A,B" where A exists and B is new, the
        /// result is AddSuccess with success true; with B existing and A new, it is AddSuccess with
        /// success false.
        /// </summary>
        public string AddCard(string cardids)
        {
            int r = 0;
            bool isSuccess = true;
            string message = "AddFailed";
            var series = cardids.Split(',');
            for (var i = 0; i < series.Length; i++)
            {
                if (Get(series[i].ToString()) != null)
                {
                    message = "卡号已存在！";
                    isSuccess = false;
                }
                else
                {
                    Model.CardlistModel entity = new Model.CardlistModel();
                    entity.CardNo = NextCardNo();
                    entity.CardID = series[i].ToString();
                    entity.IsSend = false;
                    entity.IsLoss = false;
                    entity.IsDmg = false;
                    entity.ISAccess = false;
                    entity.CardType = 0;
                    r = CardlistDal.Instance.InsertIdentityBy(entity, "id");
                    isSuccess = true;
                }
            }
         
            if (r > 0)
            {
                message = "AddSuccess";
            }

            JsonMessage resultMsg = new JsonMessage()
            {
                Data = r.ToString(),
                Message = message,
                Success = isSuccess
            };

            return resultMsg.ToString();
        }
        #endregion

        public IEnumerable<Model.CardlistModel> GetCardList()
        {
            // Passes straight through to the DAL query.
            return CardlistDal.Instance.GetCardList();
        }

        #region 发卡
        /// <summary>
        /// 发卡(绑定人员)
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string IssueCard(Model.EmployeeModel model)
        {
            // Handles the four slots CardID to CardID4 in order, each on its own. A card that is
            // already issued adds an "in use" text. An unissued card is bound to the employee and
            // marked issued. An unknown card is first inserted, then bound. r ends up holding the
            // result of the last DAL call made.
            int r = 0;
            string message = string.Empty;

            // The writes in the try block share the ambient transaction as far as the DAL
            // connections enlist in it. Disposing the scope without Complete aborts that
            // transaction.
            using (var scope = new System.Transactions.TransactionScope())
            {
                try
                {
                    if (!string.IsNullOrEmpty(model.CardID))
                    {
                        var cardEntity = Get(model.CardID);
                        if (cardEntity != null)
                        {
                            // An issued card is skipped with a message, and the later slots are
                            // still processed.
                            if (cardEntity.IsSend)
                            {
                                message = "卡1已被使用！";
                            }
                            else
                            {
                                // The employee slot is written first, then the card is marked
                                // issued. Only the count from that marking is tested. The inner
                                // null check repeats the outer one, so it always passes here.
                                r = EmployeeDal.Instance.UpdateCardidToIsStatus1(model);
                                if (!string.IsNullOrEmpty(model.CardID))
                                {
                                    r = CardlistDal.Instance.UpdateCardidById(model.CardID, 1);
                                    // The Employee_CzwDal rights update happens only for slot 1;
                                    // the other slots never call it.
                                    Employee_CzwDal.Instance.UpdateEmpCompetenceCard(model.EmpID, model.CardID);
                                }
                                if (r <= 0)
                                {
                                    message = "发卡1失败！";
                                }
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(model.CardID))
                            {
                                // The new CardNo is copied into model.CardNo so the employee
                                // update that follows can carry it. Slots 2 to 4 overwrite that
                                // same field with their own new number.
                                Model.CardlistModel entity = new Model.CardlistModel();
                                entity.CardNo = NextCardNo();
                                entity.CardID = model.CardID;
                                entity.IsSend = false;
                                entity.IsLoss = false;
                                entity.IsDmg = false;
                                entity.ISAccess = false;
                                entity.CardType = 0;
                                r = CardlistDal.Instance.InsertIdentityBy(entity, "id");
                                model.CardNo = entity.CardNo;
                            }
                            // r is overwritten here, so a failed insert shows up only through the
                            // later calls.
                            r = EmployeeDal.Instance.UpdateCardidToIsStatus1(model);
                            if (!string.IsNullOrEmpty(model.CardID))
                            {
                                r = CardlistDal.Instance.UpdateCardidById(model.CardID, 1);
                                Employee_CzwDal.Instance.UpdateEmpCompetenceCard(model.EmpID, model.CardID);
                            }
                            if (r <= 0)
                            {
                                message = "发卡1失败！";
                            }
                        }
                    }
                    // Slot 2 repeats the slot 1 steps, but appends its texts with += so messages
                    // from several slots add up.
                    if (!string.IsNullOrEmpty(model.CardID2))
                    {
                        var cardEntity = Get(model.CardID2);
                        if (cardEntity != null)
                        {
                            if (cardEntity.IsSend)
                            {
                                message += "卡2已被使用！";
                            }
                            else
                            {
                                r = EmployeeDal.Instance.UpdateCardidToIsStatus2(model);
                                if (!string.IsNullOrEmpty(model.CardID2))
                                {
                                    r = CardlistDal.Instance.UpdateCardidById(model.CardID2, 1);
                                }
                                if (r <= 0)
                                {
                                    message += "发卡2失败！";
                                }
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(model.CardID2))
                            {
                                Model.CardlistModel entity = new Model.CardlistModel();
                                entity.CardNo = NextCardNo();
                                entity.CardID = model.CardID2;
                                entity.IsSend = false;
                                entity.IsLoss = false;
                                entity.IsDmg = false;
                                entity.ISAccess = false;
                                // The card type follows the slot: 0, 1, 2 and 3 for CardID through
                                // CardID4.
                                entity.CardType = 1;
                                r = CardlistDal.Instance.InsertIdentityBy(entity, "id");
                                model.CardNo = entity.CardNo;
                            }
                            r = EmployeeDal.Instance.UpdateCardidToIsStatus2(model);
                            if (!string.IsNullOrEmpty(model.CardID2))
                            {
                                r = CardlistDal.Instance.UpdateCardidById(model.CardID2, 1);
                            }
                            if (r <= 0)
                            {
                                message += "发卡2失败！";
                            }
                        }
                    }
                    // Slot 3 repeats the same steps with its own employee update and card type 2.
                    if (!string.IsNullOrEmpty(model.CardID3))
                    {
                        var cardEntity = Get(model.CardID3);
                        if (cardEntity != null)
                        {
                            if (cardEntity.IsSend)
                            {
                                message += "卡3已被使用！";
                            }
                            else
                            {
                                r = EmployeeDal.Instance.UpdateCardidToIsStatus3(model);
                                if (!string.IsNullOrEmpty(model.CardID3))
                                {
                                    r = CardlistDal.Instance.UpdateCardidById(model.CardID3, 1);
                                }
                                if (r <= 0)
                                {
                                    message += "发卡3失败！";
                                }
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(model.CardID3))
                            {
                                Model.CardlistModel entity = new Model.CardlistModel();
                                entity.CardNo = NextCardNo();
                                entity.CardID = model.CardID3;
                                entity.IsSend = false;
                                entity.IsLoss = false;
                                entity.IsDmg = false;
                                entity.ISAccess = false;
                                entity.CardType = 2;
                                r = CardlistDal.Instance.InsertIdentityBy(entity, "id");
                                model.CardNo = entity.CardNo;
                            }
                            r = EmployeeDal.Instance.UpdateCardidToIsStatus3(model);
                            if (!string.IsNullOrEmpty(model.CardID3))
                            {
                                r = CardlistDal.Instance.UpdateCardidById(model.CardID3, 1);
                            }
                            if (r <= 0)
                            {
                                message += "发卡3失败！";
                            }
                        }
                    }
                    // Slot 4 repeats the same steps with its own employee update and card type 3.
                    if (!string.IsNullOrEmpty(model.CardID4))
                    {
                        var cardEntity = Get(model.CardID4);
                        if (cardEntity != null)
                        {
                            if (cardEntity.IsSend)
                            {
                                message += "卡4已被使用！";
                            }
                            else
                            {
                                r = EmployeeDal.Instance.UpdateCardidToIsStatus4(model);
                                if (!string.IsNullOrEmpty(model.CardID4))
                                {
                                    r = CardlistDal.Instance.UpdateCardidById(model.CardID4, 1);
                                }
                                if (r <= 0)
                                {
                                    message += "发卡4失败！";
                                }
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(model.CardID4))
                            {
                                Model.CardlistModel entity = new Model.CardlistModel();
                                entity.CardNo = NextCardNo();
                                entity.CardID = model.CardID4;
                                entity.IsSend = false;
                                entity.IsLoss = false;
                                entity.IsDmg = false;
                                entity.ISAccess = false;
                                entity.CardType = 3;
                                r = CardlistDal.Instance.InsertIdentityBy(entity, "id");
                                model.CardNo = entity.CardNo;
                            }
                            r = EmployeeDal.Instance.UpdateCardidToIsStatus4(model);
                            if (!string.IsNullOrEmpty(model.CardID4))
                            {
                                r = CardlistDal.Instance.UpdateCardidById(model.CardID4, 1);
                            }
                            if (r <= 0)
                            {
                                message += "发卡4失败！";
                            }
                        }
                    }
                    // Reached even when a slot reported "in use" or a failure text, because those
                    // do not throw. Writes for the other slots are therefore committed.
                    scope.Complete();
                }
                catch (Exception ex)
                {
                    // An exception replaces any messages collected so far, and the scope is
                    // disposed without being completed.
                    message = "添加失败" + ex.Message;
                }
            }
            // Success is judged by an empty message, not by r. If all four ids are empty, the
            // result is success with Data "0".
            if (string.IsNullOrEmpty(message))
            {
                JsonMessage resultMsg = new JsonMessage()
                {
                    Data = r.ToString(),
                    Message = "发卡成功",
                    Success = true
                };

                return resultMsg.ToString();
            }
            else
            {
                JsonMessage resultMsg = new JsonMessage()
                {
                    Data = r.ToString(),
                    Message = message,
                    Success = false
                };

                return resultMsg.ToString();
            }
        }
        #endregion



        #region 退卡
        /// <summary>
        /// 删除人及此人下卡的人员权限
        /// </summary>
        /// <param name="EmpID"></param>
        /// <param name="CardID"></param>
        /// <param name="CardID2"></param>
        /// <param name="CardID3"></param>
        /// <param name="CardID4"></param>
        /// <param name="faceclient"></param>
        /// <returns></returns>
        public string RecedeCard(int EmpID, string CardID, string CardID2, string CardID3, string CardID4, Socket faceclient)
        {
            // RecedeCard clears each named slot on the employee, clears the card's loss flag,
            // marks it unissued and removes its device rights. Unlike IssueCard, there is no
            // transaction here.
            int result = 0;
            string message = "退卡失败";
            //更新表Employee
            var empEntity = EmployeeDal.Instance.GetWhere(string.Format(" AND EmpID={0}", EmpID)).FirstOrDefault();
            // An unknown employee returns plain text "退卡失败", not JSON, so callers receive two
            // different result shapes.
            if (empEntity == null)
            {
                return message;
            }
            // This model carries empty values used to clear the slots. CardID2 to CardID4 are set
            // to empty only when their slot is being cleared.
            Model.EmployeeModel model = new Model.EmployeeModel();
            model.EmpID = EmpID;
            model.CardID = "";
            model.CardNo = "";
            model.IsDoor = false;
            try
            {
                if (!string.IsNullOrEmpty(CardID))
                {
                    // Rights for the 683 system are queued only for slot 1, and only when the
                    // config value IsHandle683Competence is exactly "True".
                    result = EmployeeDal.Instance.UpdateCardidById1(model);
                    result = CardlistDal.Instance.UpdateIsLossById(CardID, 0);
                    result = CardlistDal.Instance.UpdateCardidById(CardID, 0);
                    DeleteCompetence(CardID, faceclient, empEntity);
                    if (ConfigHelper.GetValue("IsHandle683Competence") == "True")
                    {
                        RightDown683Bll.Instance.AddRightDown683(EmpID, CardID, empEntity.EmpNo);
                    }
                    message = "退卡成功！";
                }
                // Slots 2 to 4 repeat the same clearing and rights removal, without the 683 step.
                if (!string.IsNullOrEmpty(CardID2))
                {
                    model.CardID2 = "";
                    result = EmployeeDal.Instance.UpdateCardidById2(model);
                    result = CardlistDal.Instance.UpdateIsLossById(CardID2, 0);
                    result = CardlistDal.Instance.UpdateCardidById(CardID2, 0);
                    DeleteCompetence(CardID2, faceclient, empEntity);
                    message = "退卡成功！";
                }
                if (!string.IsNullOrEmpty(CardID3))
                {
                    model.CardID3 = "";
                    result = EmployeeDal.Instance.UpdateCardidById3(model);
                    result = CardlistDal.Instance.UpdateIsLossById(CardID3, 0);
                    result = CardlistDal.Instance.UpdateCardidById(CardID3, 0);
                    DeleteCompetence(CardID3, faceclient, empEntity);
                    message = "退卡成功！";
                }
                if (!string.IsNullOrEmpty(CardID4))
                {
                    model.CardID4 = "";
                    result = EmployeeDal.Instance.UpdateCardidById4(model);
                    result = CardlistDal.Instance.UpdateIsLossById(CardID4, 0);
                    result = CardlistDal.Instance.UpdateCardidById(CardID4, 0);
                    DeleteCompetence(CardID4, faceclient, empEntity);
                    message = "退卡成功！";
                }
            }
            catch (Exception ex)
            {
                // Writes made before the exception stay in place, and the failure is logged.
                message = "设置失败" + ex.Message;
                LogHelper.logger.Error(ex);
            }

            // Success depends on the last DAL count, not on the message. With all four ids empty,
            // the result is 0, "退卡失败" and success false.
            JsonMessage resultMsg = new JsonMessage()
            {
                Data = result.ToString(),
                Message = message,
                Success = result > 0
            };

            return resultMsg.ToString();
        }
        #endregion

        /// <summary>
        /// 换卡
        /// </summary>
        /// <param name="EmpID"></param>
        /// <param name="newCardID"></param>
        /// <param name="oldCardID"></param>
        /// <param name="cardIndex"></param>
        /// <param name="faceclient"></param>
        /// <param name="ftp"></param>
        /// <returns></returns>
        public bool ExchangeCard(int EmpID, string newCardID, string oldCardID, int cardIndex, Socket faceclient, FTP ftp)
        {
            // The exchange runs in this order: check the inputs, update the old slot and release
            // the old card, remove and disable the old rights, issue the new card, move the rights
            // over, then enable them.
            if (string.IsNullOrEmpty(oldCardID) || string.IsNullOrEmpty(newCardID))
            {
                return false;
            }
            //先修改当前持卡人的卡信息
            Model.EmployeeModel model = new Model.EmployeeModel();
            model.EmpID = EmpID;
            model.IsDoor = false;

            // Rejects a new card that is already issued, before anything is written.
            if (IsCardUsed(newCardID))
            {
                return false;
            }
            try
            {
                // The old id is passed in the chosen slot to the matching EmployeeDal update. A
                // cardIndex outside 1 to 4 updates no slot, but the old card is still released
                // below.
                if (cardIndex == 1)
                {
                    model.CardID = oldCardID;
                    EmployeeDal.Instance.UpdateCardidById1(model);
                }
                else if (cardIndex == 2)
                {
                    model.CardID2 = oldCardID;
                    EmployeeDal.Instance.UpdateCardidById2(model);
                }
                else if (cardIndex == 3)
                {
                    model.CardID3 = oldCardID;
                    EmployeeDal.Instance.UpdateCardidById3(model);
                }
                else if (cardIndex == 4)
                {
                    model.CardID4 = oldCardID;
                    EmployeeDal.Instance.UpdateCardidById4(model);
                }
                //更新挂失状态
                CardlistDal.Instance.UpdateIsLossById(oldCardID, 0);
                // The old card is left not lost and unissued, so GetNewCard can hand it out again.
                CardlistDal.Instance.UpdateCardidById(oldCardID, 0);

                //分为两类：自动上传  和   模板上传的方式的区分
                var entCompetens = EmpCompetenceListDal.Instance.GetWhere(string.Format(" AND CardNo='{0}'", oldCardID.Replace("'", "''"))).FirstOrDefault();
                // Whether the old card has a personal rights entry picks the route for removing
                // rights here and for re-adding them further down.
                if (entCompetens != null)
                {
                    //自动上传  >> 先删除 >> 等自动上传任务触发
                    FaceTaskBll.DeleteDevCompetenceFaceByEmpID(oldCardID, faceclient);
                }
                else
                {
                    //模板上传的方式
                    // 先删除权限模板下发的人
                    FaceTaskBll.DeletePublicCompetenceFaceByCardID(oldCardID, faceclient);
                }
                // Returns a comma-separated list of template grant ids, or an empty string in the
                // personal route or when no employee is found for the card. That value decides
                // whether the template rights are moved later.
                string results = UpdateCompetenceStatus(oldCardID, true);

                //修改权限信息
                Model.EmployeeModel updateModel = new Model.EmployeeModel();
                // Only the chosen slot is filled in, so IssueCard handles just that one card. Door
                // and check flags are switched on for the new card.
                updateModel.EmpID = EmpID;
                if (cardIndex == 1)
                {
                    updateModel.CardID = newCardID;
                }
                else if (cardIndex == 2)
                {
                    updateModel.CardID2 = newCardID;
                }
                else if (cardIndex == 3)
                {
                    updateModel.CardID3 = newCardID;
                }
                else if (cardIndex == 4)
                {
                    updateModel.CardID4 = newCardID;
                }
                updateModel.IsDoor = true;
                updateModel.IsCheck = true;
                // Issues the new card in the same slot. If the new card did not end up issued,
                // the access moves below are skipped and the exchange fails.
                IssueCard(updateModel);
                if (!IsCardUsed(newCardID))
                {
                    return false;
                }

                // Personal route: the rights record is re-keyed to the new card number, and the
                // employee's face data is sent to the devices as a batch.
                if (entCompetens != null)
                {
                    EmpCompetenceListDal.Instance.UpdateCardNo(oldCardID, newCardID);
                    FaceTaskBll.DownLoadFaceBatch(new List<Model.EmployeeModel> { updateModel }, faceclient, ftp);
                }
                else
                {
                    //模板上传的方式,修改模板权限的卡号
                    if (!string.IsNullOrEmpty(results))
                    {
                        // Template grants are re-keyed and sent again only when the disable step
                        // found grant ids for the old card.
                        CompetenceListAuthorityEmployeeDal.Instance.UpdateCardNo(oldCardID, newCardID);
                        FaceTaskBll.DownLoadPublicFaceBatch(new List<Model.EmployeeModel> { updateModel }, faceclient, ftp);
                    }
                }

                // Re-enables the rights now held under the new card; the returned id list is not
                // needed here.
                UpdateCompetenceStatus(newCardID, false);
                return true;

            }
            catch (Exception ex)
            {
                // Steps finished before the exception stay in place; the caller only sees false.
                LogHelper.logger.Error(ex);
                return false;
            }
        }
        /// <summary>
        /// 删除卡关联人员个人权限
        /// </summary>
        /// <param name="CardID"></param>
        /// <param name="faceclient"></param>
        /// <param name="emp"></param>
        private void DeleteCompetence(string CardID, Socket faceclient, Model.EmployeeModel emp)
        {
            //自动上传  >> 先删除 >> 等自动上传任务触发
            var entCompetens = EmpCompetenceListDal.Instance.GetWhere(string.Format(" AND CardNo='{0}'", CardID.Replace("'", "''"))).FirstOrDefault();
            // Personal route: the face is removed from the devices, a rights download with disable
            // set is queued, and the personal rights row is deleted.
            if (entCompetens != null)
            {
                FaceTaskBll.DeleteDevCompetenceFaceByEmpID(CardID, faceclient);
                QuameNex.Access684.Bll.DeviceTaskBll.Instance.DownLoadDevCompetenceByCardID(CardID, true);
                EmpCompetenceListDal.Instance.Delete(entCompetens.EmpCompetenceID);
            }
            else
            {
                //模板上传的方式
                string empRightIds = string.Empty;

                //删除人员权限
                IEnumerable<CompetenceListAuthorityEmployeeModel> competenceList = CompetenceListAuthorityEmployeeDal.Instance.Get(CardID, emp.EmpID);
                // Template route: the employee's grants on this card are collected. If there are
                // none, nothing is changed.
                if (competenceList.Count() > 0)
                {
                    StringBuilder competence = new StringBuilder();
                    foreach (CompetenceListAuthorityEmployeeModel item in competenceList)
                    {
                        competence.Append(item.Id);
                        competence.Append(",");
                    }
                    // Drops the trailing comma, giving a list like "4,9,12". The count check
                    // guarantees at least one character is there to remove.
                    competence.Remove(competence.Length - 1, 1);
                    empRightIds = competence.ToString();

                    FaceTaskBll.DeletePublicCompetenceFaceByCardID(CardID, faceclient);
                    // Flag 1 is the same value UpdateCompetenceStatus passes when disabling
                    // rights.
                    CompetenceListAuthorityGroupBll.Instance.DownloadPermissonCommon(empRightIds, 1);
                    CompetenceListAuthorityEmployeeDal.Instance.DeleteByIDs(empRightIds);
                }
            }
        }

        /// <summary>
        /// 删除公共卡权限
        /// </summary>
        /// <param name="CardID"></param>
        /// <param name="empRightIds"></param>
        private void DeletePublicComp(string CardID, string empRightIds)
        {
            // Queues a DelUserInfo task for every device in the permission groups linked to the
            // given grants. empRightIds goes unquoted into an IN clause, so it must be a comma
            // list of numbers, like the one built by UpdateCompetenceStatus.
            try
            {
                List<int> groupIDs = new List<int>();
                //根据人员权限关系ID取得权限ID
                IEnumerable<CompetenceListAuthorityRightModel> competRightModel = CompetenceListAuthorityRightDal.Instance.GetAll(" and EmployeeRightId in (" + empRightIds + ")");
                if (competRightModel != null)
                {
                    // A group shared by several grants is counted once, so each device is asked to
                    // delete the card only once per group list.
                    groupIDs.AddRange(competRightModel.Select(s => s.CompetenceListAuthorityGroupId).Distinct());
                }

                if (groupIDs.Count == 0)
                {
                    // No linked groups means no devices to notify, so nothing is queued.
                    return;
                }
                var devIDs = CompetenceListAuthorityDal.Instance.GetDevices(string.Join(",", groupIDs));

                foreach (var devid in devIDs)
                {
                    //实例化待发送实体
                    QuameNex.Access684.Model.DeviceTaskModel devTask = new QuameNex.Access684.Model.DeviceTaskModel();
                    //指令
                    devTask.TaskCommand = "DelUserInfo";
                    //任务名称
                    devTask.TaskName = "删除人员权限-公共";
                    devTask.ActionType = true;
                    devTask.TaskStatus = 0;
                    devTask.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                    // Devices not found in the device list are skipped without a log entry.
                    QuameNex.Access684.Model.DeviceListModel devInfo = QuameNex.Access684.Dal.DeviceListDal.Instance.Get(devid.ToString(), "deviceid");
                    if (devInfo != null)
                    {
                        // A card id for which GenerateCardID gives an empty result is skipped for
                        // that device.
                        string cardHEX = FunTools.GenerateCardID(CardID);
                        if (!string.IsNullOrEmpty(cardHEX))
                        {
                            devTask.DeviceID = devid;
                            devTask.DeviceSerialNumber = devInfo.DeviceSerialNumber;
                            // The JSON is built by concatenating strings:
                            // {"TabCommand":[{"DelUserInfo":"<value>"}]}.
                            devTask.TaskContents =
                                "{\"TabCommand\":[{\"DelUserInfo\":\"" + cardHEX + "\"}]}";

                            //添加数据库任务触发表
                            QuameNex.Access684.Dal.DeviceTaskDal.Instance.InsertIdentityBy(devTask, "taskid");
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
            }
        }

        /// <summary>
        /// 增加设备权限
        /// </summary>
        /// <param name="CardID"></param>
        /// <param name="empRightIds"></param>
        private void AddPublicComp(string CardID, string empRightIds, bool isUserNoMode)
        {
            // Uses the same group and device lookup as DeletePublicComp. For each device it
            // fetches the rights rows for these grants, splits them into packs, converts each
            // row's CardID, and queues one SetEmpCompetence task per pack.
            try
            {
                List<int> groupIDs = new List<int>();
                //根据人员权限关系ID取得权限ID
                IEnumerable<CompetenceListAuthorityRightModel> competRightModel = CompetenceListAuthorityRightDal.Instance.GetAll(" and EmployeeRightId in (" + empRightIds + ")");
                if (competRightModel != null)
                {
                    groupIDs.AddRange(competRightModel.Select(s => s.CompetenceListAuthorityGroupId).Distinct());
                }

                if (groupIDs.Count == 0)
                {
                    return;
                }
                var devIDs = CompetenceListAuthorityDal.Instance.GetDevices(string.Join(",", groupIDs));

                foreach (var devid in devIDs)
                {
                    //实例化待发送实体
                    QuameNex.Access684.Model.DeviceTaskModel devTask = new QuameNex.Access684.Model.DeviceTaskModel();
                    //指令
                    devTask.TaskCommand = "SetEmpCompetence";
                    //任务名称
                    devTask.TaskName = "设置人员权限-公共";
                    devTask.ActionType = true;
                    devTask.TaskStatus = 0;
                    devTask.TaskSetTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                    QuameNex.Access684.Model.DeviceListModel devInfo = QuameNex.Access684.Dal.DeviceListDal.Instance.Get(devid.ToString(), "deviceid");
                    if (devInfo != null)
                    {
                        // Parts that are not numbers become 0 through ConvertHelper.ToInt32's
                        // default.
                        var rightIds = empRightIds.Split(',').Select(x => ConvertHelper.ToInt32(x, 0)).ToArray();
                        //得到待发送的数据
                        DataTable takdDataTable =
                            CompetenceListAuthorityBll.Instance.FindCompetenceListAuthorityEmployeeDataTable(devid,
                                rightIds);

                        if (takdDataTable != null && takdDataTable.Rows.Count > 0)
                        {                            
                            //拆分任务,每包定在100条
                            List<DataTable> splitTables = DataTableHelper.SplitDataTable(takdDataTable, 100);
                            for (int i = 0; i < splitTables.Count; i++)
                            {
                                foreach (DataRow row in splitTables[i].AsEnumerable())
                                {
                                    row.SetField<string>("CardID", FunTools.GenerateCardID(row["CardID"].ToString()));
                                }

                                // The same task object is reused for every pack; only TaskContents
                                // changes between inserts.
                                devTask.DeviceID = devid;
                                devTask.DeviceSerialNumber = devInfo.DeviceSerialNumber;
                                devTask.TaskContents =
                                   JSONhelper.DataTableToNameJson("TabUserPermInfo", splitTables[i]);
                                // Replaces the text True and False with 1 and 0 throughout the
                                // whole JSON string.
                                devTask.TaskContents = devTask.TaskContents.Replace("True", "1").Replace("False", "0");

                                //添加数据库任务触发表
                                QuameNex.Access684.Dal.DeviceTaskDal.Instance.InsertIdentityBy(devTask, "taskid");
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(ex);
            }
        }

        /// <summary>
        /// 修改权限状态
        /// </summary>
        /// <param name="CardID"></param>
        /// <returns></returns>
        private string UpdateCompetenceStatus(string CardID, bool disable)
        {
            // Returns the template grant ids it changed, or an empty string. ExchangeCard relies
            // on this to decide whether template rights must be moved.
            string empRightIds = string.Empty;
            string _where = string.Format(" AND CardNo='{0}'", CardID.Replace("'", "''"));

            var emp = EmployeeBll.Instance.GetByCardID(CardID);
            if (emp == null)
            {
                // A card with no employee bound to it changes nothing.
                return string.Empty;
            }

            //自动上传的方式
            if (EmpCompetenceListDal.Instance.GetWhere(_where).ToList().Count > 0)
            {
                // Personal route: rights are sent down with the disable flag, and the card's
                // competence flag is stored as 1 or 0. This route returns an empty string.
                QuameNex.Access684.Bll.DeviceTaskBll.Instance.DownLoadDevCompetenceByCardID(CardID, disable);
                CardlistDal.Instance.UpdateEmpCompetenceBy(CardID, disable ? 1 : 0);
            }
            else
            {
                //模板上传的方式
                IEnumerable<CompetenceListAuthorityEmployeeModel> competenceList = CompetenceListAuthorityEmployeeDal.Instance.Get(CardID, emp.EmpID);
                // Template route: works only when the employee holds grants on this card.
                if (competenceList.Count() > 0)
                {
                    StringBuilder competence = new StringBuilder();
                    foreach (CompetenceListAuthorityEmployeeModel item in competenceList)
                    {
                        competence.Append(item.Id);
                        competence.Append(",");
                    }
                    competence.Remove(competence.Length - 1, 1);
                    empRightIds = competence.ToString();
                    // The stored status is changed first, then the device command is sent, with 1
                    // meaning disable and 0 meaning enable.
                    CompetenceListAuthorityEmployeeDal.Instance.UpdateStatus(CardID, disable);
                    //发送命令到设备执行权限状态修改
                    CompetenceListAuthorityGroupBll.Instance.DownloadPermissonCommon(empRightIds, disable ? 1 : 0);
                }
            }
            

            return empRightIds;
        }

        #region 设置卡状态 挂失、解挂

        public string LockCard(string CardID, string CardID2, string CardID3, string CardID4)
        {
            // Every non-empty slot gets loss flag 1 and has its rights disabled. Success depends
            // on the last UpdateIsLossById count, while the message only shows that some slot was
            // handled.
            int result = 0;
            string message = "挂失失败！";

            // The flag writes share the ambient transaction as far as the DAL enlists them. Device
            // commands sent along the way are not undone by it.
            using (var scope = new System.Transactions.TransactionScope())
            {
                try
                {
                    if (!string.IsNullOrEmpty(CardID))
                    {
                        result = CardlistDal.Instance.UpdateIsLossById(CardID, 1);
                        UpdateCompetenceStatus(CardID, true);
                        message = "挂失成功！";
                    }
                    if (!string.IsNullOrEmpty(CardID2))
                    {
                        result = CardlistDal.Instance.UpdateIsLossById(CardID2, 1);
                        UpdateCompetenceStatus(CardID2, true);
                        message = "挂失成功！";
                    }
                    if (!string.IsNullOrEmpty(CardID3))
                    {
                        result = CardlistDal.Instance.UpdateIsLossById(CardID3, 1);
                        UpdateCompetenceStatus(CardID3, true);
                        message = "挂失成功！";
                    }
                    if (!string.IsNullOrEmpty(CardID4))
                    {
                        result = CardlistDal.Instance.UpdateIsLossById(CardID4, 1);
                        UpdateCompetenceStatus(CardID4, true);
                        message = "挂失成功！";
                    }
                    // Committed only when no slot threw an exception.
                    scope.Complete();
                }
                catch (Exception ex)
                {
                    // The scope is disposed without completing, and result keeps whatever count it
                    // held before the failure.
                    message = "设置失败" + ex.Message;
                    LogHelper.logger.Error(ex);
                }
            }

            JsonMessage resultMsg = new JsonMessage()
            {
                Data = result.ToString(),
                Message = message,
                Success = result > 0
            };

            return resultMsg.ToString();
        }

        public string UntieCard(string CardID, string CardID2, string CardID3, string CardID4)
        {
            // Mirrors LockCard: each non-empty slot gets loss flag 0 and its rights re-enabled,
            // and the last count decides success.
            int result = 0;
            string message = "解挂失败！";

            using (var scope = new System.Transactions.TransactionScope())
            {
                try
                {
                    if (!string.IsNullOrEmpty(CardID))
                    {
                        result = CardlistDal.Instance.UpdateIsLossById(CardID, 0);
                        UpdateCompetenceStatus(CardID, false);
                        message = "解挂成功！";
                    }
                    if (!string.IsNullOrEmpty(CardID2))
                    {
                        result = CardlistDal.Instance.UpdateIsLossById(CardID2, 0);
                        UpdateCompetenceStatus(CardID2, false);
                        message = "解挂成功！";
                    }
                    if (!string.IsNullOrEmpty(CardID3))
                    {
                        result = CardlistDal.Instance.UpdateIsLossById(CardID3, 0);
                        UpdateCompetenceStatus(CardID3, false);
                        message = "解挂成功";
                    }
                    if (!string.IsNullOrEmpty(CardID4))
                    {
                        result = CardlistDal.Instance.UpdateIsLossById(CardID4, 0);
                        UpdateCompetenceStatus(CardID4, false);
                        message = "解挂成功！";
                    }
                    // Committed only when no slot threw an exception.
                    scope.Complete();
                }
                catch (Exception ex)
                {
                    // The scope is disposed without completing, and the error is logged.
                    message = "设置失败：" + ex.Message;
                    LogHelper.logger.Error(ex);
                }
            }

            JsonMessage resultMsg = new JsonMessage()
            {
                Data = result.ToString(),
                Message = message,
                Success = result > 0
            };

            return resultMsg.ToString();
        }

        #endregion

        #region 设置使能状态
        public Model.CardEnableStatus GetEnableStatus()
        {
            // Passes straight through; the status is read from the DAL as-is.
            return CardlistDal.Instance.GetEnableStatus();
        }
        #endregion
    }
}
