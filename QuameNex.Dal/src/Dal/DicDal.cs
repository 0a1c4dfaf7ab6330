/*
 * Reads dictionary entries from Sys_Dics and Sys_Dics_en by category code, category id or title.
 * It also reads and updates alarm settings in QuameNex_AlarmSets, which are matched to dictionary
 * entries by code. Queries that return Dic objects go through the inherited GetList and GetWhere
 * of BaseRepository<Dic>, while those returning a DataTable or a single string call
 * DataBaseCom._db directly. Every value reaches the SQL as a named parameter taken from an
 * anonymous object whose property names match the @ placeholders. Device door counts and port
 * settings are also read here from DeviceList, DoorList and DevicePortList.
 */
namespace QuameNex.Dal
{
    using System.Linq;
    using QuameNex.Common.Data;
    using QuameNex.Common.Provider;
    using QuameNex.Model;
    using System.Collections.Generic;
    using System.Data;

    public class DicDal : BaseRepository<Dic>
    {
        /// <summary>
        /// 获取实例
        /// </summary>
        public static DicDal Instance
        {
            // Delegates to SingletonProvider<DicDal>.Instance on every read instead of keeping the
            // instance in a field of this class.
            get { return SingletonProvider<DicDal>.Instance; }
        }

        /// <summary>
        /// 根据分类的code获取对应的枚举类型
        /// </summary>
        /// <param name="categoryCode"></param>
        /// <returns></returns>
        public IEnumerable<Dic> GetListBy(string categoryCode)
        {
            // Joins entries to their category so callers can select by the category's Code string
            // instead of its numeric KeyId; no status condition is applied, so entries of any
            // status come back.
            return GetList("select Sys_Dics.* from Sys_Dics inner join Sys_DicCategory on Sys_Dics.CategoryId=Sys_DicCategory.KeyId where Sys_DicCategory.Code=@code", new { code = categoryCode });
        }

        /// <summary>
        /// 根据分类的id获取对应的枚举类型
        /// </summary>
        /// <param name="categoryId"></param>
        /// <returns></returns>
        public IEnumerable<Dic> GetListBy(int categoryId)
        {
            // The anonymous object hands GetWhere both the category id and the integer value of
            // StatusEnum.Normal, so unlike the code-based overload this one also filters on
            // status.
            return GetWhere(new { categoryid = categoryId, status = (int)StatusEnum.Normal });
        }
        public IEnumerable<Dic> GetListBycategoryID(string categoryID)
        {
            // The id is bound to @CategoryId as a string, and there is no status condition, so
            // this can return entries that GetListBy(int) leaves out.
            return this.GetList("select * from sys_dics where CategoryId=@CategoryId", new { CategoryId = categoryID }); 
        }

