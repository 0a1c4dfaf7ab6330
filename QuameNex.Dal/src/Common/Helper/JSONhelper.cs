/*
 * Serializes objects to JSON with dates written as yyyy-MM-dd HH:mm:ss, and deserializes without
 * turning date-like text into DateTime, through two shared settings objects. The alias methods all
 * lead to ToJson or JsonToObj. DataTable2Json builds its array by hand so that every cell becomes
 * a JSON string. The name-wrapping variants place that array, or a serialized list, under a single
 * quoted key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Newtonsoft.Json;

namespace QuameNex.Common
{
    /// <summary>
    /// JSON 序列化帮助类（Newtonsoft.Json）
    /// </summary>
    public static class JSONhelper
    {
        /// <summary>
        /// Every serializing path here uses these settings, including JsonMessage.ToString, so
        /// changing the format changes all JSON output.
        /// </summary>
        private static readonly JsonSerializerSettings WriteSettings = new JsonSerializerSettings { DateFormatString = "yyyy-MM-dd HH:mm:ss" };
        // 读取时保留原字符串，不把像日期的文本转成 DateTime
        private static readonly JsonSerializerSettings ReadSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        public static string ToJson(this object obj)
        {
            return JsonConvert.SerializeObject(obj, WriteSettings);
        }

        public static string ObjToJson(this object obj)
        {
            return ToJson(obj);
        }

        public static string GetJsonFromObj(object obj)
        {
            return ToJson(obj);
        }

        public static T JsonToObj<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, ReadSettings);
        }

        public static T ConvertToObject<T>(string json)
        {
            return JsonToObj<T>(json);
        }

        public static Dictionary<TKey, TValue> DeserializeStringToDictionary<TKey, TValue>(string json)
        {
            return JsonToObj<Dictionary<TKey, TValue>>(json);
        }

        /// <summary>列表转 json 数组</summary>
        public static string ListToJson<T>(IEnumerable<T> list)
        {
            return ToJson(list);
        }

        /// <summary>列表转 {"name":[...]}</summary>
        public static string ListToJson<T>(IEnumerable<T> list, string name)
        {
            // JsonConvert.ToString quotes and escapes the name, so a name containing quotes still
            // gives valid JSON; e.g. name "rows" and a two-item list give {"rows":[...,...]}.
            return "{" + JsonConvert.ToString(name) + ":" + ToJson(list) + "}";
        }

        /// <summary>DataTable 转 {"name":[{"列":"值",...}]}，值一律为字符串（bool 为 True/False）</summary>
        public static string DataTableToNameJson(string name, DataTable dt)
        {
            return "{" + JsonConvert.ToString(name) + ":" + DataTable2Json(dt) + "}";
        }

        /// <summary>DataTable 转 [{"列":"值",...}]</summary>
        public static string DataTable2Json(DataTable dt)
        {
            // A null table yields "[]", not null.
            StringBuilder sb = new StringBuilder("[");
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    sb.Append('{');
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        if (j > 0) sb.Append(',');
                        object v = dt.Rows[i][j];
                        // Null and DBNull become empty strings, and DateTime uses the same format
                        // as WriteSettings. Everything else goes through ToString, so numbers and
                        // bools arrive as strings, e.g. true as "True".
                        string s = v == null || v is DBNull ? "" : v is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss") : v.ToString();
                        // Both the column name and the value pass through JsonConvert.ToString, so
                        // they are quoted and escaped.
                        sb.Append(JsonConvert.ToString(dt.Columns[j].ColumnName)).Append(':').Append(JsonConvert.ToString(s));
                    }
                    sb.Append('}');
                }
            }
            return sb.Append(']').ToString();
        }
    }
}
