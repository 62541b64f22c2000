/*
 * Builds and runs MySQL list, insert, update, delete and sort statements for content tables,
 * driven by a column-name-to-type map given at construction and by query-string values from the
 * current HTTP request. IndexData turns request values named in Fields into a WHERE fragment with
 * typed parameters, fetches one page either directly or through QueryList across the numbered
 * tables recorded in sys_BigTableList, counts matches, and returns a code/msg/count/data
 * dictionary. Add, Edit, Delete and Sort first resolve the physical table with GetTableName, and
 * Add may extend the current table's id range or create a new numbered table. IndexData, Add,
 * Edit, Delete and Sort return early when SystemPublicFuction.check() is false. The column map is
 * one shared instance that gains default columns in place as these methods run.
 */
using Microsoft.AspNetCore.Http;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using MySystemLib;
namespace Library
{
    public class ChannelContent
    {
        private HttpContext _context;
        /// <summary>
        /// Column name to type name ("int", "varchar", "nvarchar", "numeric", "datetime", "bit",
        /// "mediumtext", "longtext"). IndexData, Add and Edit add default columns to this same
        /// instance, so the dictionary passed to the constructor grows across calls.
        /// </summary>
        private Dictionary<string, string> _columns;
        public ChannelContent(HttpContext context, Dictionary<string, string> columns)
        {
            _context = context;
            _columns = columns;
        }
        /// <summary>
        /// The four shorter overloads fill defaults in turn: IsPartition "0", PageNum 1, PageSize
        /// 20 and an empty Condition. Each one ends in the full overload below.
        /// </summary>
        public Dictionary<string, object> IndexData(string TableName, Dictionary<string, string> Fields, string OrderBy)
        {
            return IndexData(TableName, Fields, OrderBy, "0", 1, 20);
        }
        public Dictionary<string, object> IndexData(string TableName, Dictionary<string, string> Fields, string OrderBy, string IsPartition)
        {
            return IndexData(TableName, Fields, OrderBy, IsPartition, 1, 20);
        }
        public Dictionary<string, object> IndexData(string TableName, Dictionary<string, string> Fields, string OrderBy, string IsPartition, int PageNum)
        {
            return IndexData(TableName, Fields, OrderBy, IsPartition, PageNum, 20);
        }
        public Dictionary<string, object> IndexData(string TableName, Dictionary<string, string> Fields, string OrderBy, string IsPartition, int PageNum, int PageSize)
        {
            return IndexData(TableName, Fields, OrderBy, IsPartition, PageNum, PageSize, "");
        }
        /// <summary>
        /// Fields maps a request key to a match-mode code, and only keys with a non-empty query
        /// value add a predicate. Condition is appended after "1=1", so it must start with " and "
        /// or be empty. field is the select list, and when HasDefaultFields is false it is also
        /// split on commas to build each row dictionary.
        /// </summary>
        public Dictionary<string, object> IndexData(string TableName, Dictionary<string, string> Fields, string OrderBy, string IsPartition, int PageNum, int PageSize, string Condition, string field = "*", bool HasDefaultFields = true)
        {
            // A failed check returns an empty dictionary with no code, count or data keys.
            if (!SystemPublicFuction.check()) { return new Dictionary<string, object>(); }
            string query = "";
            if (!string.IsNullOrEmpty(getRequest("menu")))
            {
                query += "menu=" + getRequest("menu") + "&";
            }
            string condition = Condition;
            List<MySqlParameter> ps = new List<MySqlParameter>();
            // This is the same reference as _columns, so the defaults added below persist. The
            // ContainsKey guards keep a repeated call from throwing on a duplicate key.
            Dictionary<string, string> columns = _columns;
            if (!columns.ContainsKey("Id"))
            {
                columns.Add("Id", "int");
            }
            if (!columns.ContainsKey("QueryCount"))
            {
                columns.Add("QueryCount", "int");
            }
            if (!columns.ContainsKey("Status"))
            {
                columns.Add("Status", "int");
            }
            if (!columns.ContainsKey("SeoTitle"))
            {
                columns.Add("SeoTitle", "nvarchar");
            }
            if (!columns.ContainsKey("SeoKeyword"))
            {
                columns.Add("SeoKeyword", "nvarchar");
            }
            if (!columns.ContainsKey("SeoDescription"))
            {
                columns.Add("SeoDescription", "nvarchar");
            }
            if (!columns.ContainsKey("CreateDate"))
            {
                columns.Add("CreateDate", "datetime");
            }
            if (!columns.ContainsKey("UpdateDate"))
            {
                columns.Add("UpdateDate", "datetime");
            }
            foreach (string key in Fields.Keys)
            {
                // getRequest returns "" for an absent or empty value, so the filter key is skipped
                // entirely and no parameter or predicate is added for it.
                if (!string.IsNullOrEmpty(getRequest(key)))
                {
                    query += key + "=" + getRequest(key) + "&";
                    string val = getRequest(key);
                    if (!string.IsNullOrEmpty(val))
                    {
                        // tableKey is the column used for the type lookup. Keys for modes 31 and
                        // 32 carry one extra leading character before the real column name, so
                        // "xCreateDate" looks up "CreateDate", while the parameter keeps the full
                        // key.
                        string tableKey = key;
                        //小于或者大于
                        if (Fields[key] == "31" || Fields[key] == "32")
                        {
                            tableKey = tableKey.Substring(1);
                        }
                        // A tableKey missing from columns throws KeyNotFoundException. Malformed
                        // input makes int.Parse, decimal.Parse or DateTime.Parse throw
                        // FormatException, and IndexData does not catch it.
                        if (columns[tableKey] == "nvarchar")
                        {
                            ps.Add(SetSqlParameter(key, MySqlDbType.String, val));
                        }
                        else if (columns[tableKey] == "varchar")
                        {
                            ps.Add(SetSqlParameter(key, MySqlDbType.String, val));
                        }
                        else if (columns[tableKey] == "int")
                        {
                            ps.Add(SetSqlParameter(key, MySqlDbType.Int32, int.Parse(val)));
                        }
                        else if (columns[tableKey] == "numeric")
                        {
                            ps.Add(SetSqlParameter(key, MySqlDbType.Decimal, decimal.Parse(val)));
                        }
                        else if (columns[tableKey] == "datetime")
                        {
                            //时间区间，需要两个值
                            if (Fields[key] == "3")
                            {
                                // A range value has the form "start - end". Splitting on " - "
                                // binds the start to @s{key} and the end to @e{key}. Without the
                                // separator ss has one element, and ss[1] throws
                                // IndexOutOfRangeException.
                                string[] ss = val.Split(new string[] { " - " }, StringSplitOptions.None);
                                ps.Add(SetSqlParameter("s" + key, MySqlDbType.Datetime, DateTime.Parse(ss[0])));
                                ps.Add(SetSqlParameter("e" + key, MySqlDbType.Datetime, DateTime.Parse(ss[1])));
                            }
                            else
                            {
                                ps.Add(SetSqlParameter(key, MySqlDbType.Datetime, DateTime.Parse(val)));
                            }
                        }
                        else if (columns[tableKey] == "bit")
                        {
                            // Normalises bit input so bool.Parse cannot fail: "1" becomes True,
                            // "0" becomes False, and anything other than "True" or "False" becomes
                            // False.
                            if (val == "1")
                            {
                                val = "True";
                            }
                            else if (val == "0")
                            {
                                val = "False";
                            }
                            else if (val != "True" && val != "False")
                            {
                                val = "False";
                            }
                            ps.Add(SetSqlParameter(key, MySqlDbType.Bit, bool.Parse(val)));
                        }
                        // The mode code chooses the predicate, and the column name in it is the
                        // request key inserted straight into the SQL text, with only the value
                        // sent as a parameter. Modes -1 and 0 call int.Parse on the value again.
                        // For example, mode 0 with value "0" adds no predicate, while its
                        // parameter is still sent. Parameters are created with a '?' name but
                        // referenced here as '@key', and MySql.Data accepts either prefix.
                        if (Fields[key] == "-1")
                        {
                            //条件为大于-1时
                            if (int.Parse(val) > -1)
                            {
                                condition += " and " + key + "=@" + key;
                            }
                        }
                        else if (Fields[key] == "0")
                        {
                            //条件为大于0时
                            if (int.Parse(val) > 0)
                            {
                                condition += " and " + key + "=@" + key;
                            }
                        }
                        else if (Fields[key] == "1")
                        {
                            //等于
                            condition += " and " + key + "=@" + key;
                        }
                        else if (Fields[key] == "2")
                        {
                            //包含
                            condition += " and " + key + " like CONCAT('%',@" + key + ",'%')";
                        }
                        else if (Fields[key] == "21")
                        {
                            //左包含
                            condition += " and " + key + " like CONCAT(@" + key + ",'%')";
                        }
                        else if (Fields[key] == "22")
                        {
                            //右包含
                            condition += " and " + key + " like CONCAT('%',@" + key + ")";
                        }
                        else if (Fields[key] == "3")
                        {
                            //时间区间
                            condition += " and " + key + ">=@s" + key + " and " + key + "<=@e" + key;
                        }
                        else if (Fields[key] == "31")
                        {
                            //时间大于
                            condition += " and " + key.Substring(1) + ">=@" + key;
                        }
                        else if (Fields[key] == "32")
                        {
                            //时间小于
                            condition += " and " + key.Substring(1) + "<=@" + key;
                        }
                    }
                }
            }

            DataTable dt = new DataTable();
            // IsPartition "1" routes through QueryList, which can span numbered tables and always
            // selects "*" whatever field holds. Otherwise one table is read with LIMIT
            // offset,size.
            if (IsPartition == "1")
            {
                dt = QueryList("*", TableName, "1=1" + condition, OrderBy, PageNum, PageSize, ps.ToArray());
            }
            else
            {
                string sql = "";
                if (PageNum > 1)
                {
                    // The offset for page N is (N-1)*PageSize. For example, page 3 with size 20
                    // gives "limit 40,20". Page 1 or lower uses a plain "limit PageSize".
                    int endnum = (PageNum - 1) * PageSize;
                    sql = "select " + field + " from " + TableName + " where 1=1" + condition + " order by " + OrderBy + " limit " + endnum.ToString() + "," + PageSize.ToString();
                }
                else
                {
                    sql = "select " + field + " from " + TableName + " where 1=1" + condition + " order by " + OrderBy + " limit " + PageSize.ToString() + "";
                }
                dt = dbconn.dtable(sql, ps.ToArray());
            }

            int total = 0;
            // The total is counted from TableName alone, with the same condition and parameters as
            // the page query. This requires an Id column.
            DataTable dtCount = dbconn.dtable("select count(Id) from " + TableName + " where 1=1" + condition, ps.ToArray());
            if (dtCount.Rows.Count > 0)
            {
                // total stays 0 when the count query returns no row.
                total = int.Parse(dtCount.Rows[0][0].ToString());
            }
            List<Dictionary<string, object>> datas = new List<Dictionary<string, object>>();
            foreach (DataRow row in dt.Rows)
            {
                Dictionary<string, object> resData = new Dictionary<string, object>();
                // In default mode the fixed columns are read first, then every other key in
                // columns. Each of them must exist in the result row, or the DataRow indexer
                // throws ArgumentException.
                if (HasDefaultFields)
                {
                    resData.Add("Id", row["Id"]);
                    resData.Add("Sort", row["Sort"]);
                    resData.Add("Status", row["Status"]);
                    resData.Add("QueryCount", row["QueryCount"]);
                    // DBNull.ToString() is empty, so a null date becomes "". Any other value is
                    // re-parsed and formatted as yyyy-MM-dd HH:mm:ss.
                    resData.Add("CreateDate", string.IsNullOrEmpty(row["CreateDate"].ToString()) ? "" : DateTime.Parse(row["CreateDate"].ToString()).ToString("yyyy-MM-dd HH:mm:ss"));
                    resData.Add("UpdateDate", string.IsNullOrEmpty(row["UpdateDate"].ToString()) ? "" : DateTime.Parse(row["UpdateDate"].ToString()).ToString("yyyy-MM-dd HH:mm:ss"));
                    resData.Add("SeoTitle", row["SeoTitle"].ToString());
                    resData.Add("SeoKeyword", row["SeoKeyword"].ToString());
                    resData.Add("SeoDescription", row["SeoDescription"].ToString());
                    // columns already includes the defaults added above, and the ContainsKey check
                    // skips the ones read explicitly.
                    foreach (string key in columns.Keys)
                    {
                        if (!resData.ContainsKey(key))
                        {
                            string type = columns.ContainsKey(key) ? columns[key] : "";
                            if (type == "datetime")
                            {
                                resData.Add(key, string.IsNullOrEmpty(row[key].ToString()) ? "" : DateTime.Parse(row[key].ToString()).ToString("yyyy-MM-dd HH:mm:ss"));
                            }
                            else
                            {
                                resData.Add(key, row[key].ToString());
                            }
                        }
                    }
                }
                else
                {
                    // Keys come verbatim from field split on ',', with no trimming. Names must
                    // match the result column names exactly, and a repeated name is read once.
                    string[] fields = field.Split(',');
                    foreach (string key in fields)
                    {
                        if (!resData.ContainsKey(key))
                        {
                            string type = columns.ContainsKey(key) ? columns[key] : "";
                            if (type == "datetime")
                            {
                                resData.Add(key, string.IsNullOrEmpty(row[key].ToString()) ? "" : DateTime.Parse(row[key].ToString()).ToString("yyyy-MM-dd HH:mm:ss"));
                            }
                            else
                            {
                                resData.Add(key, row[key].ToString());
                            }
                        }
                    }
                }
                datas.Add(resData);
            }
            // On success code is always 0 and msg is always empty. data holds one dictionary per
            // returned row, in query order.
            Dictionary<string, object> res = new Dictionary<string, object>();
            res.Add("code", 0);
            res.Add("msg", "");
            res.Add("count", total);
            res.Add("data", datas);
            return res;
        }
        /**
        表：表名
        Fields：表字段集
        Count：内容表下所有表的数据总数
        **/
        public int Add(string TableName, Dictionary<string, object> Fields, int Count = 0)
        {
            // Returns -1 when the check fails. Otherwise it returns the new identity, or 0 if the
            // insert returns no row.
            if (!SystemPublicFuction.check()) { return -1; }
            // With Count > 0, GetTableName may move the insert to the newest numbered table or
            // create a new one. With Count 0 the base name is kept.
            TableName = GetTableName(TableName, Count);
            List<MySqlParameter> ps = new List<MySqlParameter>();
            // The defaults added here let callers pass Status, Sort, the Seo fields and CreateDate
            // without listing them in the constructor map.
            Dictionary<string, string> columns = _columns;
            if (!columns.ContainsKey("Status"))
            {
                columns.Add("Status", "int");
            }
            if (!columns.ContainsKey("Sort"))
            {
                columns.Add("Sort", "int");
            }
            if (!columns.ContainsKey("SeoTitle"))
            {
                columns.Add("SeoTitle", "nvarchar");
            }
            if (!columns.ContainsKey("SeoKeyword"))
            {
                columns.Add("SeoKeyword", "nvarchar");
            }
            if (!columns.ContainsKey("SeoDescription"))
            {
                columns.Add("SeoDescription", "nvarchar");
            }
            if (!columns.ContainsKey("CreateDate"))
            {
                columns.Add("CreateDate", "datetime");
            }
            string field = "";
            string value = "";
            foreach (string key in Fields.Keys)
            {
                // A null value leaves the column out of the INSERT, so the database default
                // applies. Every non-null key must be present in columns, or the lookup throws.
                if (Fields[key] != null)
                {
                    field += key + ",";
                    value += "?" + key + ",";
                    if (columns[key] == "nvarchar")
                    {
                        ps.Add(SetSqlParameter(key, MySqlDbType.String, Fields[key]));
                    }
                    else if (columns[key] == "varchar")
                    {
                        ps.Add(SetSqlParameter(key, MySqlDbType.String, Fields[key]));
                    }
                    else if (columns[key] == "int")
                    {
                        ps.Add(SetSqlParameter(key, MySqlDbType.Int32, Fields[key]));
                    }
                    else if (columns[key] == "numeric")
                    {
                        ps.Add(SetSqlParameter(key, MySqlDbType.Decimal, Fields[key]));
                    }
                    else if (columns[key] == "datetime")
                    {
                        ps.Add(SetSqlParameter(key, MySqlDbType.Datetime, Fields[key]));
                    }
                    else if (columns[key] == "bit")
                    {
                        ps.Add(SetSqlParameter(key, MySqlDbType.Bit, Fields[key]));
                    }
                    else if (columns[key] == "mediumtext")
                    {
                        ps.Add(SetSqlParameter(key, MySqlDbType.MediumText, Fields[key]));
                    }
                    else if (columns[key] == "longtext")
                    {
                        ps.Add(SetSqlParameter(key, MySqlDbType.LongText, Fields[key]));
                    }
                }
            }

            // CreateDate and UpdateDate are always appended and set to the current local time.
            field += "CreateDate,UpdateDate";
            value += "?CreateDate,?UpdateDate";
            ps.Add(SetSqlParameter("CreateDate", MySqlDbType.Datetime, DateTime.Now));
            ps.Add(SetSqlParameter("UpdateDate", MySqlDbType.Datetime, DateTime.Now));
            // "select @@IDENTITY" runs in the same batch after the insert. Its first cell supplies
            // the new auto-increment id, parsed as int.
            string sql = "insert into " + TableName + " (" + field + ") values (" + value + ");select @@IDENTITY";
            int id = 0;
            DataTable dt = dbconn.dtable(sql, ps.ToArray());
            if (dt.Rows.Count > 0)
            {
                id = int.Parse(dt.Rows[0][0].ToString());
            }
            return id;
        }
        public void Edit(string TableName, Dictionary<string, object> Fields, int Id)
        {
            // A failed check returns silently and nothing is updated.
            if (!SystemPublicFuction.check()) { return; }
            // With Count 0, GetTableName returns the name unchanged, so the update always targets
            // TableName itself.
            TableName = GetTableName(TableName, 0);
            List<MySqlParameter> ps = new List<MySqlParameter>();
            Dictionary<string, string> columns = _columns;
            if (!columns.ContainsKey("Status"))
            {
                columns.Add("Status", "int");
            }
            if (!columns.ContainsKey("SeoTitle"))
            {
                columns.Add("SeoTitle", "nvarchar");
            }
            if (!columns.ContainsKey("SeoKeyword"))
            {
                columns.Add("SeoKeyword", "nvarchar");
            }
            if (!columns.ContainsKey("SeoDescription"))
            {
                columns.Add("SeoDescription", "nvarchar");
            }
            if (!columns.ContainsKey("UpdateDate"))
            {
                columns.Add("UpdateDate", "datetime");
            }
            string field = "";
            foreach (string key in Fields.Keys)
            {
                // Unlike Add, null values are written. Strings become "", int and numeric become
                // 0, and other types pass null through. The int and decimal branches unbox
                // directly, so a boxed long or double throws InvalidCastException.
                field += key + "=?" + key + ",";
                if (columns[key] == "nvarchar")
                {
                    string val = Fields[key] == null ? "" : Fields[key].ToString();
                    ps.Add(SetSqlParameter(key, MySqlDbType.String, val));
                }
                else if (columns[key] == "varchar")
                {
                    string val = Fields[key] == null ? "" : Fields[key].ToString();
                    ps.Add(SetSqlParameter(key, MySqlDbType.String, val));
                }
                else if (columns[key] == "int")
                {
                    int val = Fields[key] == null ? 0 : (int)Fields[key];
                    ps.Add(SetSqlParameter(key, MySqlDbType.Int32, val));
                }
                else if (columns[key] == "numeric")
                {
                    decimal val = Fields[key] == null ? 0 : (decimal)Fields[key];
                    ps.Add(SetSqlParameter(key, MySqlDbType.Decimal, val));
                }
                else if (columns[key] == "datetime")
                {
                    ps.Add(SetSqlParameter(key, MySqlDbType.Datetime, Fields[key]));
                }
                else if (columns[key] == "bit")
                {
                    ps.Add(SetSqlParameter(key, MySqlDbType.Bit, Fields[key]));
                }
                else if (columns[key] == "mediumtext")
                {
                    ps.Add(SetSqlParameter(key, MySqlDbType.MediumText, Fields[key]));
                }
                else if (columns[key] == "longtext")
                {
                    ps.Add(SetSqlParameter(key, MySqlDbType.LongText, Fields[key]));
                }
            }
            // UpdateDate is always appended last and set to the current time, after the loop's
            // trailing comma.
            field += "UpdateDate=?UpdateDate";
            ps.Add(SetSqlParameter("UpdateDate", MySqlDbType.Datetime, DateTime.Now));

            // Id is an int, so concatenating it into the WHERE clause can only produce a number.
            string sql = "update " + TableName + " set " + field + " where Id=" + Id.ToString();
            dbconn.op(sql, ps.ToArray());
        }
        public void Delete(string TableName, int Id)
        {
            if (!SystemPublicFuction.check()) { return; }
            // Count 0 keeps the base table, so rows stored in numbered tables are not reached from
            // here.
            TableName = GetTableName(TableName, 0);
            List<MySqlParameter> ps = new List<MySqlParameter>();
            ps.Add(SetSqlParameter("Id", MySqlDbType.Int32, Id));

            string sql = "delete from " + TableName + " where Id=?Id";
            dbconn.op(sql, ps.ToArray());
        }
        public void Sort(string TableName, int Sort, int Id)
        {
            if (!SystemPublicFuction.check()) { return; }
            // Sort only rewrites the Sort column of one row in the base table.
            TableName = GetTableName(TableName, 0);
            List<MySqlParameter> ps = new List<MySqlParameter>();
            ps.Add(SetSqlParameter("Id", MySqlDbType.Int32, Id));
            ps.Add(SetSqlParameter("Sort", MySqlDbType.Int32, Sort));

            string sql = "update " + TableName + " set Sort=?Sort where Id=?Id";
            dbconn.op(sql, ps.ToArray());
        }
        private MySqlParameter SetSqlParameter(string FieldName, MySqlDbType FieldType, object Value)
        {
            MySqlParameter param = new MySqlParameter();
            param.ParameterName = "?" + FieldName;
            param.MySqlDbType = FieldType;
            param.Value = Value;
            return param;
        }
        /// <summary>
        /// Returns the query-string value for key, or "" when it is absent or empty, so callers
        /// need only an IsNullOrEmpty check.
        /// </summary>
        private string getRequest(string key)
        {
            var req = _context.Request;
            if (!string.IsNullOrEmpty(req.Query[key]))
            {
                return req.Query[key];
            }
            return "";
        }
        /**
         * 获取未分表的信息列表
         * */
        public DataTable QueryList(string Fields, string TableName, string Condition, string OrderBy, int PageNum, int PageSize, params MySqlParameter[] pc)
        {
            // Finds every table registered in sys_BigTableList whose name starts with TableName,
            // newest (highest StartId) first. If there is no entry, it returns an empty table.
            DataTable dtData = new DataTable();
            DataTable dt = dbconn.dtable("select TableEnName,StartId,EndId,StartCreateDate,EndCreateDate from sys_BigTableList where TableEnName like CONCAT(?TableName,'%') order by StartId desc", new MySqlParameter[] { SetSqlParameter("TableName", MySqlDbType.String, TableName) });
            if (dt.Rows.Count > 0)
            {
                // With a single entry, TableName itself is paged, whatever the entry's name.
                if (dt.Rows.Count == 1)
                {
                    string sql = "";
                    if (PageNum > 1)
                    {
                        // ROW_NUMBER windowing needs MySQL 8 window functions, and the result
                        // carries an extra rownum column. For example, page 3 with size 20 selects
                        // rownum 41 to 60.
                        int startrownum = (PageNum - 1) * PageSize + 1;
                        int endrownum = startrownum + PageSize - 1;
                        sql = "select * from (select " + Fields + ",ROW_NUMBER() over (order by " + OrderBy + ") as rownum from " + TableName + " where " + Condition + ") tb where rownum between " + startrownum.ToString() + " and " + endrownum.ToString();
                    }
                    else
                    {
                        sql = "select " + Fields + " from " + TableName + " where " + Condition + " order by " + OrderBy + " limit " + PageSize.ToString();
                    }
                    dtData = dbconn.dtable(sql, pc);
                }
                else
                {
                    string sql = "";
                    if (PageNum > 1)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            string _TableName = dt.Rows[i]["TableEnName"].ToString();
                            // The suffix after the base name picks the physical table. "" or "1"
                            // maps to the unsuffixed base table, and "3" maps to TableName3. A
                            // non-numeric suffix makes int.Parse throw.
                            string tableLastNum = _TableName.Replace(TableName, "");
                            int lastnum = string.IsNullOrEmpty(tableLastNum) ? 1 : int.Parse(tableLastNum);
                            if (lastnum == 1)
                            {
                                tableLastNum = "";
                            }

                            // _TopRecord is how many rows still fit in the page.
                            int _TopRecord = PageSize - dtData.Rows.Count;
                            if (dtData.Rows.Count == 0)
                            {
                                // While no rows have been collected, the current table is windowed
                                // by page number using _TopRecord, which equals PageSize at that
                                // point. For example, page 2 with size 20 takes rows 21 to 40 of
                                // the newest table that has matches. Later tables only top up the
                                // page with "limit _TopRecord".
                                int startrownum = (PageNum - 1) * _TopRecord + 1;
                                int endrownum = startrownum + _TopRecord - 1;
                                sql = "select * from (select " + Fields + ",ROW_NUMBER() over (order by " + OrderBy + ") as rownum from " + TableName + tableLastNum + " where " + Condition + ") tb where rownum between " + startrownum.ToString() + " and " + endrownum.ToString();
                            }
                            else
                            {
                                sql = "select " + Fields + " from " + TableName + tableLastNum + " where " + Condition + " order by " + OrderBy + " limit " + _TopRecord.ToString();
                            }
                            DataTable _dt = dbconn.dtable(sql, pc);
                            if (_dt.Rows.Count > 0)
                            {
                                // Merge appends the rows into dtData. The loop stops as soon as a
                                // full page is collected, so older tables are not queried.
                                dtData.Merge(_dt);
                                if (dtData.Rows.Count >= PageSize)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Page 1 takes the first rows of each table, newest first, until PageSize
                        // rows are merged.
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            string _TableName = dt.Rows[i]["TableEnName"].ToString();
                            string tableLastNum = _TableName.Replace(TableName, "");
                            int lastnum = string.IsNullOrEmpty(tableLastNum) ? 1 : int.Parse(tableLastNum);
                            if (lastnum == 1)
                            {
                                tableLastNum = "";
                            }

                            int _TopRecord = PageSize - dtData.Rows.Count;
                            sql = "select " + Fields + " from " + TableName + tableLastNum + " where " + Condition + " order by " + OrderBy + " limit " + _TopRecord.ToString();
                            DataTable _dt = dbconn.dtable(sql, pc);
                            if (_dt.Rows.Count > 0)
                            {
                                dtData.Merge(_dt);
                                if (dtData.Rows.Count >= PageSize)
                                {
                                    break;
                                }
                            }
                        }
                    }

                }
            }
            return dtData;
        }
        /**
        * 获取未分表的信息详情
        * */
        public DataTable QueryDetail(string Fields, string TableName, string Condition)
        {
            // Tries each table newest first. It returns the highest-Id row matching Condition from
            // the first table that has one, or an empty table. No parameters are passed, so
            // Condition must hold its values inline.
            DataTable dtData = new DataTable();
            DataTable dt = dbconn.dtable("select TableEnName from sys_BigTableList where TableEnName like CONCAT(?TableName,'%') order by StartId desc", new MySqlParameter[] { SetSqlParameter("TableName", MySqlDbType.String, TableName) });
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string _TableName = dt.Rows[i]["TableEnName"].ToString();
                    string tableLastNum = _TableName.Replace(TableName, "");
                    int lastnum = string.IsNullOrEmpty(tableLastNum) ? 1 : int.Parse(tableLastNum);
                    if (lastnum == 1)
                    {
                        tableLastNum = "";
                    }

                    string sql = "select " + Fields + " from " + TableName + tableLastNum + " where " + Condition + " order by Id desc limit 1";
                    dtData = dbconn.dtable(sql);
                    if (dtData.Rows.Count > 0)
                    {
                        break;
                    }
                }
            }
            return dtData;
        }
        public DataTable QueryDetailById(string Fields, string TableName, string Id)
        {
            DataTable dtData = new DataTable();
            // Picks the registered table whose StartId..EndId range contains Id, then reads that
            // row from the table named by the entry, with no suffix mapping. Id is bound as a
            // string, and MySQL converts it for the numeric comparison. If ranges overlap, the
            // first returned entry is used.
            DataTable dt = dbconn.dtable("select TableEnName from sys_BigTableList where TableEnName like CONCAT(?TableName,'%') and StartId<=?Id and EndId>=?Id", new MySqlParameter[] { SetSqlParameter("TableName", MySqlDbType.String, TableName), SetSqlParameter("Id", MySqlDbType.String, Id) });
            if (dt.Rows.Count > 0)
            {
                string TargetTableName = dt.Rows[0]["TableEnName"].ToString();
                string sql = "select " + Fields + " from " + TargetTableName + " where Id=?Id";
                dtData = dbconn.dtable(sql, new MySqlParameter[] { SetSqlParameter("Id", MySqlDbType.String, Id) });
            }
            return dtData;
        }
        /**
     * 获取对应的数据表名称
     * **/
        public string GetTableName(string TableName, int Count = 0)
        {
            // With Count 0 or less, the name is returned unchanged and the database is not
            // touched.
            if (Count > 0)
            {
                DataTable dt = dbconn.dtable("select TableEnName,StartId,EndId from sys_BigTableList where TableEnName like CONCAT(?TableName,'%') order by StartId desc limit 1", new MySqlParameter[] { SetSqlParameter("TableName", MySqlDbType.String, TableName) });
                if (dt.Rows.Count > 0)
                {
                    string StartId = dt.Rows[0]["StartId"].ToString();
                    string EndId = dt.Rows[0]["EndId"].ToString();
                    // totalnum is EndId - StartId - 1. For example, StartId 1 and EndId 1002 give
                    // 1000. Once it reaches Count a new table is created; otherwise EndId is
                    // advanced by one in the current entry.
                    int totalnum = int.Parse(EndId) - int.Parse(StartId) - 1;
                    if (totalnum >= Count)
                    {
                        //创建一张新表
                        string lastTableName = dt.Rows[0]["TableEnName"].ToString();
                        string tableLastNum = lastTableName.Replace(TableName, "");
                        // Only a numbered entry can roll over. If the newest entry is the
                        // unsuffixed base name, nothing is created and TableName is returned
                        // unchanged.
                        if (!string.IsNullOrEmpty(tableLastNum))
                        {
                            int tablenum = int.Parse(tableLastNum) + 1;
                            int newStartId = int.Parse(EndId) + 1;
                            // "create table ... like" copies the base table's structure. The
                            // auto-increment start is set to EndId+1, so ids keep rising across
                            // tables and the StartId/EndId ranges used by QueryDetailById stay
                            // disjoint.
                            dbconn.op("create table " + TableName + tablenum.ToString() + " like " + TableName + ";ALTER TABLE " + TableName + tablenum.ToString() + " auto_increment=" + newStartId.ToString());
                            TableName = TableName + tablenum.ToString();
                            // Registers the new table with StartId and EndId both set to its first
                            // id.
                            dbconn.op("insert into sys_BigTableList (TableEnName,StartId,EndId) values (?TableName," + newStartId.ToString() + "," + newStartId.ToString() + ")", new MySqlParameter[] { SetSqlParameter("TableName", MySqlDbType.String, TableName) });

                        }
                    }
                    else
                    {
                        // EndId grows by one on each insert into the current table, following the
                        // ids it hands out.
                        int newNum = int.Parse(EndId) + 1;
                        dbconn.op("update sys_BigTableList set EndId=" + newNum.ToString() + " where TableEnName=?TableName", new MySqlParameter[] { SetSqlParameter("TableName", MySqlDbType.String, dt.Rows[0]["TableEnName"].ToString()) });
                        TableName = dt.Rows[0]["TableEnName"].ToString();
                    }
                }
            }
            return TableName;
        }
    }
}
