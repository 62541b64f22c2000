/*
 * Provides generic list, insert, update, delete, sort and detail operations for MySQL admin
 * content tables, driven by a map from table name to column types that is passed in as the
 * database object. IndexData turns query-string filters into parameterized WHERE fragments and
 * pages the result, either with one LIMIT query or through QueryList when a table is split into
 * numbered shards. Shards are registered in sys_BigTableList with StartId/EndId ranges.
 * GetTableName picks or creates the shard that Add writes to, while QueryList, QueryDetail and
 * QueryDetailById read across the registered shards. Default columns that the methods add to a
 * table's entry are written into that shared map, so they persist for later calls on the same
 * database object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Security.Cryptography;
using MySql.Data.MySqlClient;
using System.Data;
using System.Data.Common;
using System.Web;
using LitJson;
using System.Xml.XPath;
using System.Xml.Serialization;
using CSRedis;
using Microsoft.AspNetCore.Http;
using MySystemLib;

namespace Library
{
    /// <summary>
    /// 后台内容共用方法类
    /// </summary>
    public class AdminContentOther
    {
        /// <summary>
        /// Request whose query string supplies the filter values that getRequest reads.
        /// </summary>
        private HttpContext _context = null;
        /// <summary>
        /// Cast on each use to Dictionary&lt;string, Dictionary&lt;string, string&gt;&gt;: table
        /// name to column name to type name (nvarchar, varchar, int, numeric, datetime, bit,
        /// mediumtext, longtext).
        /// </summary>
        private object _database = null;

        public AdminContentOther(HttpContext context, object database)
        {
            _database = database;
            _context = context;
        }

        /// <summary>
        /// 通用的查询列表
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Fields">Key-字段名，Value-类型(-1:单选项无无限定，0:单选项有限定,1:单选项无限定spui,2:输入框完全匹配,21:输入框左侧匹配,22:输入框右侧匹配,3:日期,31:日期大于等于,32:日期小于等于)</param>
        /// <param name="OrderBy">排序</param>
        /// <returns></returns>
        public Dictionary<string, object> IndexData(string TableName, Dictionary<string, string> Fields, string OrderBy)
        {
            // Defaults to a non-sharded table ("0"), the first page, 20 rows and no extra
            // condition.
            return IndexData(TableName, Fields, OrderBy, "0", 1, 20);
        }

        /// <summary>
        /// 通用的查询列表
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Fields">Key-字段名，Value-类型(-1:单选项无无限定，0:单选项有限定,1:单选项无限定spui,2:输入框完全匹配,21:输入框左侧匹配,22:输入框右侧匹配,3:日期,31:日期大于等于,32:日期小于等于)</param>
        /// <param name="OrderBy">排序</param>
        /// <param name="IsPartition">是否分表</param>
        /// <returns></returns>
        public Dictionary<string, object> IndexData(string TableName, Dictionary<string, string> Fields, string OrderBy, string IsPartition)
        {
            return IndexData(TableName, Fields, OrderBy, IsPartition, 1, 20);
        }

        /// <summary>
        /// 通用的查询列表
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Fields">Key-字段名，Value-类型(-1:单选项无无限定，0:单选项有限定,1:单选项无限定spui,2:输入框完全匹配,21:输入框左侧匹配,22:输入框右侧匹配,3:日期,31:日期大于等于,32:日期小于等于)</param>
        /// <param name="OrderBy">排序</param>
        /// <param name="IsPartition">是否分表</param>
        /// <param name="PageNum">页码</param>
        /// <returns></returns>
        public Dictionary<string, object> IndexData(string TableName, Dictionary<string, string> Fields, string OrderBy, string IsPartition, int PageNum)
        {
            return IndexData(TableName, Fields, OrderBy, IsPartition, PageNum, 20);
        }

        /// <summary>
        /// 通用的查询列表
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Fields">Key-字段名，Value-类型(-1:单选项无无限定，0:单选项有限定,1:单选项无限定spui,2:输入框完全匹配,21:输入框左侧匹配,22:输入框右侧匹配,3:日期,31:日期大于等于,32:日期小于等于)</param>
        /// <param name="OrderBy">排序</param>
        /// <param name="IsPartition">是否分表</param>
        /// <param name="PageNum">页码</param>
        /// <param name="PageSize">页大小</param>
        /// <returns></returns>
        public Dictionary<string, object> IndexData(string TableName, Dictionary<string, string> Fields, string OrderBy, string IsPartition, int PageNum, int PageSize)
        {
            // An empty extra condition means only the request filters restrict rows, and the "*"
            // field default returns the full default column set.
            return IndexData(TableName, Fields, OrderBy, IsPartition, PageNum, PageSize, "");
        }

        /// <summary>
        /// 通用的查询列表
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Fields">Key-字段名，Value-类型(-1:单选项无无限定，0:单选项有限定,1:单选项无限定spui,2:输入框完全匹配,21:输入框左侧匹配,22:输入框右侧匹配,3:日期,31:日期大于等于,32:日期小于等于)</param>
        /// <param name="OrderBy">排序</param>
        /// <param name="IsPartition">是否分表</param>
        /// <param name="PageNum">页码</param>
        /// <param name="PageSize">页大小</param>
        /// <param name="Condition">追加条件</param>
        /// <param name="field">指定返回值字段</param>
        /// <param name="HasDefaultFields">是否返回默认字段</param>
        /// <returns></returns>
        public Dictionary<string, object> IndexData(string TableName, Dictionary<string, string> Fields, string OrderBy, string IsPartition, int PageNum, int PageSize, string Condition, string field = "*", bool HasDefaultFields = true)
        {
            // When SystemPublicFuction.check() is false, the caller gets an empty dictionary
            // instead of the code/msg/count/data shape built below.
            if (!SystemPublicFuction.check()) { return new Dictionary<string, object>(); }
            // Each table's inner dictionary maps a column to the type name that chooses both the
            // MySqlDbType and the output formatting.
            Dictionary<string, Dictionary<string, string>> sysData = _database as Dictionary<string, Dictionary<string, string>>;

            string currentUrl = "";
            if (!string.IsNullOrEmpty(getRequest("menu")))
            {
                currentUrl += "menu=" + getRequest("menu") + "&";
            }

            string conditions = Condition;
            List<MySqlParameter> paras = new List<MySqlParameter>();

            // Throws KeyNotFoundException if TableName has no entry. The columns added below are
            // stored in the shared map itself, so they remain there on later calls.
            Dictionary<string, string> defaultFields = sysData[TableName];
            if (!defaultFields.ContainsKey("Id"))
            {
                defaultFields.Add("Id", "int");
            }
            if (!defaultFields.ContainsKey("QueryCount"))
            {
                defaultFields.Add("QueryCount", "int");
            }
            if (!defaultFields.ContainsKey("Status"))
            {
                defaultFields.Add("Status", "int");
            }
            if (!defaultFields.ContainsKey("SeoTitle"))
            {
                defaultFields.Add("SeoTitle", "nvarchar");
            }
            if (!defaultFields.ContainsKey("SeoKeyword"))
            {
                defaultFields.Add("SeoKeyword", "nvarchar");
            }
            if (!defaultFields.ContainsKey("SeoDescription"))
            {
                defaultFields.Add("SeoDescription", "nvarchar");
            }
            if (!defaultFields.ContainsKey("CreateDate"))
            {
                defaultFields.Add("CreateDate", "datetime");
            }
            if (!defaultFields.ContainsKey("UpdateDate"))
            {
                defaultFields.Add("UpdateDate", "datetime");
            }

            // Each key of Fields is looked up in the query string, and also as key+"Data" for
            // range dates; a key with neither value adds nothing.
            foreach (string key in Fields.Keys)
            {
                if (!string.IsNullOrEmpty(getRequest(key)) || !string.IsNullOrEmpty(getRequest(key + "Data")))
                {
                    currentUrl += key + "=" + getRequest(key) + "&";

                    string value = getRequest(key);
                    // Type 3 ranges take their text from key+"Data" instead: a key CreateDate
                    // reads CreateDateData, which holds "start - end".
                    if (Fields[key] == "3") { value = getRequest(key + "Data"); }

                    if (!string.IsNullOrEmpty(value))
                    {
                        string realKey = key;
                        // Types 31 and 32 put a one-character prefix on the request key and name a
                        // bound of the column after it. For example, "sCreateDate" maps to column
                        // CreateDate, so the start and end bounds can arrive under distinct keys.
                        if (Fields[key] == "31" || Fields[key] == "32") { realKey = realKey.Substring(1); }

                        //参数化查询
                        if (defaultFields[realKey] == "nvarchar")
                        {
                            paras.Add(SetSqlParameter(key, MySqlDbType.VarChar, value));
                        }
                        else if (defaultFields[realKey] == "varchar")
                        {
                            paras.Add(SetSqlParameter(key, MySqlDbType.VarChar, value));
                        }
                        else if (defaultFields[realKey] == "int")
                        {
                            paras.Add(SetSqlParameter(key, MySqlDbType.Int32, int.Parse(value)));
                        }
                        else if (defaultFields[realKey] == "numeric")
                        {
                            paras.Add(SetSqlParameter(key, MySqlDbType.Decimal, decimal.Parse(value)));
                        }
                        else if (defaultFields[realKey] == "datetime")
                        {
                            if (Fields[key] == "3")
                            {
                                // Splits "start - end" on " - " into the parameters s{key} and
                                // e{key}. A value without that separator has no second element,
                                // and indexing it throws.
                                string[] values = value.Split(new string[] { " - " }, StringSplitOptions.None);
                                paras.Add(SetSqlParameter("s" + key, MySqlDbType.Datetime, DateTime.Parse(values[0])));
                                paras.Add(SetSqlParameter("e" + key, MySqlDbType.Datetime, DateTime.Parse(values[1])));
                            }
                            else
                            {
                                paras.Add(SetSqlParameter(key, MySqlDbType.Datetime, DateTime.Parse(value)));
                            }
                        }
                        else if (defaultFields[realKey] == "bit")
                        {
                            // Maps "1" to True and "0" to False, and any other text that is not
                            // True or False to False, so bool.Parse only ever sees a valid
                            // literal.
                            if (value == "1") { value = "True"; }
                            else if (value == "0") { value = "False"; }
                            else if (value != "True" && value != "False") { value = "False"; }

                            paras.Add(SetSqlParameter(key, MySqlDbType.Bit, bool.Parse(value)));
                        }

                        //拼接SQL
                        if (Fields[key] == "-1")
                        {
                            if (int.Parse(value) > -1)
                            {
                                conditions += " and " + key + "=@" + key;
                            }
                        }
                        else if (Fields[key] == "0")
                        {
                            if (int.Parse(value) > 0)
                            {
                                conditions += " and " + key + "=@" + key;
                            }
                        }
                        else if (Fields[key] == "1")
                        {
                            // Type 1 always filters by equality, whatever the value.
                            conditions += " and " + key + "=@" + key;
                        }
                        else if (Fields[key] == "2")
                        {
                            // Type 2 matches the text anywhere in the column, type 21 only at its
                            // start (value%), and type 22 only at its end (%value).
                            conditions += " and " + key + " like CONCAT('%',@" + key + ",'%')";
                        }
                        else if (Fields[key] == "21")
                        {
                            conditions += " and " + key + " like CONCAT(@" + key + ",'%')";
                        }
                        else if (Fields[key] == "22")
                        {
                            conditions += " and " + key + " like CONCAT('%',@" + key + ")";
                        }
                        else if (Fields[key] == "3")
                        {
                            // Both ends of the range are inclusive, and the column name is the key
                            // itself, not a prefixed form.
                            conditions += " and " + key + ">=@s" + key + " and " + key + "<=@e" + key;
                        }
                        else if (Fields[key] == "31")
                        {
                            // Substring(1) drops the prefix again, so "sCreateDate" compares
                            // column CreateDate against the parameter sCreateDate.
                            conditions += " and " + key.Substring(1) + ">=@" + key;
                        }
                        else if (Fields[key] == "32")
                        {
                            conditions += " and " + key.Substring(1) + "<=@" + key;
                        }
                    }
                }
            }

            DataTable dt = new DataTable();
            // IsPartition "1" goes through QueryList, which reads the shards registered for the
            // table. Any other value runs one query against TableName, selecting the requested
            // field list.
            if (IsPartition == "1")
            {
                // The sharded path always selects "*", whatever field was passed.
                dt = QueryList("*", TableName, "1=1" + conditions, OrderBy, PageNum, PageSize, paras.ToArray());
            }
            else
            {
                string querySql = "";
                if (PageNum > 1)
                {
                    // Offset paging: PageNum 3 with PageSize 20 gives startId 40 and "limit
                    // 40,20", which is rows 41 to 60 of the ordering.
                    int startId = (PageNum - 1) * PageSize;
                    querySql = "select " + field + " from " + TableName + " where 1=1" + conditions + " order by " + OrderBy + " limit " + startId.ToString() + "," + PageSize.ToString();
                }
                else
                {
                    // Page 1, or any PageNum below 2, takes the first PageSize rows.
                    querySql = "select " + field + " from " + TableName + " where 1=1" + conditions + " order by " + OrderBy + " limit " + PageSize.ToString();
                }
                dt = OtherMySqlConn.dtable(querySql, paras.ToArray());
            }
            int Count = 0;
            // The total reuses the same conditions and parameters but counts only rows of
            // TableName itself, not its numbered shards.
            DataTable countDt = OtherMySqlConn.dtable("select count(Id) from " + TableName + " where 1=1" + conditions, paras.ToArray());
            if (countDt.Rows.Count > 0)
            {
                // Count stays 0 if the count query returns no row.
                Count = int.Parse(countDt.Rows[0][0].ToString());
            }

            List<Dictionary<string, object>> data = new List<Dictionary<string, object>>();
            foreach (DataRow item in dt.Rows)
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();

                //处理默认列
                if (HasDefaultFields)
                {
                    dic.Add("Id", item["Id"]);
                    dic.Add("Sort", item["Sort"]);
                    dic.Add("Status", item["Status"]);
                    dic.Add("QueryCount", item["QueryCount"]);
                    // Dates are re-emitted as "yyyy-MM-dd HH:mm:ss", and a null or empty value
                    // becomes "".
                    dic.Add("CreateDate", (string.IsNullOrEmpty(item["CreateDate"].ToString()) ? "" : DateTime.Parse(item["CreateDate"].ToString()).ToString("yyyy-MM-dd HH:mm:ss")));
                    dic.Add("UpdateDate", (string.IsNullOrEmpty(item["UpdateDate"].ToString()) ? "" : DateTime.Parse(item["UpdateDate"].ToString()).ToString("yyyy-MM-dd HH:mm:ss")));
                    dic.Add("SeoTitle", item["SeoTitle"].ToString());
                    dic.Add("SeoKeyword", item["SeoKeyword"].ToString());
                    dic.Add("SeoDescription", item["SeoDescription"].ToString());

                    // Keys already taken by the fixed columns are skipped, so each column appears
                    // once in the row dictionary.
                    foreach (string key in defaultFields.Keys)
                    {
                        if (!dic.ContainsKey(key))
                        {
                            string fieldType = defaultFields.ContainsKey(key) ? defaultFields[key] : "";
                            if (fieldType == "datetime")
                            {
                                dic.Add(key, (string.IsNullOrEmpty(item[key].ToString()) ? "" : DateTime.Parse(item[key].ToString()).ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                            else
                            {
                                dic.Add(key, item[key].ToString());
                            }
                        }
                    }
                }
                else
                {
                    // Otherwise only the comma-separated names in field are returned. Each name
                    // must match a result column exactly, because spaces around the commas are
                    // kept.
                    string[] fieldArray = field.Split(',');
                    foreach (string key in fieldArray)
                    {
                        if (!dic.ContainsKey(key))
                        {
                            string fieldType = defaultFields.ContainsKey(key) ? defaultFields[key] : "";
                            if (fieldType == "datetime")
                            {
                                dic.Add(key, (string.IsNullOrEmpty(item[key].ToString()) ? "" : DateTime.Parse(item[key].ToString()).ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                            else
                            {
                                dic.Add(key, item[key].ToString());
                            }
                        }
                    }
                }

                data.Add(dic);
            }

            // The result always carries code 0 and an empty msg, plus the total count and the
            // current page's rows.
            Dictionary<string, object> response = new Dictionary<string, object>();
            response.Add("code", 0);
            response.Add("msg", "");
            response.Add("count", Count);
            response.Add("data", data);

            return response;
        }

        /// <summary>
        /// 通用的添加
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Fields">添加的字段</param>
        /// <param name="Count">数据量，用于判断是否进行分表</param>
        /// <param name="SycnUpdateDate">是否同步UpdateDate</param>
        /// <returns></returns>
        public int Add(string TableName, Dictionary<string, object> Fields, int Count = 0, bool SycnUpdateDate = true)
        {
            // Returns -1 when the check fails. Otherwise it returns the new Id, or 0 if the insert
            // returns no row.
            if (!SystemPublicFuction.check()) { return -1; }
            // With Count above 0 this may switch to the latest shard or create a new one. The
            // schema lookup below therefore needs an entry under the resolved name, not only the
            // base name.
            TableName = GetTableName(TableName, Count);

            Dictionary<string, Dictionary<string, string>> sysData = _database as Dictionary<string, Dictionary<string, string>>;

            List<MySqlParameter> paras = new List<MySqlParameter>();
            Dictionary<string, string> defaultFields = sysData[TableName];
            if (!defaultFields.ContainsKey("Status"))
            {
                defaultFields.Add("Status", "int");
            }
            if (!defaultFields.ContainsKey("Sort"))
            {
                defaultFields.Add("Sort", "int");
            }
            if (!defaultFields.ContainsKey("SeoTitle"))
            {
                defaultFields.Add("SeoTitle", "nvarchar");
            }
            if (!defaultFields.ContainsKey("SeoKeyword"))
            {
                defaultFields.Add("SeoKeyword", "nvarchar");
            }
            if (!defaultFields.ContainsKey("SeoDescription"))
            {
                defaultFields.Add("SeoDescription", "nvarchar");
            }
            if (!defaultFields.ContainsKey("CreateDate"))
            {
                defaultFields.Add("CreateDate", "datetime");
            }

            string sqlFields = "";
            string sqlValues = "";
            // A null value is skipped, so its column is left to the database default. Every
            // non-null key must exist in the field map, or the lookup throws.
            foreach (string key in Fields.Keys)
            {
                if (Fields[key] != null)
                {
                    sqlFields += key + ",";
                    sqlValues += "?" + key + ",";

                    //参数化查询
                    if (defaultFields[key] == "nvarchar")
                    {
                        paras.Add(SetSqlParameter(key, MySqlDbType.VarChar, Fields[key]));
                    }
                    else if (defaultFields[key] == "varchar")
                    {
                        paras.Add(SetSqlParameter(key, MySqlDbType.VarChar, Fields[key]));
                    }
                    else if (defaultFields[key] == "int")
                    {
                        paras.Add(SetSqlParameter(key, MySqlDbType.Int32, Fields[key]));
                    }
                    else if (defaultFields[key] == "numeric")
                    {
                        paras.Add(SetSqlParameter(key, MySqlDbType.Decimal, Fields[key]));
                    }
                    else if (defaultFields[key] == "datetime")
                    {
                        paras.Add(SetSqlParameter(key, MySqlDbType.Datetime, Fields[key]));
                    }
                    else if (defaultFields[key] == "bit")
                    {
                        paras.Add(SetSqlParameter(key, MySqlDbType.Bit, Fields[key]));
                    }
                    else if (defaultFields[key] == "mediumtext")
                    {
                        paras.Add(SetSqlParameter(key, MySqlDbType.MediumText, Fields[key]));
                    }
                    else if (defaultFields[key] == "longtext")
                    {
                        paras.Add(SetSqlParameter(key, MySqlDbType.LongText, Fields[key]));
                    }
                }
            }

            // CreateDate is always set to the current time, and UpdateDate is set too unless
            // SycnUpdateDate is false. Fields must not contain either column, or it would be named
            // twice in the insert.
            if (SycnUpdateDate)
            {
                sqlFields += "CreateDate,UpdateDate";
                sqlValues += "?CreateDate,?UpdateDate";
            }
            else
            {
                sqlFields += "CreateDate";
                sqlValues += "?CreateDate";
            }
            //参数化查询
            paras.Add(SetSqlParameter("CreateDate", MySqlDbType.Datetime, DateTime.Now));
            if (SycnUpdateDate)
            {
                paras.Add(SetSqlParameter("UpdateDate", MySqlDbType.Datetime, DateTime.Now));
            }

            // The trailing "select @@IDENTITY" lets the same command return the generated Id as
            // its first cell.
            string sql = "insert into " + TableName + " (" + sqlFields + ") values (" + sqlValues + ");select @@IDENTITY";
            int Id = 0;
            DataTable dt = OtherMySqlConn.dtable(sql, paras.ToArray());
            if (dt.Rows.Count > 0)
            {
                // The identity value is read as text and parsed, so an Id above int.MaxValue would
                // throw.
                Id = int.Parse(dt.Rows[0][0].ToString());
            }
            return Id;
        }

        /// <summary>
        /// 通用的修改
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Fields">更新的字段</param>
        /// <param name="Id">更新的Id</param>
        public void Edit(string TableName, Dictionary<string, object> Fields, int Id)
        {
            // Count 0 makes GetTableName return the name unchanged, so Edit, Delete and Sort act
            // only on the named table, never on a shard.
            if (!SystemPublicFuction.check()) { return; }
            TableName = GetTableName(TableName, 0);

            Dictionary<string, Dictionary<string, string>> sysData = _database as Dictionary<string, Dictionary<string, string>>;

            List<MySqlParameter> paras = new List<MySqlParameter>();
            Dictionary<string, string> defaultFields = sysData[TableName];
            if (!defaultFields.ContainsKey("Status"))
            {
                defaultFields.Add("Status", "int");
            }
            if (!defaultFields.ContainsKey("SeoTitle"))
            {
                defaultFields.Add("SeoTitle", "nvarchar");
            }
            if (!defaultFields.ContainsKey("SeoKeyword"))
            {
                defaultFields.Add("SeoKeyword", "nvarchar");
            }
            if (!defaultFields.ContainsKey("SeoDescription"))
            {
                defaultFields.Add("SeoDescription", "nvarchar");
            }
            if (!defaultFields.ContainsKey("UpdateDate"))
            {
                defaultFields.Add("UpdateDate", "datetime");
            }

            string sqlFields = "";
            // Unlike Add, null values are written. Strings become "", int and numeric become 0,
            // and the other types pass null through. Every key must exist in the field map.
            foreach (string key in Fields.Keys)
            {
                sqlFields += key + "=?" + key + ",";

                //参数化查询
                if (defaultFields[key] == "nvarchar")
                {
                    string newValue = Fields[key] == null ? "" : Fields[key].ToString();

                    paras.Add(SetSqlParameter(key, MySqlDbType.VarChar, newValue));
                }
                else if (defaultFields[key] == "varchar")
                {
                    string newValue = Fields[key] == null ? "" : Fields[key].ToString();

                    paras.Add(SetSqlParameter(key, MySqlDbType.VarChar, newValue));
                }
                else if (defaultFields[key] == "int")
                {
                    // The unboxing cast needs exactly a boxed int, or a boxed decimal in the
                    // numeric case. A long or a string throws InvalidCastException.
                    int newValue = Fields[key] == null ? 0 : (int)Fields[key];

                    paras.Add(SetSqlParameter(key, MySqlDbType.Int32, newValue));
                }
                else if (defaultFields[key] == "numeric")
                {
                    decimal newValue = Fields[key] == null ? decimal.Zero : (decimal)Fields[key];

                    paras.Add(SetSqlParameter(key, MySqlDbType.Decimal, newValue));
                }
                else if (defaultFields[key] == "datetime")
                {
                    paras.Add(SetSqlParameter(key, MySqlDbType.Datetime, Fields[key]));
                }
                else if (defaultFields[key] == "bit")
                {
                    paras.Add(SetSqlParameter(key, MySqlDbType.Bit, Fields[key]));
                }
                else if (defaultFields[key] == "mediumtext")
                {
                    paras.Add(SetSqlParameter(key, MySqlDbType.MediumText, Fields[key]));
                }
                else if (defaultFields[key] == "longtext")
                {
                    paras.Add(SetSqlParameter(key, MySqlDbType.LongText, Fields[key]));
                }
            }
            // UpdateDate is always appended last and set to now, which also closes the trailing
            // comma left by the loop. Fields must therefore not include UpdateDate.
            sqlFields += "UpdateDate=?UpdateDate";
            //参数化查询
            paras.Add(SetSqlParameter("UpdateDate", MySqlDbType.Datetime, DateTime.Now));

            // Id is an int, so concatenating it produces only a number in the WHERE clause.
            string sql = "update " + TableName + " set " + sqlFields + " where Id=" + Id;
            OtherMySqlConn.op(sql, paras.ToArray());
        }

        /// <summary>
        /// 通用的删除
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Id">Id</param>
        public void Delete(string TableName, int Id)
        {
            if (!SystemPublicFuction.check()) { return; }
            TableName = GetTableName(TableName, 0);

            List<MySqlParameter> paras = new List<MySqlParameter>();
            // Rows are removed by primary key, and a nonexistent Id deletes nothing.
            paras.Add(SetSqlParameter("Id", MySqlDbType.Int32, Id));

            OtherMySqlConn.op("delete from " + TableName + " where Id=?Id", paras.ToArray());
        }

        /// <summary>
        /// 通用的排序
        /// </summary>
        /// <param name="TableName">表名称</param>
        /// <param name="Sort">权重</param>
        /// <param name="Id">Id</param>
        public void Sort(string TableName, int Sort, int Id)
        {
            if (!SystemPublicFuction.check()) { return; }
            TableName = GetTableName(TableName, 0);

            List<MySqlParameter> paras = new List<MySqlParameter>();
            paras.Add(SetSqlParameter("Id", MySqlDbType.Int32, Id));
            paras.Add(SetSqlParameter("Sort", MySqlDbType.Int32, Sort));
            // Only the Sort weight and nothing else changes, not even UpdateDate.
            OtherMySqlConn.op("update " + TableName + " set Sort=?Sort where Id=?Id", paras.ToArray());
        }

        /// <summary>
        /// 生成 MySqlParameter
        /// </summary>
        /// <param name="FieldName">键</param>
        /// <param name="FieldType">类型</param>
        /// <param name="Value">值</param>
        /// <returns></returns>
        private MySqlParameter SetSqlParameter(string FieldName, MySqlDbType FieldType, Object Value)
        {
            // The parameter name gets a "?" prefix, so FieldName "Status" becomes "?Status" to
            // match the ?Status markers in the Add, Edit, Delete and Sort SQL.
            MySqlParameter value = new MySqlParameter();
            value.ParameterName = "?" + FieldName;
            value.MySqlDbType = FieldType;
            value.Value = Value;
            return value;
        }

        /// <summary>
        /// 请求操作 先GET再POST
        /// </summary>
        /// <param name="key">键</param>
        /// <returns></returns>
        private string getRequest(string key)
        {
            // Reads the query string only. A missing or empty key yields "", so callers can test
            // the result with IsNullOrEmpty.
            HttpRequest request = _context.Request;
            if (!string.IsNullOrEmpty(request.Query[key]))
            {
                return request.Query[key];
            }
            else

            {
                return "";
            }
        }

        /// <summary>
        /// 查询动态列表
        /// </summary>
        /// <param name="Fields">字段</param>
        /// <param name="TableName">表名</param>
        /// <param name="Condition">条件</param>
        /// <param name="OrderBy">排序</param>
        /// <param name="PageNum">页码</param>
        /// <param name="PageSize">页大小</param>
        /// <returns></returns>
        public DataTable QueryList(string Fields, string TableName, string Condition, string OrderBy, int PageNum, int PageSize, params MySqlParameter[] pc)
        {
            // Returns an empty table when no sys_BigTableList name begins with TableName, even if
            // the base table holds rows.
            DataTable DtTable = new DataTable();

            // The LIKE prefix match returns every registered name that starts with TableName,
            // highest StartId first, so the newest shard comes first.
            DataTable dt = OtherMySqlConn.dtable(
                "select TableEnName,StartId,EndId,StartCreateDate,EndCreateDate" +
                " from sys_BigTableList where TableEnName like CONCAT(?TableName,'%') order by StartId desc",
                new MySqlParameter[] { SetSqlParameter("TableName", MySqlDbType.VarChar, TableName) }
            );
            if (dt.Rows.Count > 0)
            {
                // With exactly one registration, the query runs against TableName directly,
                // whatever name that row holds.
                if (dt.Rows.Count == 1)
                {
                    string sql = "";
                    if (PageNum > 1)
                    {
                        // PageNum 3 with PageSize 20 gives startRownum 41 and endRownum 60 in the
                        // ROW_NUMBER ordering of the filtered rows.
                        int startRownum = (PageNum - 1) * PageSize + 1;
                        int endRownum = startRownum + PageSize - 1;
                        sql = "select * from (select " + Fields + ",ROW_NUMBER() over (order by " + OrderBy + ") as rownum from " + TableName + " where " + Condition + ") tb where rownum between " + startRownum + " and " + endRownum;
                    }
                    else
                    {
                        sql = "select " + Fields + " from " + TableName + " where " + Condition + " order by " + OrderBy + " limit " + PageSize;
                    }
                    DtTable = OtherMySqlConn.dtable(sql, pc);
                }
                else
                {
                    string sql = "";
                    if (PageNum > 1)
                    {
                        // With several shards, the code walks them from the newest and merges rows
                        // until the page holds PageSize rows.
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            //分表表名加数字
                            string dtTableName = dt.Rows[i]["TableEnName"].ToString();
                            // The shard suffix is the registered name with TableName removed. An
                            // empty suffix or "1" maps to the unsuffixed base table. For example,
                            // "news3" gives "3" and is queried as news3, while a remainder that is
                            // not numeric makes int.Parse throw.
                            string realTableAppend = dtTableName.Replace(TableName, "");
                            int intTableAppend = string.IsNullOrEmpty(realTableAppend) ? 1 : int.Parse(realTableAppend);
                            if (intTableAppend == 1) { realTableAppend = ""; }

                            // surplus is the number of rows the page still lacks. Until some shard
                            // returns rows, the window uses surplus equal to PageSize, so page 2
                            // of 20 reads rows 21 to 40 of that shard. Later shards fill the rest
                            // from their own first rows.
                            int surplus = PageSize - DtTable.Rows.Count;
                            if (DtTable.Rows.Count == 0)
                            {
                                int startRownum = (PageNum - 1) * surplus + 1;
                                int endRownum = startRownum + surplus - 1;
                                sql = "select * from (select " + Fields + ",ROW_NUMBER() over (order by " + OrderBy + ") as rownum from " + TableName + realTableAppend + " where " + Condition + ") tb where rownum between " + startRownum + " and " + endRownum;
                            }
                            else
                            {
                                sql = "select " + Fields + " from " + TableName + realTableAppend + " where " + Condition + " order by " + OrderBy + " limit " + surplus;
                            }
                            DataTable tempDt = OtherMySqlConn.dtable(sql, pc);
                            if (tempDt.Rows.Count > 0)
                            {
                                DtTable.Merge(tempDt);
                                // Stops as soon as the page is full, so older shards are not
                                // queried.
                                if (DtTable.Rows.Count >= PageSize)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // First page: each shard, newest first, contributes up to the remaining
                        // count from its first rows in OrderBy order.
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            //分表表名加数字
                            string dtTableName = dt.Rows[i]["TableEnName"].ToString();
                            string realTableAppend = dtTableName.Replace(TableName, "");
                            int intTableAppend = string.IsNullOrEmpty(realTableAppend) ? 1 : int.Parse(realTableAppend);
                            if (intTableAppend == 1) { realTableAppend = ""; }

                            int surplus = PageSize - DtTable.Rows.Count;
                            sql = "select " + Fields + " from " + TableName + realTableAppend + " where " + Condition + " order by " + OrderBy + " limit " + surplus;
                            DataTable tempDt = OtherMySqlConn.dtable(sql, pc);
                            if (tempDt.Rows.Count > 0)
                            {
                                DtTable.Merge(tempDt);
                                if (DtTable.Rows.Count >= PageSize)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return DtTable;
        }

        /// <summary>
        /// 根据条件查询最后一个符合的详情
        /// </summary>
        /// <param name="Fields">字段</param>
        /// <param name="TableName">表名</param>
        /// <param name="Condition">条件</param>
        /// <returns></returns>
        public DataTable QueryDetail(string Fields, string TableName, string Condition)
        {
            // Returns an empty table when no shard is registered or when no shard has a matching
            // row.
            DataTable DtTable = new DataTable();

            DataTable dt = OtherMySqlConn.dtable(
                "select TableEnName" +
                " from sys_BigTableList where TableEnName like CONCAT(?TableName,'%') order by StartId desc",
                new MySqlParameter[] { SetSqlParameter("TableName", MySqlDbType.VarChar, TableName) }
            );
            if (dt.Rows.Count > 0)
            {
                // Shards are tried from the highest StartId down. The first shard with a match
                // supplies the highest-Id row meeting Condition, which is used as raw SQL with no
                // parameters.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    //分表表名加数字
                    string dtTableName = dt.Rows[i]["TableEnName"].ToString();
                    string realTableAppend = dtTableName.Replace(TableName, "");
                    int intTableAppend = string.IsNullOrEmpty(realTableAppend) ? 1 : int.Parse(realTableAppend);
                    // The same suffix rule as QueryList applies: "1" or no suffix means the base
                    // table.
                    if (intTableAppend == 1) { realTableAppend = ""; }

                    string sql = "select " + Fields + " from " + TableName + realTableAppend + " where " + Condition + " order by Id desc limit 1";
                    DtTable = OtherMySqlConn.dtable(sql);
                    if (DtTable.Rows.Count > 0)
                    {
                        break;
                    }
                }
            }

            return DtTable;
        }

        /// <summary>
        /// 根据ID查询详情
        /// </summary>
        /// <param name="Fields">字段</param>
        /// <param name="TableName">表名</param>
        /// <param name="Id">ID</param>
        /// <returns></returns>
        public DataTable QueryDetailById(string Fields, string TableName, string Id)
        {
            DataTable DtTable = new DataTable();

            // Picks a registration whose StartId..EndId range contains Id; for example, Id 150
            // falls in 101..200. If several rows match, the first one returned is used.
            DataTable dt = OtherMySqlConn.dtable(
                "select TableEnName" +
                " from sys_BigTableList where TableEnName like CONCAT(?TableName,'%') and StartId<=?Id and EndId>=?Id",
                new MySqlParameter[] { SetSqlParameter("TableName", MySqlDbType.VarChar, TableName), SetSqlParameter("Id", MySqlDbType.VarChar, Id) }
            );
            if (dt.Rows.Count > 0)
            {
                // Queries the registered table name exactly as stored, so the suffix rule used by
                // the other readers does not apply here.
                string sql = "select " + Fields + " from " + dt.Rows[0]["TableEnName"].ToString() + " where Id=?Id";
                DtTable = OtherMySqlConn.dtable(sql, new MySqlParameter[] { SetSqlParameter("Id", MySqlDbType.VarChar, Id) });
            }

            // The table is empty when no registered range covers Id.
            return DtTable;
        }

        /// <summary>
        /// 获取正确的表名
        /// </summary>
        /// <param name="TableName">表名称</param>
        /// <param name="Count">数据量</param>
        /// <returns></returns>
        public string GetTableName(string TableName, int Count = 0)
        {
            // A Count of 0 or less returns TableName unchanged without touching the database.
            if (Count > 0)
            {
                // Reads only the registration with the highest StartId, which is the latest shard.
                DataTable dt = OtherMySqlConn.dtable(
                    "select TableEnName,StartId,EndId" +
                    " from sys_BigTableList where TableEnName like CONCAT(?TableName,'%') order by StartId desc limit 1",
                    new MySqlParameter[] { SetSqlParameter("TableName", MySqlDbType.VarChar, TableName) }
                );
                if (dt.Rows.Count > 0)
                {
                    string startId = dt.Rows[0]["StartId"].ToString();
                    string endId = dt.Rows[0]["EndId"].ToString();

                    // When EndId - StartId - 1 is at least Count, a new shard is started. For
                    // example, StartId 1, EndId 100 and Count 50 give 98 >= 50. Otherwise the
                    // latest shard's EndId is advanced and that shard is returned.
                    if (int.Parse(endId) - int.Parse(startId) - 1 >= Count)
                    {
                        string tableAppend = dt.Rows[0]["TableEnName"].ToString().Replace(TableName, "");
                        // A new shard is created only when the latest name carries a suffix. If
                        // the latest entry is the bare base name, TableName is returned unchanged
                        // and nothing is written.
                        if (!string.IsNullOrEmpty(tableAppend))
                        {
                            // For example, if the latest shard is news2 with EndId 100, news3 is
                            // created with news's structure and its auto_increment set to 101, so
                            // its Ids continue where the range left off.
                            int intTableAppend = int.Parse(tableAppend) + 1;
                            int newEndId = int.Parse(endId) + 1;
                            //新建表
                            OtherMySqlConn.op("create table " + TableName + intTableAppend.ToString() + " like " + TableName + ";" +
                                "ALTER TABLE " + TableName + intTableAppend.ToString() + " auto_increment=" + newEndId.ToString()
                            );
                            TableName = TableName + intTableAppend.ToString();
                            //插入PubBigTableList
                            OtherMySqlConn.op("insert into sys_BigTableList (TableEnName,StartId,EndId) values (?TableName," + newEndId.ToString() + "," + newEndId.ToString() + ")",
                                new MySqlParameter[] { SetSqlParameter("TableName", MySqlDbType.VarChar, TableName) });
                        }
                    }
                    else
                    {
                        //更新生成表endId
                        int newEndId = int.Parse(endId) + 1;
                        // EndId grows by one per call, so the range tracks each row about to be
                        // added to the current shard.
                        OtherMySqlConn.op("update sys_BigTableList set EndId=" + newEndId.ToString() + " where TableEnName=?TableEnName",
                            new MySqlParameter[] { SetSqlParameter("TableEnName", MySqlDbType.VarChar, dt.Rows[0]["TableEnName"].ToString()) });
                        // The returned name is the stored shard name, such as news2, not the base
                        // name.
                        TableName = dt.Rows[0]["TableEnName"].ToString();
                    }
                }
            }

            return TableName;
        }
    }
}
