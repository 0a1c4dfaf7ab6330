/*
 * Business-layer operations on device records for what the door, lock and authority tables show to
 * be an access-control setup. Reads and writes go through DeviceListDal and the door, interlock,
 * authority, linkage and time-zone DAL singletons. The add, update, delete and copy operations
 * report their outcome as a serialized JsonMessage. AddDevice inserts a device and then its
 * default doors and eight interlock rows in one transaction. DeleteDevice removes each listed
 * device and its dependent rows in a separate transaction per device. CopyDevice overwrites the
 * door settings and related tables of target devices with a source device's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuameNex.Access684.Model;
using QuameNex.Access684.Dal;
using QuameNex.Dal.Access684;
using QuameNex.Dal.DBCommon;
using QuameNex.Dal;

using System.Data;
using QuameNex.Common;
using System.IO;
using System.Transactions;
using System.Data.SqlClient;
using QuameNex.Common.Provider;

namespace QuameNex.Access684.Bll
{
	/// <summary>
	/// The class holds no fields; every method delegates to DAL singletons.
	/// </summary>
	public class DeviceListBll
	{
		public static DeviceListBll Instance
		{
			get
			{
				return SingletonProvider<DeviceListBll>.Instance;
			}
		}

		/// <summary>
		/// The where text goes to the DAL unchanged, so callers supply a fragment in the form
		/// GetById builds, starting with " AND".
		/// </summary>
		public IEnumerable<DeviceListModel> GetWhere(string where)
		{
			return DeviceListDal.Instance.GetWhere(where);
		}

		public DeviceListModel GetById(int id)
		{
			// Builds a filter such as " AND DeviceID=5"; FirstOrDefault yields null when no device
			// has that id.
			return DeviceListDal.Instance.GetWhere(string.Format(" AND DeviceID={0}", id)).FirstOrDefault();
		}

		/// <summary>
		/// 通过设备序列号获取一条数据
		/// </summary>
		/// <param name="sn">设备序列号</param>
		/// <returns></returns>
		public DeviceListModel GetBySn(string sn)
		{
			// Null becomes an empty string and each single quote is doubled so the serial fits
			// inside a SQL string literal. Ordering by DeviceID ascending with a limit of 1
			// returns the lowest-id match, or null when there is none.
			return DeviceListDal.Instance.GetTop("DeviceID", string.Format(" AND DeviceSerialNumber='{0}'", (sn ?? string.Empty).Replace("'", "''")), "ASC", 1).FirstOrDefault();
		}

		/// <summary>
		/// 永久的增加一条数据
		/// </summary>
		/// <param name="model">model</param>
		/// <returns></returns>
		public int Add(DeviceListModel model)
		{
			return DeviceListDal.Instance.Insert(model);
		}


		/// <summary>
		/// 永久的更新一条数据
		/// </summary>
		/// <param name="model">model</param>
		/// <returns></returns>
		public int Update(DeviceListModel model)
		{
			return DeviceListDal.Instance.Update(model);
		}

		/// <summary>
		///永久性的删除一条数据
		/// </summary>
		/// <param name="keyid">keyid</param>
		/// <returns></returns>
		public int Delete(int keyid)
		{
			return DeviceListDal.Instance.Delete(keyid);
		}


		/// <summary>
		/// 根据序列号判断设备是否存在
		/// </summary>
		/// <param name="DeviceSerialNumber"></param>
		/// <param name="DeviceID"></param>
		/// <returns></returns>
		public bool HasDeviceByNumber(string DeviceSerialNumber,int DeviceID=0)
		{
			// Loads every device and compares serials in memory with exact, case-sensitive
			// equality. The row whose id equals DeviceID is ignored, so an update does not collide
			// with its own record; adds use the default of 0.
			return DeviceListDal.Instance.GetAll().ToList().Any(n => n.DeviceSerialNumber == DeviceSerialNumber && n.DeviceID!=DeviceID);
		}

		/// <summary>
		/// 获取设备下门信息 DataGridView数据源
		/// </summary>
		/// <returns></returns>
		public IEnumerable<DeviceListModel> GetDeviceComboBoxData()
		{
			// Resolves the logged-in user's role operator id. When GetRolesAreaBy returns 0 for
			// it, every device is listed; otherwise only the devices GetChildrenArea returns for
			// that id.
			if (AreaDeviceListDal.Instance.GetRolesAreaBy(UserDal.Instance.GetRoleOperatorIDBy(LoginUtil._user.KeyId)) == 0)
			{
				return DeviceListDal.Instance.GetAll();
			}
			else
			{
				return DeviceListDal.Instance.GetChildrenArea(UserDal.Instance.GetRoleOperatorIDBy(LoginUtil._user.KeyId));
			}
		}

		public string GetDeviceTreegridData()
		{
			// Serializes the device tree rooted at parent 0, then renames keys by plain text
			// replacement, turning DeviceID into id and DeviceName into text wherever they appear
			// in the string.
			return JSONhelper.ToJson(DeviceListDal.Instance.GetChildren(0)).Replace("DeviceID", "id").Replace("DeviceName", "text");
		}

		public string AddDevice(DeviceListModel model)
		{
			// DeviceId doubles as the result: Success is true only when it is positive, whatever
			// textMessage says.
			int DeviceId = 0;
			int num = 0;
			string textMessage = "AddFailed";

			// A duplicate serial writes nothing and leaves DeviceId at 0.
			if (HasDeviceByNumber(model.DeviceSerialNumber))
			{
				textMessage = "设备已存在";
			}
			else
			{
				// The device, door and interlock inserts share this scope. An exception skips
				// Complete, so disposing the scope rolls all of them back.
				using (var trs = new TransactionScope())
				{
					try
					{
						DeviceId = DeviceListDal.Instance.InsertIdentityBy(model, "deviceid");

						if (DeviceId > 0)
						{
							#region 添加门信息
							// Version.ini beside the application is read whole, stripped of line
							// breaks and split on semicolons. If the file is missing, the read
							// throws, the catch runs, and the add fails.
							string fileName = AppDomain.CurrentDomain.BaseDirectory + "Version.ini";
							string textFileLines = File.ReadAllText(fileName, Encoding.UTF8);
							textFileLines = textFileLines.Replace("\n", "").Replace("\r", "");
							var ss = textFileLines.Split(';');

							// When any entry equals this fixed token, each new door gets lock type
							// 2 and a 60-second timeout, and exit doors of in/out pairs also get
							// an RS485 address.
							bool b = ss.Contains("ralrono");

							int doorCount = 0;
							bool inOutDoor = false;
							// Door types 0 to 7 give that number plus one single doors, so type 3
							// gives 4 doors. Types 8 to 11 give (type - 7) * 2 doors as in/out
							// pairs, so type 9 gives 4 doors in 2 pairs. Any other type creates no
							// doors.
							if (model.DoorType >= 0 && model.DoorType <= 7)
							{
								doorCount = model.DoorType + 1;
							}
							else if (model.DoorType >= 8 && model.DoorType <= 11)
							{
								//进出门成对
								doorCount = (model.DoorType - 7) * 2;
								inOutDoor = true;
							}

							for (int i = 1; i <= doorCount; i++)
							{
								DoorListModel dmodel = new DoorListModel();
								dmodel.DoorNo = i;
								dmodel.DeviceID = DeviceId;
								dmodel.DriveTime = 3;
								dmodel.DoorSensorDelay = 0;
								dmodel.DefenseEnable = false;
								dmodel.DoorType = 0;
								dmodel.LockType = 0;
								dmodel.CheckFlag = false;
								dmodel.RS485Addr = 0;
								dmodel.RS485VoiceAddr = 0;
								dmodel.MultiCardIntervalSec = 60;
								if (b)
								{
									dmodel.LockType = 2;
									dmodel.DoorTimeoutSec = 60;
								}

								if (inOutDoor)
								{
									// Odd numbers are the entry side and even numbers the exit
									// side of a pair, with (i + 1) / 2 as the pair number: i = 1
									// and i = 2 are pair 1, i = 3 and i = 4 are pair 2.
									if (i % 2 == 1)
									{
										dmodel.DoorName = string.Format("{0}门{1}进", model.DeviceName, (i + 1) / 2);
									}
									else
									{
										dmodel.DoorName = string.Format("{0}门{1}出", model.DeviceName, (i + 1) / 2);
										if (b)
										{
											// For example, exit door 4 gets RS485 address 2.
											dmodel.RS485Addr = (i + 1) / 2;
										}
									}
								}
								else
								{
									dmodel.DoorName = model.DeviceName + "门" + i;
								}

								num = DoorListDal.Instance.InsertIdentityBy(dmodel, "doorid");
							}
							// num holds only the last door insert's result, so it is still 0 here
							// when no doors were created.
							if (num > 0) { textMessage = "添加成功"; }

							// One model is reused for eight interlock rows, DoorNo 1 to 8 with
							// every flag false, however many doors were created. These inserts can
							// set the success message even when no door was added.
							DoorMutualLockModel dlmodel = new DoorMutualLockModel();
							dlmodel.DeviceID = DeviceId;
							for (int i = 1; i < 9; i++)
							{
								dlmodel.DoorNo = i;
								dlmodel.Door1 = false;
								dlmodel.Door2 = false;
								dlmodel.Door3 = false;
								dlmodel.Door4 = false;
								dlmodel.Door5 = false;
								dlmodel.Door6 = false;
								dlmodel.Door7 = false;
								dlmodel.Door8 = false;

								num = DoorMutualLockDal.Instance.InsertIdentityBy(dlmodel, "lockid");

								if (num > 0) { textMessage = "添加成功"; }
							}
							#endregion

						}

						// Complete is also reached when the device insert returned no id; in that
						// case nothing else was written.
						trs.Complete();//提交事务
					}
					catch (Exception ex)
					{
						// Reset so the JSON reports failure even though an id was obtained before
						// the rollback.
						DeviceId = 0;
						textMessage = "AddFailed" + ex.Message;
					}
				}
			}
			JsonMessage json = new JsonMessage();
			json.Data = DeviceId.ToString();
			json.Message = textMessage;
			json.Success = DeviceId > 0;
			return json.ToString();
		}

		public string UpdateDevice(DeviceListModel model)
		{
			int id = 0;
			string textMessage = "UpdateFailed";

			// Passing the device's own id excludes its current row, so keeping the same serial is
			// not a conflict.
			if (HasDeviceByNumber(model.DeviceSerialNumber, model.DeviceID))
			{
				textMessage = "设备已存在";
			}
			else
			{
				id = DeviceListDal.Instance.Update(model, "deviceid", model.DeviceID.ToString());
				if (id > 0)
				{
					textMessage = "UpdateSuccess";
				}
			}

			JsonMessage json = new JsonMessage();
			json.Data = id.ToString();
			json.Message = textMessage;
			json.Success = id > 0;
			return json.ToString();

		}

		public string DeleteDevice(string deviceids)
		{
			int id = 0;
			string textMessage = "DeleteFailed";

			// Each comma-separated id gets its own transaction. A failure rolls back only that
			// device, while earlier ones stay deleted. The returned id and message describe only
			// the last device processed.
			string[] devids = deviceids.Split(',');
			for (int i = 0; i < devids.Length; i++)
			{
				using (var trs = new TransactionScope())
				{
					try
					{
						// A non-numeric entry becomes 0 through the fallback argument.
						int deviceId = ConvertHelper.ToInt32(devids[i], 0);
                        // The statements must run in this order. IgnoreDoors rows are found
                        // through a join on DoorList, so they must go before the device's doors
                        // are deleted below. Single-door authority group ids are saved into a temp
                        // table before the CompetenceListAuthority rows are deleted, because those
                        // rows are the link from the groups to the device. Only then are the saved
                        // groups removed.
                        string strWhere = string.Format(@"DELETE IgnoreDoors FROM IgnoreDoors I INNER JOIN DoorList D ON D.DoorID=I.DoorId WHERE D.DeviceID={0};
SELECT CG.ID INTO #cgTmp FROM CompetenceListAuthorityGroup CG
INNER JOIN CompetenceListAuthority CA ON CA.ObjectID = CG.Id
WHERE CA.DeviceID={1} AND CG.IsSingleDoor = 1;
DELETE CompetenceListAuthority WHERE DeviceID={2};
DELETE CompetenceListAuthorityGroup WHERE Id IN (SELECT * FROM #cgTmp);", deviceId, deviceId, deviceId);
                        DataBaseCom._db.ExecuteNonQuery(strWhere);
						// The device row's delete result alone decides the success message. Doors,
						// interlocks and door authorities are removed afterwards, and arming time
						// intervals only when the arming version is configured.
						id = DeviceListDal.Instance.Delete(deviceId, "deviceid");

                        if (ConfigHelper.IsArmingVersion())
                        {
                            //删除设备下的布放撤防时间段
                            TimeIntervalDal.Instance.DeleteByDeviceId(deviceId);
                        }
                        

                        //同时删除设备下的门、互锁、门授权

                        DoorListDal.Instance.DeleteDoorToDeviceID(deviceId);
						DoorMutualLockDal.Instance.DeleteDoorLockToDeviceID(deviceId);
						CompetenceListDDal.Instance.DeleteCompetenceListDToDeviceID(deviceId);

						if (id > 0)
						{
							textMessage = "DeleteSuccess";
						}

						trs.Complete();//提交事务
					}
					catch (Exception ex)
					{
						textMessage = "DeleteFailed" + ex.Message;
					}
				}

			}

			JsonMessage json = new JsonMessage();
			json.Data = id.ToString();
			json.Message = textMessage;
			json.Success = id > 0;
			return json.ToString();
		}

		public string CopyDevice(int devid, string devnewids, string devname)
		{
			// Empty entries are dropped, and names pair with ids by position. A non-numeric id
			// throws, a repeated id makes Dictionary.Add throw, and fewer names than ids gives an
			// index error, all before any write.
			string[] devnewid = devnewids.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);//数组切分
			string[] devnewname = devname.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);//数组切分
			Dictionary<int, string> dictionary = new Dictionary<int, string>();
			for (int i = 0; i < devnewid.Length; i++)
			{
				dictionary.Add(Convert.ToInt32(devnewid[i]), devnewname[i]);
			}
			int recordAffect = 0;
			string textMessage = "CopyFailed";
			// With no target ids, the call returns failure with Data 0 and changes nothing.
			if (dictionary.Count() <= 0)
			{
				JsonMessage jm = new JsonMessage();
				jm.Data = recordAffect.ToString();
				jm.Message = textMessage;
				jm.Success = false;
				return jm.ToString();
			}

			// Every target must have exactly as many doors as the source. The first mismatch
			// returns the fixed error code in both Data and Message before the transaction opens.
			DataTable dt1 = DoorListDal.Instance.GetDoorListByDevID(devid);
			foreach (KeyValuePair<int, string> o in dictionary)
			{
				DataTable dt = DoorListDal.Instance.GetDoorListByDevID(o.Key);
				if (dt1.Rows.Count != dt.Rows.Count)
				{
					var errorJson = new JsonMessage();
					errorJson.Data = "5020004";
					errorJson.Message = errorJson.Data;
					errorJson.Success = false;
					return errorJson.ToString();
				}
			}

			// The writes below share one transaction, so nothing persists unless Complete is
			// reached.
			using (var trs = new TransactionScope(TransactionScopeOption.Required))
			{

				// The source's interlocks, linkages, time zones and door authorities are read once
				// and replayed onto each target.
				DataTable dtDoor = DoorMutualLockDal.Instance.GetDoorMutualLockByDevID(devid);
				DataTable dtDoorEvent = DeviceEventLinkageDal.Instance.GetDoorEventLinkageByDevID(devid);
				DataTable dtDoorTimeZone = DoorTimeZoneDal.Instance.GetDoorTimeZoneByDevID(devid);
				DataTable dtDoorRight = CompetenceListDDal.Instance.GetCompetenceListDByDevID(devid);
				var dtDeviceEvent = DeviceListDal.Instance.GetDeviceName(devid);
				try
				{
					foreach (KeyValuePair<int, string> o in dictionary)
					{
						int newDeviceId = o.Key;

						List<DoorListModel> doorListModels = DoorListDal.Instance.GetWhere(String.Format(" AND DeviceID={0}", newDeviceId)).ToList();

						// Target doors are matched by DoorNo. Each keeps its own DoorID and
						// DoorName, and its other settings come from the source row, with the
						// second ConvertHelper argument as the fallback value.
						foreach (DataRow row in dt1.Rows)//遍历门
						{
							var doorNo = ConvertHelper.ToInt32(row["DoorNo"]);
							var doorListModel = doorListModels.FirstOrDefault(x => x.DoorNo == doorNo);
							DoorListModel dm = new DoorListModel
							{
								DoorID = doorListModel.DoorID,
								DoorNo = doorNo,
								DoorName = doorListModel.DoorName,
								DeviceID = newDeviceId,
								DoorType = Convert.ToInt32(row["DoorType"]),
								LockType = Convert.ToInt32(row["LockType"]),
								OpenPwd = row["OpenPwd"].ToString(),
								DuressPwd = row["DuressPwd"].ToString(),
								OpenPWD1 = row["OpenPWD1"].ToString(),
								OpenPWD2 = row["OpenPWD2"].ToString(),
								OpenPWD3 = row["OpenPWD3"].ToString(),
								OpenPWD4 = row["OpenPWD4"].ToString(),
								DriveTime = ConvertHelper.ToInt32(row["DriveTime"], Key.DoorListDriveTime),
								CheckFlag = ConvertHelper.ToBool(row["CheckFlag"], false),
								DoorSensorDelay = Convert.ToInt32(row["DoorSensorDelay"]),
								DefenseEnable = ConvertHelper.ToBool(row["DefenseEnable"], false),
								VideoMode = Convert.ToInt32(row["VideoMode"]),
								VideoIP1 = row["VideoIP1"].ToString(),
								VideoIPChannel1 = Convert.ToInt32(row["VideoIPChannel1"]),
								VideoIP2 = row["VideoIP2"].ToString(),
								VideoIPChannel2 = Convert.ToInt32(row["VideoIPChannel2"]),

								D1DynCodeEnable = ConvertHelper.ToBool(row["D1DynCodeEnable"], false),
								DynCodeValidSec = ConvertHelper.ToInt32(row["DynCodeValidSec"], 30),

								EnablenoRemote = ConvertHelper.ToBool(row["EnablenoRemote"], false),
								EnableOpenTime = ConvertHelper.ToBool(row["EnableOpenTime"], false),
								EnableCloseTime = ConvertHelper.ToBool(row["EnableCloseTime"], false),
								NoRemoteTime1 = ConvertHelper.ToString(row["NoRemoteTime1"]),
								NoRemoteTime2 = ConvertHelper.ToString(row["NoRemoteTime2"]),
								NoRemoteTime3 = ConvertHelper.ToString(row["NoRemoteTime3"]),
								NoRemoteTime4 = ConvertHelper.ToString(row["NoRemoteTime4"]),
								ISReqConfirm = ConvertHelper.ToBool(row["ISReqConfirm"], false),

								BtnRtConfirmEnable = ConvertHelper.ToInt32(row["BtnRtConfirmEnable"], 0),
								MultiCardIntervalSec = ConvertHelper.ToInt32(row["MultiCardIntervalSec"], 60),
								EnterTimeoutMin = ConvertHelper.ToInt32(row["EnterTimeoutMin"], 0),

								RS485Addr = ConvertHelper.ToInt32(row["RS485Addr"], 1),
								RS485VoiceAddr = ConvertHelper.ToInt32(row["RS485VoiceAddr"], 1),
								BtnValidSec = ConvertHelper.ToInt32(row["BtnValidSec"], 0)
							};
							recordAffect = DoorListDal.Instance.Update(dm);

							// The source door's time zones are looked up by its own DoorID and
							// inserted under the target door's id.
							DataTable dtm = DoorTimeZoneDal.Instance.GetDoorTimeZoneByDoorID(Convert.ToInt32(row["DoorID"]));
							foreach (DataRow row1 in dtm.Rows)
							{
								DoorTimeZoneModel dm4 = new DoorTimeZoneModel();
								dm4.DoorID = dm.DoorID;
								dm4.WeekDay = Convert.ToInt32(row1["WeekDay"]);
								dm4.TimeZoneStart = row1["TimeZoneStart"].ToString();
								dm4.TimeZoneEnd = row1["TimeZoneEnd"].ToString();
								dm4.DoorOption = Convert.ToInt32(row1["DoorOption"]);
								recordAffect = DoorTimeZoneDal.Instance.InsertIdentityBy(dm4, "timezoneid");
							}
						}

						// Each related table of the target is deleted first and then refilled from
						// the source tables, so the target ends up with the source's set rather
						// than a merge.
						DoorMutualLockDal.Instance.DeleteDoorLockToDeviceID(newDeviceId);

						foreach (DataRow row in dtDoor.Rows)//遍历门
						{
							DoorMutualLockModel dm1 = (new DoorMutualLockModel
							{
								DeviceID = newDeviceId,
								DoorNo = Convert.ToInt32(row["DoorNo"]),
								Door1 = Convert.ToInt32(row["Door1"]) != 0,
								Door2 = Convert.ToInt32(row["Door2"]) != 0,
								Door3 = Convert.ToInt32(row["Door3"]) != 0,
								Door4 = Convert.ToInt32(row["Door4"]) != 0,
								Door5 = Convert.ToInt32(row["Door5"]) != 0,
								Door6 = Convert.ToInt32(row["Door6"]) != 0,
								Door7 = Convert.ToInt32(row["Door7"]) != 0,
								Door8 = Convert.ToInt32(row["Door8"]) != 0,
							});
							recordAffect = DoorMutualLockDal.Instance.InsertIdentityBy(dm1, "lockid");
						}

						CompetenceListDDal.Instance.DeleteCompetenceListDToDeviceID(newDeviceId);
						foreach (DataRow row in dtDoorRight.Rows)//遍历门授权
						{
							CompetenceListDModel dm2 = new CompetenceListDModel();
							dm2.CompetenceGroupDID = Convert.ToInt32(row["CompetenceGroupDID"]);
							dm2.DeviceID = newDeviceId;
							dm2.CompetenceGroupID = Convert.ToInt32(row["CompetenceGroupID"]);

							recordAffect = CompetenceListDDal.Instance.InsertIdentityBy(dm2, "competencelistdid");
						}

						DeviceEventLinkageDal.Instance.DeleteEventLinkageToDeviceID(newDeviceId);
						foreach (DataRow row in dtDoorEvent.Rows)//遍历门
						{
							DeviceEventLinkageModel dm3 = new DeviceEventLinkageModel();
							dm3.DeviceID = newDeviceId;
							dm3.DoorNo = Convert.ToInt32(row["DoorNo"]);
							dm3.InputEvent = Convert.ToInt32(row["InputEvent"]);
							dm3.InputAddr = Convert.ToInt32(row["InputAddr"]);
							dm3.OutputEvent = Convert.ToInt32(row["OutputEvent"]);
							dm3.OutputAddr = Convert.ToInt32(row["OutputAddr"]);
							dm3.InputEvent = Convert.ToInt32(row["InputEvent"]);
							dm3.ExportTime = Convert.ToInt32(row["ExportTime"]);
							dm3.GenRecord = Convert.ToInt32(row["GenRecord"]) != 0;
							recordAffect = DeviceEventLinkageDal.Instance.InsertIdentityBy(dm3, "eventlinkageid");
						}


						DoorTimeZoneDal.Instance.DeleteDoorTimeZoneToDeviceID(newDeviceId);
						foreach (DataRow row in dtDoorTimeZone.Rows)//遍历门时区
						{
							DoorTimeZoneModel dm4 = new DoorTimeZoneModel();
							// The target door id is resolved from the new device id and the source
							// DoorNo, which relies on the door numbers matching.
							dm4.DoorID = DoorTimeZoneDal.Instance.GetDoorIDBy(newDeviceId, Convert.ToInt32(row["DoorNo"]));
							dm4.WeekDay = Convert.ToInt32(row["WeekDay"]);
							dm4.TimeZoneStart = row["TimeZoneStart"].ToString();
							dm4.TimeZoneEnd = row["TimeZoneEnd"].ToString();
							dm4.DoorOption = Convert.ToInt32(row["DoorOption"]);
							recordAffect = DoorTimeZoneDal.Instance.InsertIdentityBy(dm4, "timezoneid");
						}

						if (recordAffect < -1)
						{
							break;
						}
					}
					// recordAffect holds only the result of the last write. The transaction
					// commits only when that value is positive; otherwise disposing the scope
					// discards every target's changes.
					if (recordAffect > 0)
					{
						textMessage = "CopySuccessfully";
						trs.Complete();//提交事务
					}
				}
				catch (Exception ex)
				{
					// An exception skips Complete, so every target's copy is rolled back together.
					recordAffect = 0;
					textMessage = "CopyFailed" + ex.Message;
				}
			}

			// Unlike the other operations, Data is not set here; Message and Success carry the
			// outcome.
			JsonMessage json = new JsonMessage();
			
			json.Message = textMessage;
			json.Success = recordAffect > 0;
			return json.ToString();
		}

		public IEnumerable<DeviceListModel> GetAll()
		{
			return DeviceListDal.Instance.GetAll();
		}
	}
}
