/*
 * Wraps channel data access for the business layer and is reached through the shared singleton
 * Instance. Reads and writes pass straight to ChannelDal. AddRecord first stores an operation
 * record and then copies its operator and time onto the matching Park_Channel row. The two table
 * getters rename the DAL's columns to Chinese display captions before returning.
 */
using System;
using System.Collections.Generic;
using QuameNex.Model.Park;
using QuameNex.Dal;
using QuameNex.Common;
using QuameNex.Common.Provider;
using System.Data;

namespace QuameNex.Bll.Park
{
    public class ChannelBll
    {
        public static ChannelBll Instance { get { return SingletonProvider<ChannelBll>.Instance; } }

        public List<ChannelModel> GetAllValid()
        {
            return ChannelDal.Instance.GetAllValid();
        }

        public void Add(ChannelModel channel)
        {
            ChannelDal.Instance.InsertNoIdentity(channel);
        }

        public void AddRecord(OperateRecord record)
        {
            // The record is inserted first, with ID as its identity column. Park_Channel is then
            // updated so the channel row carries the operator and time of its latest recorded
            // operation. All three values go through SqlEscape because they sit inside quoted SQL
            // literals.
            DataBaseCom._db.InsertIdentityBy(record, "ID");
            ChannelDal.Instance.UpdateFields("Park_Channel", string.Format("Operator='{0}',OperateTime='{1}'", SqlEscape(record.Operator), SqlEscape(record.OperateTime)), string.Format(" AND channelid='{0}'", SqlEscape(record.ChannelId)));
        }

        public void Update(ChannelModel channel)
        {
            ChannelDal.Instance.Update(channel, "channelid", channel.channelid);
        }

        public void UpdateList(string parkId, List<ChannelModel> channels, string user)
        {
            ChannelDal.Instance.UpdateList(parkId, channels, user);
        }

        public DataTable GetTable(string parkId)
        {
            DataTable table = ChannelDal.Instance.GetTable(parkId);
            // Each source column must exist in the DAL table; if one is missing, the indexer
            // returns null and the rename throws.
            table.Columns["channelname"].ColumnName = "车道名称";
            table.Columns["channelno"].ColumnName = "车道编号";
            table.Columns["iosign"].ColumnName = "进出标记";
            table.Columns["Operator"].ColumnName = "操作人";
            table.Columns["OperateTime"].ColumnName = "操作时间";
            return table;
        }

        public DataTable GetOperateRecords(string channelId, int pageIndex, int pageSize)
        {
            DataTable table = ChannelDal.Instance.GetOperateRecords(channelId, pageIndex, pageSize);
            table.Columns["channelname"].ColumnName = "车道名称";
            table.Columns["OperateType"].ColumnName = "事项";
            table.Columns["Reason"].ColumnName = "备注";
            table.Columns["Operator"].ColumnName = "操作人";
            table.Columns["OperateTime"].ColumnName = "操作时间";
            return table;
        }

        public int GetOperateRecordsCount(string channelId)
        {
            return ChannelDal.Instance.GetOperateRecordsCount(channelId);
        }

        private static string SqlEscape(object value)
        {
            // Doubles every single quote so the text can sit inside a '...' SQL literal;
            // Convert.ToString turns null into an empty string.
            return Convert.ToString(value).Replace("'", "''");
        }
    }
}