        /// <summary>
        /// 根据分类的id和当前ParentId获取对应的枚举类型
        /// </summary>
        /// <param name="categoryid"></param>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public IEnumerable<Dic> GetListBy(int categoryid, int parentId)
        {
            // ParentId is filtered in memory with LINQ after GetListBy(int) has loaded the
            // category's normal-status entries; the filter runs lazily when the result is
            // enumerated, e.g. parentId 0 keeps only entries whose ParentId is 0.
            return GetListBy(categoryid).Where(n => n.ParentId == parentId);
        }
        /// <summary>
        /// 根据标题获取指定的内容
        /// </summary>
        /// <param name="Title"></param>
        /// <returns></returns>
        public DataTable GetDic(string Title)
        {
            const string sql = @"select * from Sys_Dics where Title=@Title";
            // new { Title } creates a property named Title that binds to @Title, and the DataTable
            // keeps every Sys_Dics column of the matching rows.
            return DataBaseCom._db.ExecuteDataTable(sql, new { Title });
        }
        #region 查询对应的字典表中英文数据
        /// <summary>
        /// 查询对应的字典表中数据
        /// </summary>
        /// <param name="Code"></param>
        /// <returns></returns>
        public IEnumerable<Dic> GetDicListBy(string Code)
        {
            const string sql = @"select Sys_Dics.* from Sys_Dics
                            inner join Sys_DicCategory on Sys_Dics.CategoryId=Sys_DicCategory.KeyId
                            where Sys_DicCategory.Code=@Code";
            // The SQL is the same join as GetListBy(string) apart from the parameter name, so both
            // return the same rows for the same category code.
            return GetList(sql, new { Code });
        }
        /// <summary>
        /// 查询对应的字典表中英文数据
        /// </summary>
        /// <param name="Code"></param>
        /// <returns></returns>
        public IEnumerable<Dic> GetDicEnListBy(string Code)
        {
            const string sql = @"select Sys_Dics_en.* from Sys_Dics_en
                            inner join Sys_DicCategory on Sys_Dics_en.CategoryId=Sys_DicCategory.KeyId
                            where Sys_DicCategory.Code=@Code";
            // Same join, but against Sys_Dics_en, so only English rows whose CategoryId matches a
            // Sys_DicCategory KeyId with that code are returned as Dic objects.
            return GetList(sql, new { Code });
        }
        public string GetDicsByCode(string Code)
        {
            // The category is fixed to 'InputEvent', so only entry codes inside that category
            // resolve to a Title.
            const string sql = @"select Sys_Dics.Title from Sys_Dics 
                            inner join  Sys_DicCategory 
                             on Sys_Dics.CategoryId=Sys_DicCategory.KeyId 
                             where Sys_DicCategory.Code='InputEvent'
                              and Sys_Dics.Code=@Code";
            return DataBaseCom._db.ExecuteFiledValue(sql, new { Code = Code });

        }
        public DataTable GetAlarmByEventType(string eventType)
        {
            // A row comes back only if the event code exists as an 'InputEvent' dictionary entry
            // and also has a matching AlarmID in QuameNex_AlarmSets; Level and Status are
            // bracketed so they are read as column names.
            const string sql = @"select D.Title,A.Color,A.Sound,A.Guidance,A.[Level],D.[Status] from Sys_Dics D
                            inner join Sys_DicCategory C on D.CategoryId=C.KeyId 
							INNER JOIN QuameNex_AlarmSets A ON A.AlarmID=D.Code
                            where C.Code='InputEvent' and D.Code=@Code";
            return DataBaseCom._db.ExecuteDataTable(sql, new { Code = eventType });

        }
        #endregion


        #region 查询对应的字典表中数据

        /// <summary>
        /// 查询对应的字典表中数据
        /// </summary>
        /// <param name="Code"></param>
        /// <returns></returns>
        public DataTable GetDicListBy1(string Code)
        {
            // Returns the same rows as GetDicListBy, but sorted by Sortnum ascending and as a
            // DataTable instead of mapped Dic objects.
            const string sql = @"select Sys_Dics.* from Sys_Dics
                            inner join Sys_DicCategory on Sys_Dics.CategoryId=Sys_DicCategory.KeyId
                            where Sys_DicCategory.Code=@Code order by Sys_Dics.Sortnum asc";
            return DataBaseCom._db.ExecuteDataTable(sql, new { Code });
        }
        #endregion


        #region 查询出设备的门数
        /// <summary>
        /// 根据设备ID查询出设备的详细
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <returns></returns>
        public DataTable GetDeviceListCountBy(int DeviceID)
        {
            // Because of the inner join, a device with no doors yields no row rather than a
            // DoorCount of 0; grouping on LockCount and UserInCount lets those columns sit beside
            // the aggregate count.
            const string sql = @"select Count(DoorList.DoorID) as DoorCount,DeviceList.LockCount,DeviceList.UserInCount from DeviceList
                            inner join DoorList on DeviceList.DeviceID=DoorList.DeviceID
                            where DeviceList.DeviceID=@DeviceID
                            group by LockCount,UserInCount";
            return DataBaseCom._db.ExecuteDataTable(sql, new { DeviceID = DeviceID });
        }

