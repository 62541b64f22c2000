/*
 * Builds and runs MySQL list, insert, update, delete and sort statements for admin pages, using a
 * shared dictionary that maps each table name to its column-name-to-type map. IndexData reads
 * filter values from the request query string, turns each into a typed parameter and an "and"
 * clause according to a per-field match code, then pages the rows and returns a
 * code/msg/count/data dictionary. Add, Edit, Delete and Sort first pass the table name through
 * GetTableName, which, for inserts with a positive Count, may create a new numbered split table
 * and record it in sys_BigTableList. QueryList, QueryDetail and QueryDetailById read across those
 * split tables by looking their names up in sys_BigTableList. The column-type maps are changed in
 * place with default columns, so later calls see the added entries.
 */
using MySystemLib;
using System;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data;
using Microsoft.AspNetCore.Http;

namespace Library
{
    public class AdminContent
    {

        HttpContext _context = null;
        /// <summary>
        /// Every method casts this with "as" to Dictionary&lt;string, Dictionary&lt;string,
        /// string&gt;&gt; (table name to column name to type name); if it holds another type, the
        /// cast yields null and the first indexer access throws NullReferenceException.
        /// </summary>
        object _database = null;

        /// <summary>
        /// Both arguments are kept for the object's lifetime: the context is read by getRequest,
        /// and the schema map is read and extended by IndexData, Add and Edit.
        /// </summary>
        public AdminContent(HttpContext context, object database)
        {
            _database = database;
            _context = context;
        }

        /// <summary>
        /// 列表查询
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Fields">查询字段</param>
        /// <param name="OrderBy">排序字段</param>
        /// <returns></returns>
        public Dictionary<string, object> IndexData(string TableName, Dictionary<string, string> Fields, string OrderBy)
        {
            // Defaults: no partition ("0"), page 1, 20 rows per page and no extra condition; field
            // stays "*" and the default columns are included.
            return IndexData(TableName, Fields, OrderBy, "0", 1, 20, "");
        }

        /// <summary>
        /// 列表查询
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Fields">查询字段</param>
        /// <param name="OrderBy">排序字段</param>
        /// <param name="IsPartition">是否分表查询</param>
        /// <returns></returns>
        public Dictionary<string, object> IndexData(string TableName, Dictionary<string, string> Fields, string OrderBy, string IsPartition)
        {
            // Same defaults as the shortest overload except that IsPartition is passed through; a
            // value of "1" routes the query through QueryList.
            return IndexData(TableName, Fields, OrderBy, IsPartition, 1, 20, "");
        }

        /// <summary>
        /// 列表查询
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Fields">查询字段</param>
        /// <param name="OrderBy">排序字段</param>
        /// <param name="IsPartition">是否分表查询</param>
        /// <param name="PageNum">第几页</param>
        /// <returns></returns>
        public Dictionary<string, object> IndexData(string TableName, Dictionary<string, string> Fields, string OrderBy, string IsPartition, int PageNum)
        {
            // Page size stays 20; PageNum is passed unchanged, so values of 1 or less all give the
            // first page.
            return IndexData(TableName, Fields, OrderBy, IsPartition, PageNum, 20, "");
        }

        /// <summary>
        /// 列表查询
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Fields">查询字段</param>
        /// <param name="OrderBy">排序字段</param>
        /// <param name="IsPartition">是否分表查询</param>
        /// <param name="PageNum">第几页</param>
        /// <param name="PageSize">每页数量</param>
        /// <returns></returns>
        public Dictionary<string, object> IndexData(string TableName, Dictionary<string, string> Fields, string OrderBy, string IsPartition, int PageNum, int PageSize)
        {
            // Passes an empty Condition, so only the request-driven filters narrow the rows.
            return IndexData(TableName, Fields, OrderBy, IsPartition, PageNum, PageSize, "");
        }

