/*
 * Manages CompetenceListD rows, each linking a device to a competence group under a
 * CompetenceGroupDID, together with the competence groups and CompetenceList door entries behind
 * those links. AddBatchCompenteneD and IsExistsHistoryData both parse a "devices<>device-door
 * pairs" string with GetDataSplitting. Both then call SaveCompetenceGroup to find or create one
 * group per device. The batch add then writes door entries through SaveCompetenceList and device
 * links through SaveCompetenceListD inside one transaction, while the existence check reports
 * device-door pairs that already have entries. GetDeviceWithDoorTree builds an area/device/door
 * tree as JSON, and the remaining methods pass through to the data layer or delete links along
 * with their groups.
 */
using QuameNex.Access684.Dal;
using QuameNex.Access684.Model;
using QuameNex.Common;
using QuameNex.Common.Provider;
using System;
using System.Collections.Generic;
using System.Linq;
using QuameNex.Model;
using System.Transactions;
using QuameNex.Common.Data;
using System.Data.SqlClient;
using QuameNex.Bll;

namespace QuameNex.Access684.Bll
{
    /// <summary>
    /// Holds no fields of its own; all reads and writes go through the Dal singletons.
    /// </summary>
    public class CompetenceListDBll
    {
        /// <summary>
        /// Returns the instance held by SingletonProvider for this type.
        /// </summary>
        public static CompetenceListDBll Instance
        {
            get { return SingletonProvider<CompetenceListDBll>.Instance; }
        }

        #region  
        /// <summary>
        /// Add, Update and Delete pass straight to CompetenceListDDal and return its integer result
        /// unchanged.
        /// </summary>
        public int Add(CompetenceListDModel model)
        {
            return CompetenceListDDal.Instance.Insert(model);
        }
        #endregion

        #region 
        public int Update(CompetenceListDModel model)
        {
            return CompetenceListDDal.Instance.Update(model);
        }
        #endregion

        #region 
        public int Delete(int keyid)
        {
            return CompetenceListDDal.Instance.Delete(keyid);
        }
        #endregion

        #region  
        /// <summary>
        /// Upserts one link per device/group pair under model.CompetenceGroupDID and returns a
        /// JsonMessage string with the last write's result as Data.
        /// </summary>
        public string AddCompetenceListD(CompetenceListDModel model, string devid,string groupid)
        {
            int resault = 0;
            string message = "AddFailed";

            // devid and groupid are parallel comma lists paired by index, so groupid needs at
            // least as many entries as devid or the indexing below throws.
            int[] devidarray = devid.Split(',').Select(n => PublicMethod.GetInt(n)).ToArray();
            int[] groupidarray = groupid.Split(',').Select(n => PublicMethod.GetInt(n)).ToArray();
            // A single listD instance is reused for every pair; only DeviceID and
            // CompetenceGroupID change per iteration.
            var listD = new CompetenceListDModel();
            listD.CompetenceGroupDID = model.CompetenceGroupDID;
            for (int i = 0; i < devidarray.Length; i++)
            {
                listD.DeviceID = devidarray[i];
                listD.CompetenceGroupID = groupidarray[i];
                // The upsert key is (DeviceID, CompetenceGroupDID): an existing link for that
                // device under this DID gets its group replaced rather than a second row.
                if (CompetenceListDDal.Instance.CountWhere(new { DeviceID = listD.DeviceID, CompetenceGroupDID = listD.CompetenceGroupDID }) > 0)
                {
                    resault = CompetenceListDDal.Instance.UpdateCompetenceListDTo(listD);
                }
                else
                {
                    // The insert returns the new identity, which becomes resault; only inserts are
                    // logged, updates are not.
                    resault = CompetenceListDDal.Instance.InsertIdentityBy(listD, "competencelistdid");
                    LogBll<CompetenceListDModel> log = new LogBll<CompetenceListDModel>();
                    // The caller's model, not listD, is stamped with the new ID and logged, so
                    // after several inserts it carries the ID of the most recent one.
                    model.CompetenceListDID = resault;
                    log.AddLog(model, "添加设备权限组列表");
                }
            }
            // Success reflects only the final pair: with devid "4,6", if 4 inserts but the update
            // for 6 returns 0, the reply is AddFailed.
            if (resault > 0)
                message = "AddSuccess";
            return new JsonMessage { Success = resault > 0, Data = resault.ToString(), Message = message }.ToString();
        }
        #endregion