        /// <summary>
        /// 查询设备端口输入输出配置
        /// </summary>
        /// <param name="DeviceID"></param>
        /// <param name="PortNo"></param>
        /// <returns></returns>
        public DataTable GetDeviceProtListBy(int DeviceID,int PortNo)
        {
            // Ports are tied to devices by serial number, so the join resolves DeviceID to
            // DeviceSerialNumber first; the result holds the input and output enable flags and
            // function ids for that port number.
            const string sql = @"select DevicePortList.PortNo,DevicePortList.InEnable,DevicePortList.InFunctionID,DevicePortList.OutEnable,DevicePortList.OutFunctionID
                            from DevicePortList
                            inner join DeviceList on DevicePortList.DeviceSerialNumber=DeviceList.DeviceSerialNumber
                            where DeviceList.DeviceID=@DeviceID and DevicePortList.PortNo=@PortNo";
            return DataBaseCom._db.ExecuteDataTable(sql, new { DeviceID = DeviceID,PortNo=PortNo });
        }
        
        #endregion

        #region 报警设置
        /// <summary>
        /// 获取报警设置
        /// </summary>
        /// <returns></returns>
        public DataTable GetAlartInfo()
        {
            // The LEFT JOIN keeps every alarm setting even when no entry in category 10 has its
            // AlarmID as Code, in which case Title is null.
            const string sql = @"SELECT a.*, b.Title FROM QuameNex_AlarmSets a
LEFT JOIN Sys_Dics b ON a.AlarmID = b.Code AND CategoryId = 10
ORDER BY AlarmID";
            return DataBaseCom._db.ExecuteDataTable(sql);
        }

        /// <summary>
        /// 更新报警信息
        /// </summary>
        /// <param name="color"></param>
        /// <param name="sound"></param>
        /// <param name="alarmID"></param>
        /// <param name="guidance"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        public int UpdateAlart(int color, string sound, string alarmID, string guidance, int level)
        {
            const string sql = @"update QuameNex_AlarmSets set color=@color,sound=@sound,Guidance=@guidance,[Level]=@level 
where alarmID=@alarmID";
            // The ?? operators turn a null sound or guidance into an empty string before binding,
            // while color and level are ints and always carry a value.
            return DataBaseCom._db.ExecuteNonQuery(sql, new { color, sound = sound ?? string.Empty, alarmID, guidance = guidance ?? string.Empty, level });
        }

        /// <summary>
        /// 根据code获取出color
        /// </summary>
        /// <param name="Code"></param>
        /// <returns></returns>
        public string GetColorByCode(string Code)
        {
            const string sql = @"select color from QuameNex_AlarmSets
                             where AlarmID = @Code";
            // Reads the color column of the alarm setting whose AlarmID equals the code and hands
            // it back as a string, although UpdateAlart writes color as an int.
            return DataBaseCom._db.ExecuteFiledValue(sql, new { Code = Code });
        }

        /// <summary>
        /// 根据code获取出Sound
        /// </summary>
        /// <param name="Code"></param>
        /// <returns></returns>
        public string GetSoundByCode(string Code)
        {
            const string sql = @"select Sound from QuameNex_AlarmSets
                             where AlarmID=@Code";
            // Returns Sound as stored, which is an empty string wherever UpdateAlart was given
            // null.
            return DataBaseCom._db.ExecuteFiledValue(sql, new { Code = Code });
        }

        /// <summary>
        /// 根据类型查询出对应的字典code
        /// </summary>
        /// <param name="Code"></param>
        /// <returns></returns>
        public string GetCodeByCode(string Code)
        {
            const string sql = @"SELECT Code FROM  dbo.Sys_Dics
                            WHERE   (CategoryId = 15) AND (Code = @Code) AND (Status = 1)";
            // Returns the code itself only when it exists in category 15 with Status 1, so the
            // result works as an existence check on that code.
            return DataBaseCom._db.ExecuteFiledValue(sql, new { Code = Code });
        }

        /// <summary>
        /// 获取出报警的报警编号
        /// </summary>
        /// <returns></returns>
        public DataTable GetAlarmEventTypes()
        {
            const string sql = @"SELECT AlarmID FROM QuameNex_AlarmSets ORDER BY AlarmID";
            // Only the AlarmID column is read, in the same ascending order that GetAlartInfo uses.
            return DataBaseCom._db.ExecuteDataTable(sql);
        }
        #endregion
    }
}
