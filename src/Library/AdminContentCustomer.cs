/*
 * Provides generic list, insert, update, delete and sort operations on MySQL tables for an admin
 * back end, plus lookups across tables split into numbered parts. The constructor stores the HTTP
 * context and a schema map. List filters come from the context's query string. The schema map goes
 * from table name to column name to a type string, and the typed methods use it to choose each
 * parameter's MySqlDbType. IndexData turns request values into a WHERE clause and parameters, runs
 * a page query and a count query, and returns a code/msg/count/data dictionary. Add may pass a row
 * count to GetTableName, which uses the sys_BigTableList registry to either extend the current
 * part's Id range or create the next numbered part; QueryDetail and QueryDetailById read that
 * registry to find which part holds a row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySystemLib;
using MySql.Data.MySqlClient;
using Microsoft.AspNetCore.Http;

namespace Library
{
    /// <summary>
    /// Holds only the two constructor arguments; getRequest reads _context on every call, so
    /// filters always come from the request this instance was built with.
    /// </summary>
    public class AdminContentCustomer
    {
        /// <summary>
        /// 环境对象
        /// </summary>
        private HttpContext _context;
        /// <summary>
        /// 数据词典
        /// </summary>
        private object _database;


        /// <summary>
        /// 初始化加载
        /// </summary>
        /// <param name="context">环境对象</param>
        /// <param name="database">数据词典</param>
        public AdminContentCustomer(HttpContext context, object database)
        {
            this._database = database;
            this._context = context;
        }

        /// <summary>
        /// 根据传入的字段数组和表名创建元素和数据
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Fields">字段数组,同时约束查询条件的字段类型</param>
        /// <param name="OrderBy">排序方式</param>
        /// <returns></returns>
        public Dictionary<string, object> IndexData(string TableName, Dictionary<string, string> Fields, string OrderBy)
        {
            // Defaults used by this overload: IsPartition "0", first page, 20 rows, no extra
            // condition, all columns.
            return IndexData(TableName, Fields, OrderBy, "0", 1, 20, "");
        }
        /// <summary>
        /// 根据传入的字段数组和表名创建元素和数据
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Fields">字段数组,同时约束查询条件的字段类型</param>
        /// <param name="OrderBy">排序方式</param>
        /// <param name="IsPartition">是否分表查询</param>
        /// <returns></returns>
        public Dictionary<string, object> IndexData(string TableName, Dictionary<string, string> Fields, string OrderBy, string IsPartition)
        {
            // Same defaults as above, but with the caller's IsPartition.
            return IndexData(TableName, Fields, OrderBy, IsPartition, 1, 20, "");
        }
        /// <summary>
        /// 根据传入的字段数组和表名创建元素和数据
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Fields">字段数组,同时约束查询条件的字段类型</param>
        /// <param name="OrderBy">排序方式</param>
        /// <param name="IsPartition">是否分表查询</param>
        /// <param name="PageNum">起始页</param>
        /// <returns></returns>
        public Dictionary<string, object> IndexData(string TableName, Dictionary<string, string> Fields, string OrderBy, string IsPartition, int PageNum)
        {
            // Keeps a page size of 20 and no extra condition.
            return IndexData(TableName, Fields, OrderBy, IsPartition, PageNum, 20, "");
        }
        /// <summary>
        /// 根据传入的字段数组和表名创建元素和数据
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Fields">字段数组,同时约束查询条件的字段类型</param>
        /// <param name="OrderBy">排序方式</param>
        /// <param name="IsPartition">是否分表查询</param>
        /// <param name="PageNum">起始页</param>
        /// <param name="PageSize">每页大小，默认值20</param>
        /// <returns></returns>
        public Dictionary<string, object> IndexData(string TableName, Dictionary<string, string> Fields, string OrderBy, string IsPartition, int PageNum, int PageSize)
        {
            // Only the custom condition is left empty here.
            return IndexData(TableName, Fields, OrderBy, IsPartition, PageNum, PageSize, "");
        }
        /// <summary>
        /// 根据传入的字段数组和表名创建元素和数据
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Fields">字段数组,同时约束查询条件的字段类型</param>
        /// <param name="OrderBy">排序方式</param>
        /// <param name="IsPartition">是否分表查询</param>
        /// <param name="PageNum">起始页</param>
        /// <param name="PageSize">每页大小，默认值20</param>
        /// <param name="Condition">自定义查询条件</param>
        /// <returns></returns>
        public Dictionary<string, object> IndexData(string TableName, Dictionary<string, string> Fields, string OrderBy, string IsPartition, int PageNum, int PageSize, string Condition, string field = "*", bool HasDefaultFields = true)
        {
            // When the check fails the caller gets an empty dictionary, without the usual code,
            // count and data keys.
            if (!SystemPublicFuction.check()) { return new Dictionary<string, object>(); }
            Dictionary<string, Dictionary<string, string>> wdic = _database as Dictionary<string, Dictionary<string, string>>;
            string searchs = "";

            //取列表的初始条件，必选条件
            if (!string.IsNullOrEmpty(this.getRequest("menu")))
            {
                // menu is only recorded in the searchs fragment; it never adds an SQL condition.
                searchs += "menu=" + this.getRequest("menu") + "&";
            }
            //初始化查询条件
            string condition = Condition;
            List<MySqlParameter> ParameterList = new List<MySqlParameter>();
            // Throws KeyNotFoundException when the table has no entry in the schema map.
            Dictionary<string, string> dic = wdic[TableName];

            // Fields maps each query key to a filter-mode code; a key whose query value is
            // non-empty adds one parameter and at most one condition fragment.
            foreach (var item in Fields.Keys)
            {
                if (!string.IsNullOrEmpty(this.getRequest(item)))
                {
                    searchs += item + "=" + this.getRequest(item) + "&";
                    string val1 = this.getRequest(item);
                    if (!string.IsNullOrEmpty(val1))
                    {
                        string _item = item;
                        // Modes 31 and 32 take a key with one extra leading character, so one
                        // column can have separate lower and upper bound keys; the first character
                        // is dropped to find the column type, e.g. key "sAddTime" looks up column
                        // "AddTime".
                        if (Fields[item] == "31" || Fields[item] == "32")
                        {
                            _item = _item.Substring(1);
                        }
                        // The column type picks the parameter type. Parse errors from int.Parse,
                        // decimal.Parse or DateTime.Parse propagate, and dic[_item] throws if the
                        // column is not in the map. The parameter is named after the full key,
                        // matching the @key used in the condition.
                        if (dic[_item] == "nvarchar")
                        {
                            ParameterList.Add(SetSqlParameter(item, MySqlDbType.VarString, val1));
                        }
                        else if (dic[_item] == "varchar")
                        {
                            ParameterList.Add(SetSqlParameter(item, MySqlDbType.VarString, val1));
                        }
                        else if (dic[_item] == "int")
                        {
                            ParameterList.Add(SetSqlParameter(item, MySqlDbType.Int32, int.Parse(val1)));
                        }
                        else if (dic[_item] == "numeric")
                        {
                            ParameterList.Add(SetSqlParameter(item, MySqlDbType.Decimal, decimal.Parse(val1)));
                        }
                        else if (dic[_item] == "datetime")
                        {
                            if (Fields[item] == "3")
                            {
                                //时间段查询，以短横线封闭开始和结束时间
                                string[] times = val1.Split(new string[] { " - " }, StringSplitOptions.None);
                                ParameterList.Add(SetSqlParameter("s" + item, MySqlDbType.DateTime, DateTime.Parse(times[0])));
                                ParameterList.Add(SetSqlParameter("e" + item, MySqlDbType.DateTime, DateTime.Parse(times[1])));
                            }
                            else
                            {
                                ParameterList.Add(SetSqlParameter(item, MySqlDbType.DateTime, DateTime.Parse(val1)));
                            }
                        }
                        else if (dic[_item] == "bit")
                        {
                            // Normalises bit input: "1" becomes True, "0" becomes False, "True"
                            // and "False" are kept, and anything else becomes False, so bool.Parse
                            // always receives a valid literal.
                            if (val1 == "1")
                            {
                                val1 = "True";
                            }
                            else if (val1 == "0")
                            {
                                val1 = "False";
                            }
                            else if (val1 != "True" && val1 != "False")
                            {
                                val1 = "False";
                            }
                            ParameterList.Add(SetSqlParameter(item, MySqlDbType.Bit, bool.Parse(val1)));
                        }

                        // Modes -1 and 0 parse the value as int again. With mode -1, a value of -1
                        // adds no condition; with mode 0, a value of 0 (or less) adds none. The
                        // parameter is still in the list in either case. Example: mode 0 with
                        // value "0" gives 0 > 0 false, so no condition.
                        if (Fields[item] == "-1")//数字以上
                        {
                            if (int.Parse(val1) > -1)
                            {
                                condition += " and " + item + "=@" + item;
                            }
                        }
                        else if (Fields[item] == "0")//数字以上
                        {
                            if (int.Parse(val1) > 0)
                            {
                                condition += " and " + item + "=@" + item;
                            }
                        }
                        else if (Fields[item] == "1")//数字等于
                        {
                            condition += " and " + item + "=@" + item;
                        }
                        else if (Fields[item] == "2")//字符包含
                        {
                            // The search text stays a parameter and CONCAT adds the wildcards;
                            // mode 2 matches anywhere, 21 matches values that start with the text,
                            // and 22 matches values that end with it.
                            condition += " and " + item + " like CONCAT('%',@" + item + ",'%')";
                        }
                        else if (Fields[item] == "21")//字符右包含
                        {
                            condition += " and " + item + " like CONCAT(@" + item + ",'%')";
                        }
                        else if (Fields[item] == "22")//字符左包含
                        {
                            condition += " and " + item + " like CONCAT('%',@" + item + ")";
                        }
                        else if (Fields[item] == "3")//日期时间区间查询
                        {
                            // Both bounds are inclusive and use the s- and e-prefixed parameters
                            // added in the datetime branch.
                            condition += " and " + item + ">=@s" + item + " and " + item + "<=@e" + item;
                        }
                        else if (Fields[item] == "31")//大于日期时间
                        {
                            // The column is the key minus its first character, while the parameter
                            // keeps the full key, as added above.
                            condition += " and " + item.Substring(1) + ">=@" + item;
                        }
                        else if (Fields[item] == "32")//小于日期时间
                        {
                            condition += " and " + item.Substring(1) + "<=@" + item;
                        }
                    }
                }
            }

            DataTable dt = new DataTable();
            string sql = "";
            // Example: PageNum 3 and PageSize 20 give start 40 and "limit 40,20". A PageNum of 1,
            // 0 or less uses "limit 20", which is the first page.
            if (PageNum > 1)
            {
                int start = (PageNum - 1) * PageSize;
                // field, TableName and OrderBy go into the SQL text as given, so they must be
                // valid SQL fragments; OrderBy must not be empty, or the text ends in a bare
                // "order by".
                sql = "select " + field + " from " + TableName + " where 1=1" + condition + " order by " + OrderBy + " limit " + start.ToString() + "," + PageSize.ToString();
            }
            else
            {
                sql = "select " + field + " from " + TableName + " where 1=1" + condition + " order by " + OrderBy + " limit " + PageSize.ToString();
            }
            // The same parameter array is passed to both the page query and the count query,
            // because both use the same condition text.
            dt = dbconn.dtable(sql, ParameterList.ToArray());

            //计算总数
            int count = 0;
            // Counts with the same condition but no limit, so count is the total number of
            // matching rows, not the page length; the table needs an Id column.
            DataTable countdt = dbconn.dtable("select count(Id) from " + TableName + " where 1=1" + condition, ParameterList.ToArray());
            if (countdt.Rows.Count > 0)
            {
                count = int.Parse(countdt.Rows[0][0].ToString());
            }

            List<Dictionary<string, object>> datas = new List<Dictionary<string, object>>();
            foreach (DataRow dr in dt.Rows)
            {
                Dictionary<string, object> templist = new Dictionary<string, object>();
                // With HasDefaultFields, each row is built from every column in the schema map, so
                // the select must return all of them (the default "*"); a missing column makes
                // dr[keys] throw.
                if (HasDefaultFields)
                {
                    foreach (string keys in dic.Keys)
                    {
                        if (!templist.ContainsKey(keys))
                        {
                            string dtype = dic.ContainsKey(keys) ? dic[keys] : "";
                            if (dtype == "datetime")
                            {
                                // Datetime values are formatted as "yyyy-MM-dd HH:mm:ss", and
                                // database nulls become "". Every other value becomes its ToString
                                // text, so each value in data is a string.
                                templist.Add(keys, string.IsNullOrEmpty(dr[keys].ToString()) ? "" : DateTime.Parse(dr[keys].ToString()).ToString("yyyy-MM-dd HH:mm:ss"));
                            }
                            else
                            {
                                templist.Add(keys, dr[keys].ToString());
                            }
                        }
                    }
                }
                else
                {
                    // Otherwise the keys come from field split on commas, so field must list plain
                    // result column names with no spaces or expressions. The ContainsKey check
                    // skips a name that is listed twice.
                    string[] shows = field.Split(',');
                    foreach (string keys in shows)
                    {
                        if (!templist.ContainsKey(keys))
                        {
                            string dtype = dic.ContainsKey(keys) ? dic[keys] : "";
                            if (dtype == "datetime")
                            {
                                templist.Add(keys, string.IsNullOrEmpty(dr[keys].ToString()) ? "" : DateTime.Parse(dr[keys].ToString()).ToString("yyyy-MM-dd HH:mm:ss"));
                            }
                            else
                            {
                                templist.Add(keys, dr[keys].ToString());
                            }
                        }
                    }
                }
                datas.Add(templist);
            }

            Dictionary<string, object> result = new Dictionary<string, object>();
            // The result is code 0, an empty msg, the total count and the current page's rows.
            result.Add("code", 0);
            result.Add("msg", "");
            result.Add("count", count);
            result.Add("data", datas);
            return result;
        }

        /// <summary>
        /// 向数据库里添加一行数据
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Fields">表的字段信息</param>
        /// <returns></returns>
        public int Add(string TableName, Dictionary<string, object> Fields, int Count = 0)
        {
            // Returns -1 when the check fails, unlike 0, which means the insert returned no Id
            // row.
            if (!SystemPublicFuction.check()) { return -1; }
            // With Count > 0 this may create a new numbered part and return its name. The schema
            // lookup below uses the returned name, so the map needs an entry for every part name.
            TableName = GetTableName(TableName, Count);
            Dictionary<string, Dictionary<string, string>> wdic = _database as Dictionary<string, Dictionary<string, string>>;
            List<MySqlParameter> ParameterList = new List<MySqlParameter>();
            Dictionary<string, string> dic = wdic[TableName];
            string fields = "";
            string fields1 = "";
            foreach (string item in Fields.Keys)
            {
                // Keys with a null value are left out of both the column list and the values list,
                // so those columns take their table defaults.
                if (Fields[item] != null)
                {
                    fields += item + ",";
                    // The ?-prefixed placeholders match the parameter names that SetSqlParameter
                    // produces.
                    fields1 += "?" + item + ",";


                    // Values are passed as the caller's objects without conversion; only the
                    // MySqlDbType is chosen from the column type.
                    if (dic[item] == "nvarchar")
                    {
                        ParameterList.Add(SetSqlParameter(item, MySqlDbType.VarString, Fields[item]));
                    }
                    else if (dic[item] == "varchar")
                    {
                        ParameterList.Add(SetSqlParameter(item, MySqlDbType.VarString, Fields[item]));
                    }
                    else if (dic[item] == "int")
                    {
                        ParameterList.Add(SetSqlParameter(item, MySqlDbType.Int32, Fields[item]));
                    }
                    else if (dic[item] == "numeric")
                    {
                        ParameterList.Add(SetSqlParameter(item, MySqlDbType.Decimal, Fields[item]));
                    }
                    else if (dic[item] == "datetime")
                    {
                        ParameterList.Add(SetSqlParameter(item, MySqlDbType.DateTime, Fields[item]));
                    }
                    else if (dic[item] == "bit")
                    {
                        ParameterList.Add(SetSqlParameter(item, MySqlDbType.Bit, Fields[item]));
                    }
                    else if (dic[item] == "mediumtext")
                    {
                        ParameterList.Add(SetSqlParameter(item, MySqlDbType.MediumText, Fields[item]));
                    }
                    else if (dic[item] == "longtext")
                    {
                        ParameterList.Add(SetSqlParameter(item, MySqlDbType.LongText, Fields[item]));
                    }
                } 
            }
            // The trailing "select @@IDENTITY" runs in the same command, so the table that comes
            // back holds the new auto-increment Id in its first cell.
            string sql = "insert into " + TableName + " (" + fields.TrimEnd(',') + ") values (" + fields1.TrimEnd(',') + ");select @@IDENTITY";

            int Id = 0;
            DataTable dt = dbconn.dtable(sql, ParameterList.ToArray());
            if (dt.Rows.Count > 0)
            {
                Id = int.Parse(dt.Rows[0][0].ToString());
            }
            return Id;
        }

        /// <summary>
        /// 修改表中的一行数据
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Fields">表的字段信息</param>
        /// <param name="Id">Id</param>
        public void Edit(string TableName, Dictionary<string, object> Fields, int Id)
        {
            if (!SystemPublicFuction.check()) { return; }
            // With the default Count of 0, GetTableName returns the name unchanged, so for split
            // tables the caller must pass the exact part name.
            TableName = GetTableName(TableName);
            Dictionary<string, Dictionary<string, string>> wdic = _database as Dictionary<string, Dictionary<string, string>>;
            List<MySqlParameter> ParameterList = new List<MySqlParameter>();
            Dictionary<string, string> dic = wdic[TableName];
            string fields = "";
            foreach (string item in Fields.Keys)
            {
                // Unlike Add, every key is written, including keys whose value is null.
                fields += item + "=?" + item + ",";
                if (dic[item] == "nvarchar")
                {
                    // A null becomes "" for string columns and 0 for int and numeric columns. The
                    // (int) and (decimal) casts unbox, so a boxed value of another type throws
                    // InvalidCastException. Datetime, bit and text values, null included, are
                    // passed as given.
                    string val = Fields[item] == null ? "" : Fields[item].ToString();
                    ParameterList.Add(SetSqlParameter(item, MySqlDbType.VarString, val));
                }
                else if (dic[item] == "varchar")
                {
                    string val = Fields[item] == null ? "" : Fields[item].ToString();
                    ParameterList.Add(SetSqlParameter(item, MySqlDbType.VarString, val));
                }
                else if (dic[item] == "int")
                {
                    int val = Fields[item] == null ? 0 : (int)Fields[item];
                    ParameterList.Add(SetSqlParameter(item, MySqlDbType.Int32, val));
                }
                else if (dic[item] == "numeric")
                {
                    decimal val = Fields[item] == null ? 0M : (decimal)Fields[item];
                    ParameterList.Add(SetSqlParameter(item, MySqlDbType.Decimal, val));
                }
                else if (dic[item] == "datetime")
                {
                    ParameterList.Add(SetSqlParameter(item, MySqlDbType.DateTime, Fields[item]));
                }
                else if (dic[item] == "bit")
                {
                    ParameterList.Add(SetSqlParameter(item, MySqlDbType.Bit, Fields[item]));
                }
                else if (dic[item] == "mediumtext")
                {
                    ParameterList.Add(SetSqlParameter(item, MySqlDbType.MediumText, Fields[item]));
                }
                else if (dic[item] == "longtext")
                {
                    ParameterList.Add(SetSqlParameter(item, MySqlDbType.LongText, Fields[item]));
                }
            }
            // Id is an int, so it is appended to the text directly; the column values still travel
            // as parameters.
            string sql = "update " + TableName + " set " + fields.TrimEnd(',') + " where Id=" + Id;
            dbconn.op(sql, ParameterList.ToArray());
        }

        /// <summary>
        /// 删除表中的一行数据
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Id">Id</param>
        public void Delete(string TableName, int Id)
        {
            if (!SystemPublicFuction.check()) { return; }
            // Count is 0, so the passed name is used unchanged.
            TableName = GetTableName(TableName);
            List<MySqlParameter> ParameterList = new List<MySqlParameter>();
            ParameterList.Add(SetSqlParameter("Id", MySqlDbType.Int32, Id));

            string sql = "delete from " + TableName + " where Id=?Id";
            dbconn.op(sql, ParameterList.ToArray());
        }

        /// <summary>
        /// 快速修改排序字段的数值
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Sort">数值</param>
        /// <param name="Id">Id</param>
        public void Sort(string TableName, int Sort, int Id)
        {
            if (!SystemPublicFuction.check()) { return; }
            // Count is 0 here as well, so the table must have a Sort column and an Id column under
            // the given name.
            TableName = GetTableName(TableName);
            List<MySqlParameter> ParameterList = new List<MySqlParameter>();
            ParameterList.Add(SetSqlParameter("Id", MySqlDbType.Int32, Id));
            ParameterList.Add(SetSqlParameter("Sort", MySqlDbType.Int32, Sort));

            string sql = "update " + TableName + " set Sort=?Sort where Id=?Id";
            dbconn.op(sql, ParameterList.ToArray());
        }

        /// <summary>
        /// 配置数据库参数
        /// </summary>
        /// <param name="FieldName">字段名</param>
        /// <param name="FieldType">字段类型</param>
        /// <param name="Value">需要穿入的值</param>
        /// <returns></returns>
        private MySqlParameter SetSqlParameter(string FieldName, MySqlDbType FieldType, object Value)
        {
            // Prefixes the name with "?", which is the form the SQL text in this class uses for
            // placeholders.
            MySqlParameter SetSqlParameter = new MySqlParameter();
            SetSqlParameter.ParameterName = "?" + FieldName;
            SetSqlParameter.MySqlDbType = FieldType;
            SetSqlParameter.Value = Value;
            return SetSqlParameter;
        }

        /// <summary>
        /// 获取请求参数
        /// </summary>
        /// <param name="key">参数名</param>
        /// <returns>请求对象</returns>
        private string getRequest(string key)
        {
            Microsoft.AspNetCore.Http.HttpRequest request = _context.Request;

            // Reads only the query string. A missing or empty key returns "", so callers only need
            // to test IsNullOrEmpty.
            return !string.IsNullOrEmpty((string)request.Query[key]) ? (string)request.Query[key] : "";
        }


        /// <summary>
        /// 往前查询详情表
        /// </summary>
        /// <param name="Fields">要显示的字段</param>
        /// <param name="TableName">表名</param>
        /// <param name="Condition">查询条件</param>
        /// <returns></returns>
        public DataTable QueryDetail(string Fields, string TableName, string Condition)
        {
            DataTable table = new DataTable();

            List<MySqlParameter> ParameterList = new List<MySqlParameter>();
            ParameterList.Add(SetSqlParameter("TableName", MySqlDbType.VarString, TableName + "%"));
            // Lists registry parts whose name starts with TableName, newest (highest StartId)
            // first; each part is tried in turn until one returns a row, so the result comes from
            // the newest part that has a match.
            DataTable tablelist = dbconn.dtable("select TableEnName from sys_BigTableList where TableEnName like ?TableName order by StartId desc", ParameterList.ToArray());
            if (tablelist.Rows.Count > 0)
            {
                for (int i = 0; i < tablelist.Rows.Count; i++)
                {
                    string tableEnName = tablelist.Rows[i]["TableEnName"].ToString();
                    // The part suffix is the registry name with the base name removed: "Orders"
                    // gives "" and "Orders2" gives "2".
                    string tableLastNum = tableEnName.Replace(TableName, "");
                    // An empty suffix or "1" maps to the base table itself, so a registry entry
                    // "Orders1" is queried as "Orders".
                    int lastnum = string.IsNullOrEmpty(tableLastNum) ? 1 : int.Parse(tableLastNum);
                    if (lastnum == 1)
                    {
                        tableLastNum = "";
                    }
                    // Condition is inserted as raw text with no parameters and must not be empty.
                    // Ordering by Id desc with limit 1 returns the newest matching row in that
                    // part.
                    string sql = "select " + Fields + " from " + TableName + tableLastNum + " where " + Condition + " order by Id desc limit 1";
                    table = dbconn.dtable(sql);
                    if (table.Rows.Count > 0)
                    {
                        break;
                    }
                }
            }
            // Returns an empty DataTable when the registry has no part or no part has a match.
            return table;
        }
        /// <summary>
        /// 通过Id在详情表进行精确查找
        /// </summary>
        /// <param name="Fields">要显示的字段</param>
        /// <param name="TableName">表名</param>
        /// <param name="Id">主键索引</param>
        /// <returns></returns>
        public DataTable QueryDetailById(string Fields, string TableName, string Id)
        {
            DataTable table = new DataTable();
            List<MySqlParameter> ParameterList = new List<MySqlParameter>();
            ParameterList.Add(SetSqlParameter("TableName", MySqlDbType.VarString, TableName + "%"));
            ParameterList.Add(SetSqlParameter("Id", MySqlDbType.VarString, Id));
            // Picks a registry part whose [StartId, EndId] range contains Id and uses the first
            // such row.
            DataTable tablelist = dbconn.dtable("select TableEnName from sys_BigTableList where TableEnName like ?TableName and StartId<=?Id and EndId>=?Id", ParameterList.ToArray());
            if (tablelist.Rows.Count > 0)
            {
                List<MySqlParameter> IdParameterList = new List<MySqlParameter>();
                IdParameterList.Add(SetSqlParameter("Id", MySqlDbType.VarString, Id));
                // Uses the registry name exactly as stored, without the suffix-1 mapping that
                // QueryDetail applies.
                string sql = "select " + Fields + " from " + tablelist.Rows[0]["TableEnName"].ToString() + " where Id=?Id";
                table = dbconn.dtable(sql, IdParameterList.ToArray());
            }
            return table;
        }

        /// <summary>
        /// 传入一个未分表的表名，根据字段个数返回这个表的分表名
        /// 传入任何分表之后的表名，都可以返回最新的分表名
        /// 程序由5部分组成
        /// 1、判断字段个数，个数够了就跳转到第3步
        /// 2、建立一个结构相同的新表，Id从新表的起始Id开始自增
        /// 3、在大表索引表里结束老表的使用
        /// 4、在大表分表索引表里代表建立新表
        /// 5、把表名进行拼接，应用里可以查询到最新的Id，倒查可以查到对应的表名
        /// </summary>
        /// <param name="TableName"></param>
        /// <returns></returns>
        public string GetTableName(string TableName, int Count = 0)
        {
            // A Count of 0 or less returns the name unchanged without touching the database. A
            // name with no registry entry is also returned unchanged.
            if (Count > 0)
            {
                List<MySqlParameter> LikeParameterList = new List<MySqlParameter>();
                LikeParameterList.Add(SetSqlParameter("TableName", MySqlDbType.VarString, TableName + "%"));
                // Only the latest part, the one with the highest StartId, is considered.
                DataTable dt = dbconn.dtable("select TableEnName,StartId,EndId from sys_BigTableList where TableEnName like ?TableName order by StartId desc limit 1", LikeParameterList.ToArray());
                if (dt.Rows.Count > 0)
                {
                    string StartId = dt.Rows[0]["StartId"].ToString();
                    string EndId = dt.Rows[0]["EndId"].ToString();
                    // Rolls over when the range width minus one reaches Count. Example: StartId 1,
                    // EndId 1002, Count 1000 gives 1000 >= 1000, so a new part is made. With EndId
                    // 1001 it gives 999, so the else branch raises EndId to 1002.
                    if ((int.Parse(EndId) - int.Parse(StartId) - 1) >= Count)//够了，分表
                    {
                        string tableLastNum = dt.Rows[0]["TableEnName"].ToString().Replace(TableName, "");
                        // Only a numbered entry can roll over; when the latest entry is the
                        // unnumbered base name, nothing is created or updated and the passed name
                        // is returned.
                        if (!string.IsNullOrEmpty(tableLastNum))
                        {
                            // The next part number is the suffix plus one, e.g. "Orders3" is
                            // followed by "Orders4". The new Ids start right after the old EndId.
                            int tablenum = int.Parse(tableLastNum) + 1;
                            int newStartId = int.Parse(EndId) + 1;
                            // "create table ... like" copies the base table's structure. Setting
                            // auto_increment to the old EndId+1 keeps the new part's Ids after the
                            // previous range, so each Id falls in one registry range for
                            // QueryDetailById.
                            dbconn.op("create table " + TableName + tablenum + " like " + TableName + ";" +
                                "ALTER TABLE " + TableName + tablenum + " auto_increment=" + newStartId);
                            TableName = TableName + tablenum;
                            List<MySqlParameter> InsertParameterList = new List<MySqlParameter>();
                            InsertParameterList.Add(SetSqlParameter("TableEnName", MySqlDbType.VarString, TableName));
                            // The new registry row starts with StartId and EndId both equal to the
                            // first Id of the new part.
                            dbconn.op("insert into sys_BigTableList (TableEnName,StartId,EndId) values (?TableEnName," + newStartId + "," + newStartId + ")", InsertParameterList.ToArray());
                        }
                    }
                    else//继续
                    {
                        // Each call on a part that has not rolled over raises EndId by one, so the
                        // range grows with calls to this method, not with inserted Ids.
                        int newEndId = int.Parse(EndId) + 1;
                        List<MySqlParameter> UpdateParameterList = new List<MySqlParameter>();
                        UpdateParameterList.Add(SetSqlParameter("TableEnName", MySqlDbType.VarString, dt.Rows[0]["TableEnName"].ToString()));
                        dbconn.op("update sys_BigTableList set EndId=" + newEndId + " where TableEnName=?TableEnName", UpdateParameterList.ToArray());
                        // Returns the registry's name for the current part, which may be numbered,
                        // so Add inserts into that part.
                        TableName = dt.Rows[0]["TableEnName"].ToString();
                    }
                }
            }
            return TableName;
        }
    }
}