        /// <summary>
        /// 列表查询
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Fields">查询字段</param>
        /// <param name="OrderBy">排序字段</param>
        /// <param name="IsPartition">是否分表查询</param>
        /// <param name="PageNum">第几页</param>
        /// <param name="PageSize">每页数量</param>
        /// <param name="Condition">额外条件</param>
        /// <param name="field">额外查询的字段</param>
        /// <returns></returns>
        public Dictionary<string, object> IndexData(string TableName, Dictionary<string, string> Fields, string OrderBy, string IsPartition, int PageNum, int PageSize, string Condition, string field = "*", bool HasDefaultFields = true)
        {
            // When the check fails, an empty dictionary without code, count or data keys is
            // returned, so callers must not assume those keys exist.
            if (!SystemPublicFuction.check())
                return new Dictionary<string, object>();

            var database = _database as Dictionary<string, Dictionary<string, string>>;
            string QueryStr = "";
            if (!string.IsNullOrEmpty(getRequest("menu")))
            {
                QueryStr = QueryStr + "menu=" + getRequest("menu") + "&";
            }

            // AddSql is appended directly after "where 1=1", so a non-empty Condition must start
            // with its own connector, e.g. " and Status=1" gives "where 1=1 and Status=1".
            string AddSql = Condition;
            List<MySqlParameter> parList = new List<MySqlParameter>();
            // ColumnType is the inner dictionary held in _database, not a copy, so the Adds below
            // change the shared schema for every later call; the ContainsKey guards make repeats
            // no-ops. An unknown TableName throws KeyNotFoundException.
            var ColumnType = database[TableName];
            if (!ColumnType.ContainsKey("Id"))
            {
                ColumnType.Add("Id", "int");
            }
            if (!ColumnType.ContainsKey("QueryCount"))
            {
                ColumnType.Add("QueryCount", "int");
            }
            if (!ColumnType.ContainsKey("Status"))
            {
                ColumnType.Add("Status", "int");
            }
            if (!ColumnType.ContainsKey("SeoTitle"))
            {
                ColumnType.Add("SeoTitle", "nvarchar");
            }
            if (!ColumnType.ContainsKey("SeoKeyword"))
            {
                ColumnType.Add("SeoKeyword", "nvarchar");
            }
            if (!ColumnType.ContainsKey("SeoDescription"))
            {
                ColumnType.Add("SeoDescription", "nvarchar");
            }
            if (!ColumnType.ContainsKey("CreateDate"))
            {
                ColumnType.Add("CreateDate", "datetime");
            }
            if (!ColumnType.ContainsKey("UpdateDate"))
            {
                ColumnType.Add("UpdateDate", "datetime");
            }

            // Fields maps a query-string key to a match code: "-1" and "0" are equality filters
            // applied only above -1 or 0, "1" is plain equality, "2", "21" and "22" are contains,
            // starts-with and ends-with, "3" is an inclusive range read from key+"Data", and
            // "31"/"32" are >= and <= on the column named by key without its first character.
            foreach (var key in Fields.Keys)
            {
                // A key is skipped only when both it and its key+"Data" companion are missing or
                // empty in the query string.
                if (string.IsNullOrEmpty(getRequest(key)) && string.IsNullOrEmpty(getRequest(key + "Data")))
                {
                    continue;
                }
                QueryStr = QueryStr + key + "=" + getRequest(key) + "&";
                var getValue = getRequest(key);
                //专为大搜索查询准备的类型
                if (Fields[key] == "3")
                    getValue = getRequest(key + "Data");
                // For code "3" only the Data value counts, and for other codes only the plain
                // value does, so a key whose relevant half is empty adds neither a parameter nor a
                // clause.
                if (string.IsNullOrEmpty(getValue))
                {
                    continue;
                }
                //修正大于小于字段的类型
                var TmpKey = key;
                // Example: key "sPrice" with code "31" looks up the type of column "Price" and
                // later emits " and Price>=@sPrice", keeping the full key as the parameter name.
                if (Fields[key] == "31" || Fields[key] == "32")
                    TmpKey = TmpKey.Substring(1);

                // The column type picks the parameter type; a key absent from ColumnType throws
                // KeyNotFoundException, and non-numeric or unparsable input for int, numeric or
                // datetime columns throws FormatException from the Parse calls.
                if (ColumnType[TmpKey] == "nvarchar")
                {
                    parList.Add(SetSqlParameter(key, MySqlDbType.VarChar, getValue));
                }
                else if (ColumnType[TmpKey] == "varchar")
                {
                    parList.Add(SetSqlParameter(key, MySqlDbType.VarChar, getValue));
                }
                else if (ColumnType[TmpKey] == "int")
                {
                    parList.Add(SetSqlParameter(key, MySqlDbType.Int32, int.Parse(getValue)));
                }
                else if (ColumnType[TmpKey] == "numeric")
                {
                    parList.Add(SetSqlParameter(key, MySqlDbType.Decimal, decimal.Parse(getValue)));
                }
                else if (ColumnType[TmpKey] == "datetime")
                {
                    //专为搜索准备的date类型区间搜索方法
                    if (Fields[key] == "3")
                    {
                        // The range value is split on " - "; the first part becomes parameter
                        // "s"+key and the second "e"+key, which the code "3" clause below refers
                        // to. Input without the separator leaves one element, and Date[1] throws
                        // IndexOutOfRangeException.
                        var Date = getValue.Split(new string[] { " - " }, StringSplitOptions.None);
                        parList.Add(SetSqlParameter("s" + key, MySqlDbType.DateTime, DateTime.Parse(Date[0])));
                        parList.Add(SetSqlParameter("e" + key, MySqlDbType.DateTime, DateTime.Parse(Date[1])));
                    }
                    else
                    {
                        parList.Add(SetSqlParameter(key, MySqlDbType.DateTime, DateTime.Parse(getValue)));
                    }
                }
                else if (ColumnType[TmpKey] == "bit")
                {
                    // "1" and "0" map to "True" and "False", those two words pass through, and
                    // anything else becomes "False", so bool.Parse always receives a valid word
                    // here.
                    if (getValue == "1")
                    {
                        getValue = "True";
                    }
                    else if (getValue == "0")
                    {
                        getValue = "False";
                    }
                    else if (getValue != "True" && getValue != "False")
                    {
                        getValue = "False";
                    }
                    parList.Add(SetSqlParameter(key, MySqlDbType.Bit, bool.Parse(getValue)));
                }
                #region 处理查询类型
                // Codes "-1" and "0" parse the value as an int again whatever the column type, so
                // they need numeric input; e.g. code "0" with value "0" adds no clause, while "5"
                // adds " and key=@key".
                if (Fields[key] == "-1")
                {
                    if (int.Parse(getValue) > -1)
                    {
                        AddSql += " and " + key + "=@" + key + "";
                    }
                }
                else if (Fields[key] == "0")
                {
                    if (int.Parse(getValue) > 0)
                    {
                        AddSql += " and " + key + "=@" + key + "";
                    }
                }
                else if (Fields[key] == "1")
                {
                    AddSql += " and " + key + "=@" + key + "";
                }
                else if (Fields[key] == "2")
                {
                    // The search text stays a bound parameter; CONCAT adds the % wildcards on the
                    // database side.
                    AddSql += " and " + key + " like CONCAT('%',@" + key + ",'%')";
                }
                else if (Fields[key] == "21")
                {
                    AddSql += " and " + key + " like CONCAT(@" + key + ",'%')";
                }
                else if (Fields[key] == "22")
                {
                    AddSql += " and " + key + " like CONCAT('%',@" + key + ")";
                }
                else if (Fields[key] == "3")
                {
                    // Both ends are inclusive and use the two parameters created in the datetime
                    // branch above.
                    AddSql += " and " + key + ">=@s" + key + " and " + key + "<=@e" + key + "";
                }
                else if (Fields[key] == "31")
                {
                    AddSql += " and " + key.Substring(1) + ">=@" + key + "";
                }
                else if (Fields[key] == "32")
                {
                    AddSql += " and " + key.Substring(1) + "<=@" + key + "";
                }
                #endregion
            }
            DataTable dr = new DataTable();
            //判断如果分表就走分表逻辑
            if (IsPartition == "1")
            {
                dr = QueryList("*", TableName, "1=1" + AddSql + "", OrderBy, PageNum, PageSize, parList.ToArray());
            }
            else
            {
                //否则走原来方法
                var sql = "";
                // Offset paging: PageNum 3 with PageSize 20 gives StartRow 40 and "limit 40,20",
                // i.e. rows 41 to 60. PageNum of 1 or less uses a plain limit.
                if (PageNum > 1)
                {
                    var StartRow = (PageNum - 1) * PageSize;
                    sql = "select " + field + " from " + TableName + " where 1=1" + AddSql + " order by " + OrderBy + " limit " + StartRow.ToString() + "," + PageSize.ToString();
                }
                else
                {
                    sql = "select " + field + " from " + TableName + " where 1=1" + AddSql + " order by " + OrderBy + " limit " + PageSize.ToString();
                }
                dr = dbconn.dtable(sql, parList.ToArray());
            }
            int count = 0;
            //--获取总数--
            var dt = dbconn.dtable("select count(Id) from " + TableName + " where 1=1" + AddSql + "", parList.ToArray());
            if (dt.Rows.Count > 0)
            {
                count = int.Parse(dt.Rows[0][0].ToString());
            }
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            foreach (DataRow drs in dr.Rows)
            {
                var dic = new Dictionary<string, object>();
                // The default-column path reads Id, Sort, Status, QueryCount and the SEO and date
                // columns by name, so each must exist in the result rows or the DataRow indexer
                // throws; the first four keep their raw values, and every other ColumnType column
                // is added as a string.
                if (HasDefaultFields)
                {
                    dic.Add("Id", drs["Id"]);
                    dic.Add("Sort", drs["Sort"]);
                    dic.Add("Status", drs["Status"]);
                    dic.Add("QueryCount", drs["QueryCount"]);
                    // A DBNull cell turns into an empty string via ToString, so empty dates stay
                    // "" and others are reformatted as "yyyy-MM-dd HH:mm:ss".
                    dic.Add("CreateDate", (string.IsNullOrEmpty(drs["CreateDate"].ToString()) ? "" : DateTime.Parse(drs["CreateDate"].ToString()).ToString("yyyy-MM-dd HH:mm:ss")));
                    dic.Add("UpdateDate", (string.IsNullOrEmpty(drs["UpdateDate"].ToString()) ? "" : DateTime.Parse(drs["UpdateDate"].ToString()).ToString("yyyy-MM-dd HH:mm:ss")));
                    dic.Add("SeoTitle", drs["SeoTitle"].ToString());
                    dic.Add("SeoKeyword", drs["SeoKeyword"].ToString());
                    dic.Add("SeoDescription", drs["SeoDescription"].ToString());
                    // Columns already added above are skipped via ContainsKey, so each column
                    // appears once; datetime columns get the same formatting, and all others
                    // become strings.
                    foreach (var key in ColumnType.Keys)
                    {
                        if (!dic.ContainsKey(key))
                        {
                            //获取字段类型
                            var dataType = (ColumnType.ContainsKey(key) ? ColumnType[key] : "");
                            switch (dataType)
                            {
                                case "datetime":
                                    dic.Add(key, (string.IsNullOrEmpty(drs[key].ToString()) ? "" : DateTime.Parse(drs[key].ToString()).ToString("yyyy-MM-dd HH:mm:ss")));
                                    break;

                                default:
                                    dic.Add(key, drs[key].ToString());
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    // Without default columns the output keys come from splitting field on commas,
                    // e.g. "Id,Title" gives Id and Title; names must match result columns exactly,
                    // so field must be an explicit list here, not "*", and without spaces after
                    // commas.
                    var Fieldary = field.Split(',');
                    foreach (var key in Fieldary)
                    {
                        if (!dic.ContainsKey(key))
                        {
                            //获取字段类型
                            var dataType = (ColumnType.ContainsKey(key) ? ColumnType[key] : "");
                            switch (dataType)
                            {
                                case "datetime":
                                    dic.Add(key, (string.IsNullOrEmpty(drs[key].ToString()) ? "" : DateTime.Parse(drs[key].ToString()).ToString("yyyy-MM-dd HH:mm:ss")));
                                    break;

                                default:
                                    dic.Add(key, drs[key].ToString());
                                    break;
                            }
                        }
                    }
                }
                list.Add(dic);
            }
            // code is always 0 on this path, count is the filtered total, and data holds only the
            // current page of rows.
            Dictionary<string, object> result = new Dictionary<string, object>();
            result.Add("code", 0);
            result.Add("msg", "");
            result.Add("count", count);
            result.Add("data", list);
            return result;
        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Fields">字段</param>
        /// <param name="Count">可添加数量</param>
        /// <param name="SycnUpdateDate">是否添加更新时间</param>
        public int Add(string TableName, Dictionary<string, object> Fields, int Count = 0, bool SycnUpdateDate = true)
        {
            if (!SystemPublicFuction.check())
                return -1;

            // With Count 0, GetTableName returns the name unchanged; with a positive Count it may
            // return a newer split-table name, which must also be a key in the schema map or the
            // lookup below throws.
            TableName = GetTableName(TableName, Count);
            var database = _database as Dictionary<string, Dictionary<string, string>>;
            List<MySqlParameter> parList = new List<MySqlParameter>();
            var ColumnType = database[TableName];
            if (!ColumnType.ContainsKey("Status"))
            {
                ColumnType.Add("Status", "int");
            }
            if (!ColumnType.ContainsKey("Sort"))
            {
                ColumnType.Add("Sort", "int");
            }
            if (!ColumnType.ContainsKey("SeoTitle"))
            {
                ColumnType.Add("SeoTitle", "nvarchar");
            }
            if (!ColumnType.ContainsKey("SeoKeyword"))
            {
                ColumnType.Add("SeoKeyword", "nvarchar");
            }
            if (!ColumnType.ContainsKey("SeoDescription"))
            {
                ColumnType.Add("SeoDescription", "nvarchar");
            }
            if (!ColumnType.ContainsKey("CreateDate"))
            {
                ColumnType.Add("CreateDate", "datetime");
            }

            string colName = "";
            string colValue = "";

            foreach (var key in Fields.Keys)
            {
                // Null values are left out of the insert entirely, so those columns get their
                // database defaults; every non-null key must exist in ColumnType or it throws
                // KeyNotFoundException.
                if (Fields[key] != null)
                {
                    colName = colName + key + ",";
                    // Placeholders use the "?" prefix to match the names SetSqlParameter gives the
                    // parameters, e.g. key Title yields "?Title" in both.
                    colValue = colValue + "?" + key + ",";
                    if (ColumnType[key] == "nvarchar")
                    {
                        parList.Add(SetSqlParameter(key, MySqlDbType.VarChar, Fields[key]));
                    }
                    else if (ColumnType[key] == "varchar")
                    {
                        parList.Add(SetSqlParameter(key, MySqlDbType.VarChar, Fields[key]));
                    }
                    else if (ColumnType[key] == "int")
                    {
                        parList.Add(SetSqlParameter(key, MySqlDbType.Int32, Fields[key]));
                    }
                    else if (ColumnType[key] == "numeric")
                    {
                        parList.Add(SetSqlParameter(key, MySqlDbType.Decimal, Fields[key]));
                    }
                    else if (ColumnType[key] == "datetime")
                    {
                        parList.Add(SetSqlParameter(key, MySqlDbType.DateTime, Fields[key]));
                    }
                    else if (ColumnType[key] == "bit")
                    {
                        parList.Add(SetSqlParameter(key, MySqlDbType.Bit, Fields[key]));
                    }
                    else if (ColumnType[key] == "mediumtext")
                    {
                        parList.Add(SetSqlParameter(key, MySqlDbType.MediumText, Fields[key]));
                    }
                    else if (ColumnType[key] == "longtext")
                    {
                        parList.Add(SetSqlParameter(key, MySqlDbType.LongText, Fields[key]));
                    }
                }
            }
            // CreateDate is always written with the current time, and UpdateDate only when
            // SycnUpdateDate is true, so Fields should not also carry these keys or the column
            // list repeats them.
            if (SycnUpdateDate)
            {
                colName = colName + "CreateDate,UpdateDate";
                colValue = colValue + "?CreateDate,?UpdateDate";
            }
            else
            {
                colName = colName + "CreateDate";
                colValue = colValue + "?CreateDate";
            }

            parList.Add(SetSqlParameter("CreateDate", MySqlDbType.DateTime, DateTime.Now));
            if (SycnUpdateDate)
            {
                parList.Add(SetSqlParameter("UpdateDate", MySqlDbType.DateTime, DateTime.Now));
            }
            // The insert and "select @@IDENTITY" run as one command, and the first cell of the
            // result is parsed as the new Id; the method returns 0 when no row comes back and -1
            // when the check fails.
            var sql = "insert into " + TableName + " (" + colName + ") values (" + colValue + ");select @@IDENTITY";
            int r = 0;
            var dt = dbconn.dtable(sql, parList.ToArray());
            if (dt.Rows.Count > 0)
            {
                r = int.Parse(dt.Rows[0][0].ToString());
            }
            return r;
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Fields">字段</param>
        /// <param name="Id">条件</param>
        public void Edit(string TableName, Dictionary<string, object> Fields, int Id)
        {
            if (!SystemPublicFuction.check())
                return;

            // Count is not passed, so GetTableName returns the name unchanged and Edit always
            // targets the given table.
            TableName = GetTableName(TableName);
            var database = _database as Dictionary<string, Dictionary<string, string>>;
            List<MySqlParameter> parList = new List<MySqlParameter>();
            var ColumnType = database[TableName];
            if (!ColumnType.ContainsKey("Status"))
            {
                ColumnType.Add("Status", "int");
            }
            if (!ColumnType.ContainsKey("SeoTitle"))
            {
                ColumnType.Add("SeoTitle", "nvarchar");
            }
            if (!ColumnType.ContainsKey("SeoKeyword"))
            {
                ColumnType.Add("SeoKeyword", "nvarchar");
            }
            if (!ColumnType.ContainsKey("SeoDescription"))
            {
                ColumnType.Add("SeoDescription", "nvarchar");
            }
            if (!ColumnType.ContainsKey("UpdateDate"))
            {
                ColumnType.Add("UpdateDate", "datetime");
            }
            string colName = "";
            // Unlike Add, null values are written: text columns get "", int and numeric columns
            // get 0, and the other types are bound as null. The casts are unboxing, so an int
            // column needs a boxed int and a numeric column a boxed decimal, or
            // InvalidCastException is thrown.
            foreach (var key in Fields.Keys)
            {
                colName = colName + key + "=?" + key + ",";
                if (ColumnType[key] == "nvarchar")
                {
                    var tmpv = Fields[key] == null ? "" : Fields[key].ToString();
                    parList.Add(SetSqlParameter(key, MySqlDbType.VarChar, tmpv));
                }
                else if (ColumnType[key] == "varchar")
                {
                    var tmpv = Fields[key] == null ? "" : Fields[key].ToString();
                    parList.Add(SetSqlParameter(key, MySqlDbType.VarChar, tmpv));
                }
                else if (ColumnType[key] == "int")
                {
                    var tmpv = Fields[key] == null ? 0 : (int)Fields[key];
                    parList.Add(SetSqlParameter(key, MySqlDbType.Int32, tmpv));
                }
                else if (ColumnType[key] == "numeric")
                {
                    var tmpv = Fields[key] == null ? 0 : (decimal)Fields[key];
                    parList.Add(SetSqlParameter(key, MySqlDbType.Decimal, tmpv));
                }
                else if (ColumnType[key] == "datetime")
                {
                    parList.Add(SetSqlParameter(key, MySqlDbType.DateTime, Fields[key]));
                }
                else if (ColumnType[key] == "bit")
                {
                    parList.Add(SetSqlParameter(key, MySqlDbType.Bit, Fields[key]));
                }
                else if (ColumnType[key] == "mediumtext")
                {
                    parList.Add(SetSqlParameter(key, MySqlDbType.MediumText, Fields[key]));
                }
                else if (ColumnType[key] == "longtext")
                {
                    parList.Add(SetSqlParameter(key, MySqlDbType.LongText, Fields[key]));
                }
            }
            // UpdateDate is always set to the current time after the caller's columns, so Fields
            // should not include UpdateDate as well.
            colName = colName + "UpdateDate=?UpdateDate";
            parList.Add(SetSqlParameter("UpdateDate", MySqlDbType.DateTime, DateTime.Now));
            // Id is an int, so its text form is the only thing concatenated into the where clause;
            // all column values stay bound parameters.
            var sql = "update " + TableName + " set " + colName + " where Id=" + Id.ToString();
            dbconn.op(sql, parList.ToArray());
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Id">条件</param>
        public void Delete(string TableName, int Id)
        {
            if (!SystemPublicFuction.check())
                return;

            TableName = GetTableName(TableName);
            List<MySqlParameter> parList = new List<MySqlParameter>();
            parList.Add(SetSqlParameter("Id", MySqlDbType.Int32, Id));
            // The name returned by GetTableName is unchanged here, so only the given table is
            // touched, and a missing Id simply deletes nothing.
            var sql = "delete from " + TableName + " where Id=?Id";
            dbconn.op(sql, parList.ToArray());
        }

        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Sort">排序值</param>
        /// <param name="Id">条件</param>
        public void Sort(string TableName, int Sort, int Id)
        {
            if (!SystemPublicFuction.check())
                return;

            TableName = GetTableName(TableName);
            List<MySqlParameter> parList = new List<MySqlParameter>();
            parList.Add(SetSqlParameter("Id", MySqlDbType.Int32, Id));
            parList.Add(SetSqlParameter("Sort", MySqlDbType.Int32, Sort));
            // Sets only the Sort column; UpdateDate is left as it was, unlike Edit.
            var sql = "update " + TableName + " set Sort=?Sort where Id=?Id";
            dbconn.op(sql, parList.ToArray());
        }

        /// <summary>
        /// Callers pass the bare column name and get a parameter named "?" + name, e.g. "Id"
        /// becomes "?Id".
        /// </summary>
        private MySqlParameter SetSqlParameter(string FieldName, MySqlDbType FieldType, object Value)
        {
            MySqlParameter par = new MySqlParameter();
            par.ParameterName = "?" + FieldName;
            par.MySqlDbType = FieldType;
            par.Value = Value;
            return par;
        }

        /// <summary>
        /// Only the query string is read, not form data; a missing or empty key gives "", and a key
        /// that appears several times comes back as its values joined by commas through the
        /// StringValues conversion.
        /// </summary>
        private string getRequest(string key)
        {
            var value = "";
            var request = _context.Request;
            if (!string.IsNullOrEmpty(request.Query[key]))
            {
                value = request.Query[key];
                return value;
            }
            return "";
        }

        /// <summary>
        /// 分表列表查询
        /// </summary>
        /// <param name="Fields">查询字段</param>
        /// <param name="TableName">表名</param>
        /// <param name="Condition">查询条件</param>
        /// <param name="PageNum">第几页</param>
        /// <param name="PageSize">每页数量</param>
        /// <returns></returns>
        public DataTable QueryList(string Fields, string TableName, string Condition, string OrderBy, int PageNum, int PageSize, params MySqlParameter[] pc)
        {
            DataTable dtL = new DataTable();
            //查出所有这个表带有的子表
            var dttable = dbconn.dtable("select TableEnName,StartId,EndId,StartCreateDate,EndCreateDate from sys_BigTableList where TableEnName like CONCAT(?TableName,'%') order by StartId desc", new MySqlParameter[] { SetSqlParameter("TableName", MySqlDbType.VarChar, TableName) });
            if (dttable.Rows.Count > 0)
            {
                // With a single registered table, the query runs against TableName itself: page 1
                // uses limit, later pages number rows with ROW_NUMBER over OrderBy, e.g. PageNum 2
                // and PageSize 20 select rownum 21 to 40.
                if (dttable.Rows.Count == 1)
                {
                    var sql = "";
                    if (PageNum > 1)
                    {
                        int StartRow = (PageNum - 1) * PageSize + 1;
                        int EndRow = StartRow + PageSize - 1;
                        sql = "select * from (select " + Fields + ",ROW_NUMBER() over (order by " + OrderBy + ") as rownum from " + TableName + " where " + Condition + ") tb where rownum between " + StartRow.ToString() + " and " + EndRow.ToString();
                    }
                    else
                    {
                        sql = "select " + Fields + " from " + TableName + " where " + Condition + " order by " + OrderBy + " limit " + PageSize;
                    }
                    dtL = dbconn.dtable(sql, pc);
                }
                else
                {
                    //如果已经翻页不止查询一次
                    var sql = "";
                    if (PageNum > 1)
                    {
                        for (int i = 0; i < dttable.Rows.Count; i++)
                        {
                            var tmpTable = dttable.Rows[i]["TableEnName"].ToString();
                            // The suffix is found by removing TableName from the registered name,
                            // e.g. "news3" gives "3" and queries news3; an empty suffix or "1"
                            // means the unsuffixed base table. A non-numeric suffix makes
                            // int.Parse throw FormatException.
                            var Append = tmpTable.Replace(TableName, "");
                            var iAppend = string.IsNullOrEmpty(Append) ? 1 : int.Parse(Append);
                            if (iAppend == 1)
                            {
                                Append = "";
                            }
                            // iCount is how many rows the page still needs; while nothing has been
                            // collected, the window query pages inside the current table using
                            // iCount as page size, and once some rows are held, each further table
                            // supplies its first iCount rows.
                            var iCount = PageSize - dtL.Rows.Count;
                            if (dtL.Rows.Count == 0)
                            {
                                var StartRow = (PageNum - 1) * iCount + 1;
                                var EndRow = StartRow + iCount - 1;
                                sql = "select * from (select " + Fields + ",ROW_NUMBER() over (order by " + OrderBy + ") as rownum from " + TableName + Append + " where " + Condition + ") tb where rownum between " + StartRow.ToString() + " and " + EndRow.ToString();
                            }
                            else
                            {
                                sql = "select " + Fields + " from " + TableName + Append + " where " + Condition + " order by " + OrderBy + " limit " + iCount;
                            }
                            var dbN = dbconn.dtable(sql, pc);
                            if (dbN.Rows.Count > 0)
                            {
                                // Merge appends the rows, and the loop stops as soon as the page
                                // holds PageSize rows; tables that return nothing are passed over.
                                dtL.Merge(dbN);
                                if (dtL.Rows.Count >= PageSize)
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Page 1 fills from the newest table down, e.g. PageSize 20 with 12 rows
                        // in news3 then takes "limit 8" from news2 and stops.
                        for (int i = 0; i < dttable.Rows.Count; i++)
                        {
                            var tmpTable = dttable.Rows[i]["TableEnName"].ToString();
                            var Append = tmpTable.Replace(TableName, "");
                            var iAppend = string.IsNullOrEmpty(Append) ? 1 : int.Parse(Append);
                            if (iAppend == 1)
                            {
                                Append = "";
                            }
                            var iCount = PageSize - dtL.Rows.Count;
                            sql = "select " + Fields + " from " + TableName + Append + " where " + Condition + " order by " + OrderBy + " limit " + iCount;
                            var dtN = dbconn.dtable(sql, pc);
                            if (dtN.Rows.Count > 0)
                            {
                                dtL.Merge(dtN);
                                if (dtL.Rows.Count >= PageSize)
                                    break;
                            }
                        }
                    }
                }
            }
            return dtL;
        }

        /// <summary>
        /// 分表详情查询
        /// </summary>
        /// <param name="Fields">查询字段</param>
        /// <param name="TableName">表名</param>
        /// <param name="Condition">查询条件</param>
        public DataTable QueryDetail(string Fields, string TableName, string Condition)
        {
            DataTable dt = new DataTable();
            //查出所有这个表带有的子表
            var dttable = dbconn.dtable("select TableEnName from sys_BigTableList where TableEnName like CONCAT(?TableName,'%') order by StartId desc", new MySqlParameter[] { SetSqlParameter("TableName", MySqlDbType.VarChar, TableName) });
            if (dttable.Rows.Count > 0)
            {
                for (int i = 0; i < dttable.Rows.Count; i++)
                {
                    var tmpTable = dttable.Rows[i]["TableEnName"].ToString();
                    var Append = tmpTable.Replace(TableName, "");
                    var iAppend = string.IsNullOrEmpty(Append) ? 1 : int.Parse(Append);
                    if (iAppend == 1)
                    {
                        Append = "";
                    }
                    var sql = "select " + Fields + " from " + TableName + Append + " where " + Condition + " order by Id desc limit 1";
                    // No parameters are passed, so Condition must carry its values as literal SQL
                    // text.
                    dt = dbconn.dtable(sql);
                    if (dt.Rows.Count > 0)
                    {
                        break;
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// 分表主键详情查询
        /// </summary>
        /// <param name="Fields">查询字段</param>
        /// <param name="TableName">表名</param>
        /// <param name="Id">ID</param>
        public DataTable QueryDetailById(string Fields, string TableName, string Id)
        {
            DataTable dt = new DataTable();
            //根据Id查出对应表
            List<MySqlParameter> parList = new List<MySqlParameter>();
            parList.Add(SetSqlParameter("TableName", MySqlDbType.VarChar, TableName));
            parList.Add(SetSqlParameter("Id", MySqlDbType.VarChar, Id));
            // The table is chosen by its registered Id range, StartId <= Id <= EndId, and its
            // registered name is used as is, with no suffix handling; if several rows match, the
            // first one returned is used.
            var dttable = dbconn.dtable("select TableEnName from sys_BigTableList where TableEnName like CONCAT(?TableName,'%') and StartId<=?Id and EndId>=?Id", parList.ToArray());
            if (dttable.Rows.Count > 0)
            {
                var sql = "select " + Fields + " from " + dttable.Rows[0]["TableEnName"].ToString() + " where Id=?Id";
                dt = dbconn.dtable(sql, new MySqlParameter[] { SetSqlParameter("Id", MySqlDbType.VarChar, Id) });
            }
            return dt;
        }

        /// <summary>
        /// 分表规则并返回可查询的表名
        /// </summary>
        /// <param name="TableName">主表名</param>
        /// <param name="Count">可添加数量</param>
        /// <returns></returns>
        public string GetTableName(string TableName, int Count = 0)
        {
            // A Count of 0 or less skips the registry entirely and returns TableName unchanged.
            if (Count > 0)
            {
                //加载最新的分表
                DataTable dt = dbconn.dtable("select TableEnName,StartId,EndId from sys_BigTableList where TableEnName like CONCAT(?TableName,'%') order by StartId desc limit 1", new MySqlParameter[] { SetSqlParameter("TableName", MySqlDbType.VarChar, TableName) });
                if (dt.Rows.Count > 0)
                {
                    // The newest registry row is kept or rolled over by its span: with StartId 1
                    // and EndId 1001, 1001 - 1 - 1 = 999, so a Count of 500 rolls over, while a
                    // Count of 1000 keeps the table and raises EndId by one. A freshly registered
                    // table has equal ids, so it grows by one per call until EndId - StartId - 1
                    // reaches Count.
                    if ((int.Parse(dt.Rows[0]["EndId"].ToString()) - int.Parse(dt.Rows[0]["StartId"].ToString()) - 1) >= Count)
                    {
                        //减去表名在后面添加的数字，我们是从末尾开始查询的数字
                        var AddNum = dt.Rows[0]["TableEnName"].ToString().Replace(TableName, "");
                        //第一个表是没有数字的，后面都是添加数字的
                        if (!string.IsNullOrEmpty(AddNum))
                        {
                            //如果之前的表存在以数字结尾，那么我们要把数字+1
                            var iAddNum = int.Parse(AddNum) + 1;
                            var iEndId = int.Parse(dt.Rows[0]["EndId"].ToString()) + 1;
                            // The new table copies the base table's structure with CREATE TABLE
                            // ... LIKE and starts auto_increment at the old EndId + 1, so Ids
                            // continue across tables; e.g. newest "news2" with EndId 5000 creates
                            // news3 starting at 5001.
                            dbconn.op("create table " + TableName + iAddNum.ToString() + " like " + TableName + ";" +
                                      "ALTER TABLE " + TableName + iAddNum.ToString() + " auto_increment=" + iEndId.ToString());
                            TableName = TableName + iAddNum.ToString();
                            //将新表添加数据库
                            dbconn.op("insert into sys_BigTableList (TableEnName,StartId,EndId) values (?TableEnName," + iEndId.ToString() + "," + iEndId.ToString() + ")", new MySqlParameter[] { SetSqlParameter("TableEnName", MySqlDbType.VarChar, TableName) });
                        }
                    }
                    else
                    {
                        //自动修改表的结束主键等于最大条数主键
                        var NewEndId = int.Parse(dt.Rows[0]["EndId"].ToString()) + 1;
                        // EndId goes up by one on each such call, tracking the rows handed out,
                        // and the newest registered name is returned so the insert goes into that
                        // table.
                        dbconn.op("update sys_BigTableList set EndId=" + NewEndId.ToString() + " where TableEnName=?TableEnName", new MySqlParameter[] { SetSqlParameter("TableEnName", MySqlDbType.VarChar, dt.Rows[0]["TableEnName"].ToString()) });
                        TableName = dt.Rows[0]["TableEnName"].ToString();
                    }
                }
            }
            return TableName;
        }

    }
}