        #region 
        /// <summary>
        /// Deletes each listed CompetenceListD row and, when its group still exists, that group and
        /// its CompetenceList rows; each ID gets its own transaction.
        /// </summary>
        public string DeleteCompetenceDList(string CompetenceListDIDS,string DeviceIDS,string CompetenceGroupIDS)
        {
            int resault = 0;
            string message = "DeleteFailed";
            string[] competencelistdid_array = CompetenceListDIDS.Split(',');
            int[] competencelistdids_int = competencelistdid_array.Select(n => PublicMethod.GetInt(n)).ToArray();
            int[] devid_array = DeviceIDS.Split(',').Select(n => PublicMethod.GetInt(n)).ToArray();
            int[] competencegourpid_array = CompetenceGroupIDS.Split(',').Select(n => PublicMethod.GetInt(n)).ToArray();

            for (int i = 0; i < competencelistdid_array.Length; i++)
            {
                // Earlier IDs whose scopes completed stay committed when a later ID fails and
                // breaks the loop.
                using (TransactionScope tsNew = new TransactionScope())
                {
                    try
                    {
                        // The row is read before deletion because its CompetenceGroupID is needed
                        // afterwards to remove the group.
                        CompetenceListDModel modelD = CompetenceListDDal.Instance.Get(competencelistdid_array[i], "CompetenceListDID");
                        resault = CompetenceListDDal.Instance.Delete(Convert.ToInt32(competencelistdid_array[i]), "competencelistdid");
                        if (resault > 0)
                        {
                          var coModel=  CompetenceGroupDal.Instance.Get(modelD.CompetenceGroupID.ToString(), "CompetenceGroupID");
                            if (coModel != null)
                            {
                                // Door entries that reference the group are removed before the
                                // group row itself.
                                CompetenceListDal.Instance.DeleteCompetenceListBy(modelD.CompetenceGroupID);
                                CompetenceGroupDal.Instance.Delete(modelD.CompetenceGroupID, "CompetenceGroupID");
                            }
                            message = "DeleteSuccess";
                            // Complete runs only on the success path; leaving the scope any other
                            // way disposes it uncompleted and rolls back that ID's deletes.
                            tsNew.Complete();
                        }
                        else
                        {
                            message = "DeleteFailed";
                            // A delete that affects no rows, or an exception, stops the whole
                            // batch.
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.logger.Error(ex);
                        resault = 0;
                        message = "DeleteFailed";
                        break;
                    }
                }
            }

            // resault and message describe the last ID processed, not the batch as a whole.
            return new JsonMessage { Success = resault > 0, Data = resault.ToString(), Message = message }.ToString();
        }
        #endregion

        #region 
        /// <summary>
        /// Builds a JSON list of root-area nodes whose children are devices (or sub-areas holding
        /// devices), each device carrying its doors as leaves.
        /// </summary>
        public string GetDeviceWithDoorTree(string searchDevice)
        {
            // Area visibility depends on whether the logged-in user is an admin.
            IEnumerable<AreaListModel> listAllArear = AreaListBll.Instance.GetAreaFileterList(LoginUtil._user.IsAdmin);
            IEnumerable<DeviceListModel> listAllDevices = DeviceListDal.Instance.GetAll();
            List<TreeDTO> tree = new List<TreeDTO>();

            // Roots are areas with AreaParentID 0.
            foreach (var item in listAllArear.Where(t => t.AreaParentID == 0))
            {
                TreeDTO treeDTO = new TreeDTO() { id = item.AreaID.ToString(), text = item.AreaName, state = "open", children = new System.Collections.Generic.List<TreeDTO>() };

                // A root without sub-areas lists its own devices; a root with sub-areas lists only
                // sub-areas, so devices assigned directly to such a root do not appear.
                if (!listAllArear.Where(t => t.AreaParentID == item.AreaID).Any())
                {
                    if (!string.IsNullOrEmpty(searchDevice))
                    {
                        // string.Contains is an ordinal, case-sensitive match; reassigning
                        // listAllDevices reapplies the same filter for later roots, which does not
                        // change the result.
                        listAllDevices = listAllDevices.Where(t => t.DeviceName.Contains(searchDevice));
                    }
                    GetDevice(searchDevice, listAllDevices, item, treeDTO);
                }
                else
                {
                    GetAreaDeviceList(listAllArear, listAllDevices, searchDevice, treeDTO, item);

                }
                tree.Add(treeDTO);
            }
            return JSONhelper.GetJsonFromObj(tree);

        }

        /// <summary>
        /// Appends to treeDTO.children one open node per device in the area, each holding a closed
        /// leaf for every door returned by DoorListDal.
        /// </summary>
        private void GetDevice(string searchDevice, IEnumerable<DeviceListModel> listAllDevices, AreaListModel item, TreeDTO treeDTO)
        {
            if (listAllDevices != null && listAllDevices.Count() > 0)
            {
                var deviceModel = listAllDevices.Where(t => t.AreaID == item.AreaID).ToList();
                listAllDevices.Where(t => t.AreaID == item.AreaID).ToList().ForEach(itemchild =>
                {
                    List<TreeDTO> chrentree = new List<TreeDTO>();
                    DoorListDal.Instance.GetDoorByDevIDList(itemchild.DeviceID).ToList().ForEach(children =>
                    {
                        // Door ids join device and door number, e.g. device 12 door 3 gives
                        // "12-3", which matches the pair format GetDataSplitting parses.
                        chrentree.Add(new TreeDTO { id = itemchild.DeviceID + "-" + children.DoorNo,text=children.DoorName.ToString(),children=null,state="close" });
                    });
                    treeDTO.children.Add(new TreeDTO { id = itemchild.DeviceID.ToString(), text = itemchild.DeviceName, children = chrentree, state = "open" });


                });

            }
        }

        /// <summary>
        /// Recursively adds every descendant area of areaModel, with its devices and doors, to the
        /// children of the one root node passed as tree.
        /// </summary>
        private void GetAreaDeviceList(IEnumerable<AreaListModel> listAllArear, IEnumerable<DeviceListModel> listAllDevices, string searchDevice, TreeDTO tree, AreaListModel areaModel)
        {

            if (listAllArear != null && listAllArear.Count() > 0)
            {
                if (!string.IsNullOrEmpty(searchDevice))
                {
                    listAllDevices = listAllDevices.Where(t => t.DeviceName.Contains(searchDevice));
                }
                // Each sub-area is added directly to the root's children before recursing, so
                // grandchildren appear beside their parents rather than nested under them.
                foreach (var itemArea in listAllArear.Where(t => t.AreaParentID == areaModel.AreaID))
                {
                    List<TreeDTO> rootArea = new List<TreeDTO>();
                    if (listAllDevices != null && listAllDevices.Count() > 0)
                    {
                        var equipment = listAllDevices.Where(t => t.AreaID == itemArea.AreaID).ToList();
                        listAllDevices.Where(t => t.AreaID == itemArea.AreaID).ToList().ForEach(item =>
                            {
                                List<TreeDTO> chrentree = new List<TreeDTO>();

                                DoorListDal.Instance.GetDoorByDevIDList(item.DeviceID).ToList().ForEach(children =>
                                {
                                    chrentree.Add(new TreeDTO { id = item.DeviceID + "-" + children.DoorNo, text=children.DoorName.ToString(),children = null,state="close" });

                                });
                                rootArea.Add(new TreeDTO { id = item.DeviceID.ToString(), text = item.DeviceName, children = chrentree, state = "open" });
                            });
                    }
                    tree.children.Add(new TreeDTO { id = itemArea.AreaID.ToString(), text = itemArea.AreaName, children = rootArea, state = "open" });
                    // Recursion stops at areas with no children.
                    GetAreaDeviceList(listAllArear, listAllDevices, searchDevice, tree, itemArea);
                }
            }
        }
        #endregion

        #region 
        /// <summary>
        /// Creates or reuses one competence group per device, writes that group's door entries from
        /// competenceListModel, and links each device to the DID taken from deviceName.
        /// </summary>
        public string AddBatchCompenteneD(CompetenceListModel competenceListModel, string deviceDoorNo, string deviceName)
        {

            int resault = 0;
            string message = "AddFailed";

            string[] arrDevice;
            string[] arrDoorNo;
            string[] arrDeviceNameWithID;
            Dictionary<int, List<int>> dict;

            // Runs outside the try, so malformed numbers or a repeated device ID throw straight to
            // the caller.
            GetDataSplitting(deviceDoorNo, deviceName, out arrDevice, out arrDoorNo, out arrDeviceNameWithID, out dict);
            // deviceName must split into exactly two parts: the group-name prefix and the
            // CompetenceGroupDID.
            if (arrDevice.Length > 0 && arrDoorNo.Length > 0 && dict.Count > 0 && arrDeviceNameWithID.Length == 2)
            {
                Dictionary<int, int> dictDeviceWithCompenteneGroupID;
                // Groups are created before the transaction scope opens, so they remain even when
                // the later steps roll back.
                var competenceGroups = SaveCompetenceGroup(arrDevice, dict, arrDeviceNameWithID[0], out dictDeviceWithCompenteneGroupID);

                if (competenceGroups.Count > 0 && dictDeviceWithCompenteneGroupID.Count > 0)
                {
                    using (TransactionScope tsNew = new TransactionScope())
                    {
                        try
                        {
                            // SaveCompetenceList logs its own errors and returns false; a false
                            // flag leaves the transaction uncompleted and reports AddFailed.
                            var flag = SaveCompetenceList(competenceGroups, competenceListModel, dictDeviceWithCompenteneGroupID);
                            if (!flag)
                                return new JsonMessage { Success = false, Data = resault.ToString(), Message = message }.ToString();
                            // For "Night|9", the links are written under CompetenceGroupDID 9 and
                            // the groups are named "Night-<device name>".
                            SaveCompetenceListD(dictDeviceWithCompenteneGroupID, arrDeviceNameWithID[1].GetInt());
                            resault = 1;
                            message = "AddSuccess";
                            tsNew.Complete();

                        }
                        catch (Exception e)
                        {
                            // An exception leaves resault at 0 and the scope uncompleted, so the
                            // reply is AddFailed.
                            LogHelper.logger.Error(e);
                        }
                    }
                }
            }
            return new JsonMessage { Success = resault > 0, Data = resault.ToString(), Message = message }.ToString();
        }

        /// <summary>
        /// Parses "5,7&lt;&gt;5-1,5-2,7-1" into arrDevice ["5","7"], arrDoorNo ["5-1","5-2","7-1"]
        /// and dict {5:[1,2], 7:[1]}; deviceName is split on '|'.
        /// </summary>
        private void GetDataSplitting(string deviceDoorNo, string deviceName, out string[] arrDevice, out string[] arrDoorNo, out string[] arrDeviceNameWithID, out Dictionary<int, List<int>> dict)
        {

            var arrayDevices = deviceDoorNo.Split(new string[] { "<>" }, StringSplitOptions.RemoveEmptyEntries);
            arrDevice = arrayDevices.Length > 0 ? arrayDevices[0].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
            arrDoorNo = arrayDevices.Length > 1 ? arrayDevices[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
            arrDeviceNameWithID = deviceName.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            dict = new Dictionary<int, List<int>>();

            foreach (var item in arrDevice)
            {
                var hash = new List<int>();
                // Convert.ToInt32 throws on a non-numeric device entry.
                var itemValue = Convert.ToInt32(item);
                foreach (var nod in arrDoorNo)
                {
                    // Pairs that do not split into exactly two parts on '-' are skipped; repeated
                    // door numbers for a device are kept once.
                    var arrayDoorNo = nod.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                    if (arrayDoorNo.Length == 2)
                    {
                        int deviceId = Convert.ToInt32(arrayDoorNo[0]);
                        int doorNo = Convert.ToInt32(arrayDoorNo[1]);
                        if (itemValue == deviceId && !hash.Contains(doorNo))
                        {
                            hash.Add(doorNo);
                        }
                    }
                }
                // A device listed twice makes Dictionary.Add throw; a device with no matching
                // pairs maps to an empty list.
                dict.Add(itemValue, hash);

            }
        }
        /// <summary>
        /// Reverse lookup returning the first device mapped to the group; First throws if the group
        /// is absent, and an empty map yields 0.
        /// </summary>
        private int GetDictKey(Dictionary<int, int> ditcs, int groupDId)
        {
            if (ditcs.Count > 0)
            {
                return ditcs.First(kv => kv.Value.Equals(groupDId)).Key.GetInt();
            }
            return 0;
        }
        /// <summary>
        /// Returns group ID to door numbers, and through the out parameter device ID to group ID;
        /// both are emptied if anything throws.
        /// </summary>
        private Dictionary<int, List<int>> SaveCompetenceGroup(string[] arrDevices, Dictionary<int, List<int>> dicts, string reName, out Dictionary<int, int> dictDeviceWithCompenteneGroupID)
        {
            var list = new Dictionary<int, List<int>>();
            dictDeviceWithCompenteneGroupID = new Dictionary<int, int>();

            if (arrDevices.Length == 0)
                return list;
            try
            {
                foreach (var item in arrDevices)
                {


                    // Device IDs not found in DeviceListDal are skipped and get no group.
                    var device = DeviceListDal.Instance.Get(item, "DeviceID");
                    if (device != null)
                    {
                        // Group names are the prefix, a dash and the trimmed device name, or
                        // "UnKnown" when the name is empty; a code is fetched even when an
                        // existing group is reused.
                        var competenceGroup = new CompetenceGroupModel
                        {
                            CompetenceGroupName = reName + "-" + (string.IsNullOrEmpty(device.DeviceName) ? "UnKnown" : device.DeviceName.Trim()),
                            Remark = "Create the name of the system automatically.",
                            CompetenceGroupCode = CompetenceGroupDal.Instance.GetMaxComGroupCode()
                        };
                        var resault = 0;

                        // Lookup by exact name makes reruns reuse the same group instead of
                        // inserting a duplicate.
                        var cGroup = CompetenceGroupDal.Instance.GetWhere(new { CompetenceGroupName = competenceGroup.CompetenceGroupName }).FirstOrDefault();
                        if (cGroup != null)
                        {
                            resault = cGroup.CompetenceGroupID;
                        }
                        else
                        {
                            resault = CompetenceGroupDal.Instance.InsertIdentityBy(competenceGroup, "competencegroupid");
                        }                        
                        // When two devices resolve to the same group, only the first device's door
                        // list is kept for it.
                        if (!list.ContainsKey(resault) && dicts.ContainsKey(device.DeviceID))
                        {
                            list.Add(resault, dicts[device.DeviceID]);
                        }

                        if (!dictDeviceWithCompenteneGroupID.ContainsKey(device.DeviceID))
                        {
                            dictDeviceWithCompenteneGroupID.Add(device.DeviceID, resault);

                        }


                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(LogHelper.FormatMsgWithTitle(typeof(CompetenceListDBll).FullName,
                     "SaveCompetenceGroup", "383"), ex);
                list.Clear();
                dictDeviceWithCompenteneGroupID.Clear();
            }
            return list;
        }

        /// <summary>
        /// Writes one CompetenceList row per group and door, reusing and mutating the caller's
        /// model; returns false after logging any exception.
        /// </summary>
        private bool SaveCompetenceList(Dictionary<int, List<int>> competenceGroups, CompetenceListModel model, Dictionary<int, int> ditcs)
        {

            bool flag = false;
            try
            {
                // The flag is set when the configured version string contains the character "1".
                var flagVersion = ConfigHelper.GetOpenAttrVersion.Contains("1");
                foreach (var item in competenceGroups.Keys)
                {
                    model.CompetenceGroupID = PublicMethod.GetInt(item);
                    // The DeviceID stored is the first device mapped to this group by GetDictKey.
                    var deviceId = GetDictKey(ditcs, model.CompetenceGroupID);
                    competenceGroups[item].ForEach(itemDoorNo =>
                        {
                            model.ValidDoorNo = itemDoorNo;
                            model.DeviceID = deviceId;
                            if (flagVersion)
                            {
                                // PermChild1 gets a fresh generated code with the door number
                                // appended.
                                model.PermChild1 = StringHelper.CreateIDCode() + itemDoorNo;
                            }
                            // Rows are unique on (group, door, Category, ObjectID): a missing row
                            // is inserted, an existing one is overwritten with the model's current
                            // values.
                            if (CompetenceListDal.Instance.CountWhere(new { CompetenceGroupID = model.CompetenceGroupID, ValidDoorNo = model.ValidDoorNo, Category = model.Category, ObjectID = model.ObjectID }) <= 0)
                            {
                                var resault = CompetenceListDal.Instance.InsertIdentityBy(model, "competencelistid");

                                if (resault > 0)
                                {
                                    model.CompetenceListID = resault;
                                }
                            }
                            else
                            {
                                var list = CompetenceListDal.Instance.GetWhere(new { CompetenceGroupID = model.CompetenceGroupID }).ToList();
                                var comModel = list.FirstOrDefault(t => t.CompetenceGroupID == model.CompetenceGroupID &&
                                    t.ValidDoorNo == model.ValidDoorNo && t.Category==model.Category && t.ObjectID == model.ObjectID);
                                if (comModel != null)
                                {
                                    model.CompetenceListID = comModel.CompetenceListID;
                                    CompetenceListDal.Instance.Update(model, "competencelistid", model.CompetenceListID.ToString());
                                }
                            }
                        });
                }

                // Reached only if every group and door is written without an exception.
                flag = true;
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(LogHelper.FormatMsgWithTitle(typeof(CompetenceListDBll).FullName,
                     "SaveCompetenceList", "450"), ex);
            }
            return flag;
        }

        /// <summary>
        /// Upserts one CompetenceListD link per device/group entry under the given DID, keyed on
        /// (DeviceID, CompetenceGroupDID) as in AddCompetenceListD.
        /// </summary>
        private void SaveCompetenceListD(Dictionary<int, int> dictDeviceWithCompenteneGroupID, int competenceGroupDID)
        {
            foreach (var item in dictDeviceWithCompenteneGroupID)
            {
                var model = new CompetenceListDModel
                {
                    CompetenceGroupDID = competenceGroupDID,
                    DeviceID = item.Key.GetInt(),
                    CompetenceGroupID = item.Value.GetInt()
                };
                if (CompetenceListDDal.Instance.CountWhere(new { DeviceID = model.DeviceID, CompetenceGroupDID = model.CompetenceGroupDID }) > 0)
                {
                    CompetenceListDDal.Instance.UpdateCompetenceListDTo(model);
                }
                else
                {
                    CompetenceListDDal.Instance.InsertIdentityBy(model, "competencelistdid");
                }
            }

        }
        #endregion

        #region -
        /// <summary>
        /// Reports which "device-door" pairs already have entries for the given category; success
        /// carries the list as JSON, otherwise "Fails" with Success false.
        /// </summary>
        public string IsExistsHistoryData(string deviceDoorNo, string deviceName, int category = 0)
        {
            int resault = 0;
            string[] arrDevice;
            string[] arrDoorNo;
            string[] arrDeviceNameWithID;
            Dictionary<int, List<int>> dict;
            GetDataSplitting(deviceDoorNo, deviceName, out arrDevice, out arrDoorNo, out arrDeviceNameWithID, out dict);
            if (arrDevice.Length > 0 && arrDoorNo.Length > 0 && dict.Count > 0 && arrDeviceNameWithID.Length == 2)
            {
                Dictionary<int, int> dictDeviceWithCompenteneGroupID;
                // This check also creates any missing groups, because it reuses
                // SaveCompetenceGroup.
                var competenceGroups = SaveCompetenceGroup(arrDevice, dict, arrDeviceNameWithID[0], out dictDeviceWithCompenteneGroupID);

                var list = GetExistsCompentList(competenceGroups, arrDevice, arrDeviceNameWithID[1].GetInt(), category);
                if (list.Count > 0)
                {
                    return new JsonMessage { Success = true, Data = JSONhelper.ToJson(list), Message = "Success" }.ToString();
                }
            }
            return new JsonMessage { Success = resault > 0, Data = null, Message = "Fails" }.ToString();
        }



        /// <summary>
        /// Returns "device-door" strings for every device linked to a group under compentGroupDID
        /// whose door already has a CompetenceList row with the given category and ObjectID 0.
        /// </summary>
        private List<string> GetExistsCompentList(Dictionary<int, List<int>> competenceGroups, string[] arrDevices, int compentGroupDID, int category)
        {
            var list = new List<string>();
            try
            {
                foreach (var item in arrDevices)
                {
                    int _deviceId = PublicMethod.GetInt(item);
                    foreach (var key in competenceGroups.Keys)
                    {
                        int _compentGrupID = PublicMethod.GetInt(key);

                        // Every device is checked against every group, so a device linked to
                        // several of these groups can list the same door more than once.
                        var _count = CompetenceListDDal.Instance.CountWhere(
                            new { CompetenceGroupDID = compentGroupDID, DeviceID = _deviceId, CompetenceGroupID = _compentGrupID });

                        if (_count > 0)
                        {
                            competenceGroups[_compentGrupID].ForEach(doorNo =>
                            {
                                // For category 1 nothing is added, so the result is always empty.
                                if (category != 1)
                                {
                                    _count = CompetenceListDal.Instance.CountWhere(new
                                   {
                                       CompetenceGroupID = _compentGrupID
                                            ,
                                       ValidDoorNo = doorNo
                                            ,
                                       Category = category
                                            ,
                                       ObjectID = 0
                                   });
                                    if (_count > 0)
                                    {
                                        list.Add(_deviceId + "-" + doorNo);
                                    }
                                }

                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.logger.Error(LogHelper.FormatMsgWithTitle(typeof(CompetenceListDBll).FullName,
                     "GetExistsCompentList", "689"), ex);
            }
            return list;
        }
        #endregion

        #region 
        /// <summary>
        /// Returns all links under one CompetenceGroupDID, unordered.
        /// </summary>
        public IEnumerable<CompetenceListDModel> GetListByGroupDID(int groupdid)
        {
            return CompetenceListDDal.Instance.GetWhere(new { CompetenceGroupDID = groupdid });
        }
        #endregion

        #region 
        /// <summary>
        /// Returns the links for several comma-separated DIDs, ordered by CompetenceListDID.
        /// </summary>
        public List<CompetenceListDModel> GetList(string competenceGroupDIDs)
        {
            List<CompetenceListDModel> list = new List<CompetenceListDModel>();
            // Each entry passes through GetInt before being joined, so only integers reach the SQL
            // text.
            string safeIDs = string.Join(",", (competenceGroupDIDs ?? string.Empty).Split(',').Select(n => PublicMethod.GetInt(n)));
            string sql = "select * from CompetenceListD where CompetenceGroupDID in(" + safeIDs + ")";
          var listD=  CompetenceListDDal.Instance.GetList(sql, null).OrderBy(o=>o.CompetenceListDID);
          if (listD.Count() > 0)
          {
              list.AddRange(listD);
          }
            return list;
        
        }

        #endregion
    }
}
