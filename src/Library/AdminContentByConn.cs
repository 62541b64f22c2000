/*
 * Provides list, insert, update, delete and sort operations on MySQL tables for an admin back end.
 * Column types come from a shared schema map that links each table name to a column-name-to-type
 * map. IndexData turns query-string filters into a parameterized WHERE clause and pages rows from
 * one table or across a family of split tables. It returns the rows as dictionaries together with
 * a total count. Split tables are registered in sys_BigTableList by name prefix and Id range, and
 * GetTableName, which Add calls before inserting, picks or creates the member that receives a new
 * row. Add, Edit, Delete, Sort and the full IndexData overload first call
 * SystemPublicFuction.check() and return early when it is false.
 */
using MySql.Data.MySqlClient;
using MySystemLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.AspNetCore.Http;

namespace Library
{
    public class AdminContentByConn
    {
        /// <summary>
        /// Request whose query string supplies the filter values read by getRequest.
        /// </summary>
        private HttpContext _context;
        /// <summary>
        /// Held as object but cast on each use to a map from table name to a column-name-to-type
        /// map; the default columns the methods add are written into these inner maps, so they stay
        /// there for later calls that share the same map.
        /// </summary>
        private object _database;
        /// <summary>
        /// Connection string passed to every CustomerSqlConn call.
        /// </summary>
        private string _connstr;

        public AdminContentByConn(HttpContext context,object database,string connstr)
        {
            _database = database;
            _context = context;
            _connstr = connstr;
        }

        /// <summary>
        /// The shorter overloads fill in non-partitioned mode, page 1, 20 rows and no extra
        /// condition.
        /// </summary>
        public Dictionary<string, object> IndexData(string TableName, Dictionary<string, string> Fields, string OrderBy)
        {
            return IndexData(TableName, Fields, OrderBy, "0", 1, 20, "");
        }
        public Dictionary<string, object> IndexData(string TableName, Dictionary<string, string> Fields, string OrderBy, string IsPartition)
        {
            return IndexData(TableName, Fields, OrderBy, IsPartition, 1, 20, "");
        }
        public Dictionary<string, object> IndexData(string TableName, Dictionary<string, string> Fields, string OrderBy, string IsPartition, int PageNum)
        {
            return IndexData(TableName, Fields, OrderBy, IsPartition, PageNum, 20, "");
        }
        public Dictionary<string, object> IndexData(string TableName, Dictionary<string, string> Fields, string OrderBy, string IsPartition, int PageNum, int PageSize)
        {
            return IndexData(TableName, Fields, OrderBy, IsPartition, PageNum, PageSize, "");
        }
        /// <summary>
        /// Fields maps a request parameter name to a mode code (-1, 0, 1, 2, 21, 22, 3, 31, 32)
        /// that picks how it filters. Condition is raw SQL appended after "1=1", so it must be
        /// empty or start with a connective such as " and ". field is the select list in
        /// non-partitioned mode; with HasDefaultFields false it also names the output keys.
        /// </summary>
        public Dictionary<string, object> IndexData(string TableName, Dictionary<string, string> Fields, string OrderBy, string IsPartition, int PageNum, int PageSize, string Condition, string field = "*", bool HasDefaultFields = true)
        {
            // When the check fails the caller gets an empty dictionary, with no code, count or
            // data keys.
            if (!SystemPublicFuction.check())
            {
                return new Dictionary<string, object> { };
            }
            // If the schema object is not this dictionary type, the cast yields null and the
            // lookup below throws.
            Dictionary<string, Dictionary<string, string>> database = _database as Dictionary<string, Dictionary<string, string>>;

            string QueryString = "";

            if (!string.IsNullOrEmpty(getRequest("menu")))
            {
                QueryString += "menu=" + getRequest("menu") + "&";
            }


            string SqlCondition = Condition;
            List<MySqlParameter> sp = new List<MySqlParameter>();
            // Throws if TableName is not in the schema map; the defaults below are added to that
            // shared inner map so filters and output can name them.
            Dictionary<string, string> TableFields = database[TableName];

            if(!TableFields.ContainsKey("Id"))
            {
                TableFields.Add("Id", "int");

            }
            if (!TableFields.ContainsKey("QueryCount"))
            {
                TableFields.Add("QueryCount", "int");

            }
            if (!TableFields.ContainsKey("Status"))
            {
                TableFields.Add("Status", "int");

            }
            if (!TableFields.ContainsKey("SeoTitle"))
            {
                TableFields.Add("SeoTitle", "nvarchar");

            }
            if (!TableFields.ContainsKey("SeoKeyword"))
            {
                TableFields.Add("SeoKeyword", "nvarchar");

            }
            if (!TableFields.ContainsKey("SeoDescription"))
            {
                TableFields.Add("SeoDescription", "nvarchar");

            }
            if (!TableFields.ContainsKey("CreateDate"))
            {
                TableFields.Add("CreateDate", "datetime");

            }
            if (!TableFields.ContainsKey("UpdateDate"))
            {
                TableFields.Add("UpdateDate", "datetime");

            }

            //从浏览器获取参数
            foreach (var item in Fields.Keys)
            {
                // A parameter counts as present if either its plain form or its "Data" form is
                // non-empty; for mode 3 the value is read from the "Data" form instead.
                if (!string.IsNullOrEmpty(getRequest(item)) || !string.IsNullOrEmpty(getRequest(item + "Data")))
                {
                    QueryString += item + "=" + getRequest(item) + "&";

                    string val = getRequest(item);

                    if (Fields[item] == "3")
                    {
                        val = getRequest(item + "Data");
                    }

                    if (!string.IsNullOrEmpty(val))
                    {
                        var item2 = item;
                        // Modes 31 and 32 put a one-character prefix on the parameter so a lower
                        // and an upper bound on one column get distinct names; the column type is
                        // looked up without it, e.g. "sPrice" uses the type of Price.
                        if (Fields[item] == "31" || Fields[item] == "32")
                        {
                            item2 = item2.Substring(1);
                        }

                        //数据库字段存在
                        if (TableFields[item2] == "nvarchar")
                        {
                            // The parameter type follows the schema type; int, numeric and
                            // datetime values are parsed here, so a malformed value throws a
                            // FormatException, and a name missing from the schema throws at the
                            // lookup.
                            sp.Add(SetSqlParameter(item, MySqlDbType.VarChar, val));
                        }
                        else if (TableFields[item2] == "varchar")
                        {
                            sp.Add(SetSqlParameter(item, MySqlDbType.VarChar, val));
                        }
                        else if (TableFields[item2] == "int")
                        {
                            sp.Add(SetSqlParameter(item, MySqlDbType.Int32, int.Parse(val)));
                        }
                        else if (TableFields[item2] == "numeric")
                        {
                            sp.Add(SetSqlParameter(item, MySqlDbType.Decimal, decimal.Parse(val)));
                        }
                        else if (TableFields[item2] == "datetime")
                        {
                            if (Fields[item] == "3")
                            {
                                // A range arrives as two dates separated by " - " and becomes
                                // parameters "s"+name and "e"+name; a value without the separator
                                // has no second element and throws.
                                string[] _val = val.Split(new string[] { " - " }, StringSplitOptions.None);

                                sp.Add(SetSqlParameter("s" + item, MySqlDbType.DateTime, DateTime.Parse(_val[0])));
                                sp.Add(SetSqlParameter("e" + item, MySqlDbType.DateTime, DateTime.Parse(_val[1])));
                            }
                            else
                            {
                                sp.Add(SetSqlParameter(item, MySqlDbType.DateTime, DateTime.Parse(val)));
                            }

                        }
                        else if (TableFields[item2] == "bit")
                        {
                            // Bit values accept 1, 0, True or False; anything else is treated as
                            // False.
                            if (val == "1")
                            {
                                val = "True";
                            }
                            else if (val == "0")
                            {
                                val = "False";
                            }
                            else if (val == "True" || val == "False")
                            {

                            }
                            else
                            {
                                val = "False";
                            }
                            sp.Add(SetSqlParameter(item, MySqlDbType.Bit, bool.Parse(val)));
                        }

                        //条件判断
                        if (Fields[item] == "-1")
                        {
                            // Mode -1 treats a negative value as no filter, and mode 0 treats 0 or
                            // less the same way. For example, Status=0 adds nothing under mode 0
                            // but adds an equality test under mode -1. Both modes parse val as
                            // int, whatever the column type.
                            if (int.Parse(val) > -1)
                            {
                                SqlCondition += " and " + item + "=@" + item;
                            }
                        }
                        else if (Fields[item] == "0")
                        {
                            if (int.Parse(val) > 0)
                            {
                                SqlCondition += " and " + item + "=@" + item;
                            }
                        }
                        else if (Fields[item] == "1")
                        {
                            SqlCondition += " and " + item + "=@" + item;
                        }
                        else if (Fields[item] == "2")
                        {
                            // Modes 2, 21 and 22 build contains, starts-with and ends-with LIKE
                            // patterns in SQL around the parameter, so the value needs no
                            // wildcards of its own.
                            SqlCondition += " and " + item + " like CONCAT('%',@" + item + ",'%')";
                        }
                        else if (Fields[item] == "21")
                        {
                            SqlCondition += " and " + item + " like CONCAT(@" + item + ",'%')";
                        }
                        else if (Fields[item] == "22")
                        {
                            SqlCondition += " and " + item + " like CONCAT('%',@" + item + ")";
                        }
                        else if (Fields[item] == "3")
                        {
                            // Mode 3 bounds the column inclusively on both sides with the two
                            // parameters built from the range.
                            SqlCondition += " and " + item + ">=@s" + item + " and " + item + "<=@e" + item;
                        }
                        else if (Fields[item] == "31")
                        {
                            // Modes 31 and 32 compare the unprefixed column against the prefixed
                            // parameter, giving a lower or an upper bound.
                            SqlCondition += " and " + item.Substring(1) + ">=@" + item;
                        }
                        else if (Fields[item] == "32")
                        {
                            SqlCondition += " and " + item.Substring(1) + "<=@" + item;
                        }
                    }
                }
            }

            DataTable list = new DataTable();
            // Partitioned mode reads across split tables through QueryList and always selects
            // every column, whatever field says.
            if (IsPartition == "1")
            {
                list = QueryList("*", TableName, "1=1" + SqlCondition, OrderBy, PageNum, PageSize, sp.ToArray());
            }
            else
            {
                string sql = "";
                if (PageNum > 1)
                {
                    // Uses MySQL "limit offset,count" paging: page 3 of 20 gives Skip 40, i.e.
                    // "limit 40,20"; page 1 or below uses a plain limit.
                    int Skip = (PageNum - 1) * PageSize;
                    sql = "select " + field + " from " + TableName + " where 1=1" + SqlCondition + " order by " + OrderBy + " limit " + Skip + "," + PageSize;
                }
                else
                {
                    sql = "select " + field + " from " + TableName + " where 1=1" + SqlCondition + " order by " + OrderBy + " limit " + PageSize;
                }

                list = CustomerSqlConn.dtable(sql, sp.ToArray(), _connstr);
            }

            //获取总数
            int TotalCount = 0;
            // The total reuses the same condition and parameters against the base TableName; an
            // empty result leaves it at 0.
            DataTable Count = CustomerSqlConn.dtable("select count(Id) from " + TableName + " where 1=1" + SqlCondition, sp.ToArray(), _connstr);
            if (Count.Rows.Count > 0)
            {
                TotalCount = int.Parse(Count.Rows[0][0].ToString());
            }

            List<Dictionary<string, object>> data = new List<Dictionary<string, object>>();
            // Each DataRow becomes a dictionary keyed by column name.
            foreach (DataRow row in list.Rows)
            {
                Dictionary<string, object> json = new Dictionary<string, object>();

                // With default fields, each row must contain Sort and every column in the schema
                // map, including the defaults added above, or the row indexer throws. Dates are
                // written as yyyy-MM-dd HH:mm:ss and empty values become "".
                if(HasDefaultFields)
                {
                    json.Add("Id", row["Id"]);
                    json.Add("Sort", row["Sort"]);
                    json.Add("Status", row["Status"]);
                    json.Add("QueryCount", row["QueryCount"]);
                    json.Add("CreateDate", string.IsNullOrEmpty(row["CreateDate"].ToString()) ? "" : DateTime.Parse(row["CreateDate"].ToString()).ToString("yyyy-MM-dd HH:mm:ss"));
                    json.Add("UpdateDate", string.IsNullOrEmpty(row["UpdateDate"].ToString()) ? "" : DateTime.Parse(row["UpdateDate"].ToString()).ToString("yyyy-MM-dd HH:mm:ss"));
                    json.Add("SeoTitle", row["SeoTitle"].ToString());
                    json.Add("SeoKeyword", row["SeoKeyword"].ToString());
                    json.Add("SeoDescription", row["SeoDescription"].ToString());

                    // The remaining schema columns follow in map order, skipping those already
                    // written.
                    foreach (string key in TableFields.Keys)
                    {
                        if (!json.ContainsKey(key))
                        {
                            var FieldType = TableFields.ContainsKey(key) ? TableFields[key] : "";
                            if (FieldType == "datetime")
                            {
                                json.Add(key, string.IsNullOrEmpty(row[key].ToString()) ? "" : DateTime.Parse(row[key].ToString()).ToString("yyyy-MM-dd HH:mm:ss"));
                            }
                            else
                            {
                                json.Add(key, row[key].ToString());
                            }
                        }
                    }
                }
                else
                {
                    // Otherwise the keys come from splitting field on commas and are used as
                    // column names as they stand, so field must be a plain list such as
                    // "Id,Title"; an entry with spaces or "*" matches no column and throws.
                    var Fieldlist = field.Split(',');
                    foreach (string key in Fieldlist)
                    {
                        if (!json.ContainsKey(key))
                        {
                            var FieldType = TableFields.ContainsKey(key) ? TableFields[key] : "";
                            if (FieldType == "datetime")
                            {
                                json.Add(key, string.IsNullOrEmpty(row[key].ToString()) ? "" : DateTime.Parse(row[key].ToString()).ToString("yyyy-MM-dd HH:mm:ss"));
                            }
                            else
                            {
                                json.Add(key, row[key].ToString());
                            }
                        }
                    }
                }


                
                data.Add(json);
            }



            // The result carries code 0, an empty msg, the total count and the page rows.
            Dictionary<string, object> result = new Dictionary<string, object> { };
            result.Add("code", 0);
            result.Add("msg", "");
            result.Add("count", TotalCount);
            result.Add("data", data);
            return result;
        }

        /// <summary>
        /// Returns the new Id, 0 when none is read back, or -1 when the check fails. Count is the
        /// per-table capacity handed to GetTableName, and 0 keeps TableName as given. Null values
        /// in Fields are left out of the insert.
        /// </summary>
        public int Add(string TableName, Dictionary<string, object> Fields, int Count = 0, bool SycnUpdateDate = true)
        {
            if (!SystemPublicFuction.check())
            {
                return -1;
            }
            // The resolved name may be a newly created split table and must also be a key in the
            // schema map for the lookup below.
            TableName = GetTableName(TableName, Count);

            Dictionary<string, Dictionary<string, string>> database = _database as Dictionary<string, Dictionary<string, string>>;

            List<MySqlParameter> sp = new List<MySqlParameter>();
            // The added defaults let Fields carry Status, Sort and the Seo columns even when the
            // schema omits them.
            Dictionary<string, string> TableFields = database[TableName];
            if (!TableFields.ContainsKey("Status"))
            {
                TableFields.Add("Status", "int");

            }
            if (!TableFields.ContainsKey("Sort"))
            {
                TableFields.Add("Sort", "int");

            }
            if (!TableFields.ContainsKey("SeoTitle"))
            {
                TableFields.Add("SeoTitle", "nvarchar");

            }
            if (!TableFields.ContainsKey("SeoKeyword"))
            {
                TableFields.Add("SeoKeyword", "nvarchar");

            }
            if (!TableFields.ContainsKey("SeoDescription"))
            {
                TableFields.Add("SeoDescription", "nvarchar");

            }
            if (!TableFields.ContainsKey("CreateDate"))
            {
                TableFields.Add("CreateDate", "datetime");

            }

            string sqlf = "";
            string sqlp = "";
            // Each key becomes a column name and a ?-prefixed placeholder, each followed by a
            // comma that the date columns appended below complete. A key missing from the schema
            // throws; a type not matched below gets a placeholder but no parameter.
            foreach (string key in Fields.Keys)
            {
                if (Fields[key] != null)
                {
                    sqlf += key + ",";
                    sqlp += "?" + key + ",";

                    //数据库字段存在
                    if (TableFields[key] == "nvarchar")
                    {
                        sp.Add(SetSqlParameter(key, MySqlDbType.VarChar, Fields[key]));
                    }
                    else if (TableFields[key] == "varchar")
                    {
                        sp.Add(SetSqlParameter(key, MySqlDbType.VarChar, Fields[key]));
                    }
                    else if (TableFields[key] == "int")
                    {
                        sp.Add(SetSqlParameter(key, MySqlDbType.Int32, Fields[key]));
                    }
                    else if (TableFields[key] == "numeric")
                    {
                        sp.Add(SetSqlParameter(key, MySqlDbType.Decimal, Fields[key]));
                    }
                    else if (TableFields[key] == "datetime")
                    {
                        sp.Add(SetSqlParameter(key, MySqlDbType.DateTime, Fields[key]));
                    }
                    else if (TableFields[key] == "bit")
                    {
                        sp.Add(SetSqlParameter(key, MySqlDbType.Bit, Fields[key]));
                    }
                    else if (TableFields[key] == "mediumtext")
                    {
                        sp.Add(SetSqlParameter(key, MySqlDbType.Text, Fields[key]));
                    }
                    else if (TableFields[key] == "longtext")
                    {
                        sp.Add(SetSqlParameter(key, MySqlDbType.LongText, Fields[key]));
                    }

                }
            }


            // CreateDate is always set here, so it must not also be in Fields; UpdateDate is added
            // only when SycnUpdateDate is true.
            if (SycnUpdateDate)
            {
                sqlf += "CreateDate,UpdateDate";
                sqlp += "?CreateDate,?UpdateDate";
            }
            else
            {
                sqlf += "CreateDate";
                sqlp += "?CreateDate";
            }
            // Both dates use the server's local current time.
            sp.Add(SetSqlParameter("CreateDate", MySqlDbType.DateTime, DateTime.Now));
            if (SycnUpdateDate)
            {
                sp.Add(SetSqlParameter("UpdateDate", MySqlDbType.DateTime, DateTime.Now));
            }

            // The insert and the identity query run as one command, so the first cell of the
            // result holds the new auto-increment Id.
            string sql = "insert into " + TableName + " (" + sqlf + ") values (" + sqlp + ");select @@IDENTITY";
            int NewId = 0;
            DataTable newid = CustomerSqlConn.dtable(sql, sp.ToArray(), _connstr);
            if (newid.Rows.Count > 0)
            {
                NewId = int.Parse(newid.Rows[0][0].ToString());
            }

            return NewId;
        }

        /// <summary>
        /// Writes every key in Fields to the row with the given Id and always sets UpdateDate to
        /// now; it does nothing when the check fails.
        /// </summary>
        public void Edit(string TableName, Dictionary<string, object> Fields, int Id)
        {
            if (!SystemPublicFuction.check())
            {
                return;
            }
            // Without a count GetTableName returns the name unchanged, so the update goes to the
            // table named, not to a split table found by Id.
            TableName = GetTableName(TableName);


            Dictionary<string, Dictionary<string, string>> database = _database as Dictionary<string, Dictionary<string, string>>;

            List<MySqlParameter> sp = new List<MySqlParameter>();
            Dictionary<string, string> TableFields = database[TableName];
            if (!TableFields.ContainsKey("Status"))
            {
                TableFields.Add("Status", "int");

            }
            if (!TableFields.ContainsKey("SeoTitle"))
            {
                TableFields.Add("SeoTitle", "nvarchar");

            }
            if (!TableFields.ContainsKey("SeoKeyword"))
            {
                TableFields.Add("SeoKeyword", "nvarchar");

            }
            if (!TableFields.ContainsKey("SeoDescription"))
            {
                TableFields.Add("SeoDescription", "nvarchar");

            }
            if (!TableFields.ContainsKey("UpdateDate"))
            {
                TableFields.Add("UpdateDate", "datetime");
            }

            string sql = "";
            // Each key is listed as "col=?col,"; a key missing from the schema throws.
            foreach (string key in Fields.Keys)
            {
                sql += key + "=?" + key + ",";

                //数据库字段存在
                if (TableFields[key] == "nvarchar")
                {
                    string val = Fields[key] == null ? "" : Fields[key].ToString();
                    sp.Add(SetSqlParameter(key, MySqlDbType.VarChar, val));
                }
                else if (TableFields[key] == "varchar")
                {
                    string val = Fields[key] == null ? "" : Fields[key].ToString();
                    sp.Add(SetSqlParameter(key, MySqlDbType.VarChar, val));
                }
                else if (TableFields[key] == "int")
                {
                    // Null text becomes "" and null int or numeric becomes 0; other types pass
                    // null through. Int and numeric values are unboxed directly, so they must
                    // already be a boxed int or decimal, or an InvalidCastException follows.
                    int val = Fields[key] == null ? 0 : (int)Fields[key];
                    sp.Add(SetSqlParameter(key, MySqlDbType.Int32, val));
                }
                else if (TableFields[key] == "numeric")
                {
                    decimal val = Fields[key] == null ? 0 : (decimal)Fields[key];
                    sp.Add(SetSqlParameter(key, MySqlDbType.Decimal, val));
                }
                else if (TableFields[key] == "datetime")
                {
                    sp.Add(SetSqlParameter(key, MySqlDbType.DateTime, Fields[key]));
                }
                else if (TableFields[key] == "bit")
                {
                    sp.Add(SetSqlParameter(key, MySqlDbType.Bit, Fields[key]));
                }
                else if (TableFields[key] == "mediumtext")
                {
                    sp.Add(SetSqlParameter(key, MySqlDbType.Text, Fields[key]));
                }
                else if (TableFields[key] == "longtext")
                {
                    sp.Add(SetSqlParameter(key, MySqlDbType.LongText, Fields[key]));
                }

            }

            // This assignment completes the comma left by the last key, so UpdateDate must not
            // also be in Fields.
            sql += "UpdateDate=?UpdateDate";
            sp.Add(SetSqlParameter("UpdateDate", MySqlDbType.DateTime, DateTime.Now));

            // Id is an int, so it is concatenated as a plain number.
            string sql2 = "update " + TableName + " set " + sql + " where Id=" + Id;
            CustomerSqlConn.op(sql2, sp.ToArray(), _connstr);
        }

        /// <summary>
        /// Deletes the row with the given Id from the named table and does nothing when the check
        /// fails.
        /// </summary>
        public void Delete(string TableName, int Id)
        {
            if (!SystemPublicFuction.check())
            {
                return;
            }
            TableName = GetTableName(TableName);

            List<MySqlParameter> sp = new List<MySqlParameter>();
            sp.Add(SetSqlParameter("Id", MySqlDbType.Int32, Id));
            CustomerSqlConn.op("delete from " + TableName + " where Id=?Id", sp.ToArray(), _connstr);
        }

        /// <summary>
        /// Sets the Sort column of one row, behind the same check as Delete.
        /// </summary>
        public void Sort(string TableName, int Sort, int Id)
        {
            if (!SystemPublicFuction.check())
            {
                return; 
            }
            TableName = GetTableName(TableName);

            List<MySqlParameter> sp = new List<MySqlParameter>();
            sp.Add(SetSqlParameter("Id", MySqlDbType.Int32, Id));
            sp.Add(SetSqlParameter("Sort", MySqlDbType.Int32, Sort));
            CustomerSqlConn.op("update " + TableName + " set Sort=?Sort where Id=?Id", sp.ToArray(), _connstr);
        }

        /// <summary>
        /// Names each parameter with a ? prefix, matching the ?name placeholders in the generated
        /// SQL.
        /// </summary>
        private MySqlParameter SetSqlParameter(string FieldName, MySqlDbType FieldType, object Value)
        {
            MySqlParameter para = new MySqlParameter();
            para.ParameterName = "?" + FieldName;
            para.MySqlDbType = FieldType;
            para.Value = Value;
            return para;
        }

        /// <summary>
        /// Reads only the query string, not the form; a missing or empty value becomes "", which
        /// callers treat as absent.
        /// </summary>
        private string getRequest(string key)
        {
            HttpRequest req = _context.Request;
            if (!string.IsNullOrEmpty(req.Query[key]))
            {
                return req.Query[key];
            }
            return "";
        }

        /// <summary>
        /// 通过大表查询 TableName必须是xxxxx1
        /// </summary>
        public DataTable QueryList(string Fields, string TableName, string Condition, string OrderBy, int PageNum, int PageSize, params MySqlParameter[] pc)
        {
            DataTable dt = new DataTable();
            // Lists the registered split tables whose names start with TableName, newest range
            // (highest StartId) first; with none registered, an empty table is returned.
            DataTable tablelist = CustomerSqlConn.dtable("select TableEnName,StartId,EndId,StartCreateDate,EndCreateDate from sys_BigTableList where TableEnName like CONCAT(?TableName,'%') order by StartId desc", new MySqlParameter[] { SetSqlParameter("TableName", MySqlDbType.VarChar, TableName) }, _connstr);
            if (tablelist.Rows.Count > 0)
            {
                //只有一个表的时候普通查询
                if (tablelist.Rows.Count == 1)
                {
                    string sql = "";
                    if (PageNum > 1)
                    {
                        // With one registered table the base TableName is read directly and paged
                        // with ROW_NUMBER: page 3 of 20 gives rows 41 to 60.
                        int Skip = (PageNum - 1) * PageSize + 1;
                        int Take = Skip + PageSize - 1;
                        sql = "select * from (select " + Fields + ",ROW_NUMBER() over (order by " + OrderBy + ") as rownum from " + TableName + " where " + Condition + ") tb where rownum between " + Skip + " and " + Take;
                    }
                    else
                    {
                        sql = "select " + Fields + " from " + TableName + " where " + Condition + " order by " + OrderBy + " limit " + PageSize;
                    }

                    dt = CustomerSqlConn.dtable(sql, pc, _connstr);

                }
                else
                {
                    string sql = "";
                    //如果有分页
                    if (PageNum > 1)
                    {
                        // With several tables, each is read newest first until PageSize rows are
                        // gathered; merging into the empty dt takes the first result's columns.
                        for (int i = 0; i < tablelist.Rows.Count; i++)
                        {
                            string table = tablelist.Rows[i]["TableEnName"].ToString();
                            // The suffix after TableName picks the physical table, and an empty
                            // suffix or 1 both mean the base table. For example, "Article3" gives
                            // "3" and reads Article3, while "Article1" reads Article. A
                            // non-numeric suffix throws.
                            string index = table.Replace(TableName, "");
                            int _index = string.IsNullOrEmpty(index) ? 1 : int.Parse(index);
                            if (_index == 1)
                            {
                                index = "";
                            }
                            // The number of rows still missing from the page.
                            int CurrentPageSize = PageSize - dt.Rows.Count;

                            if (dt.Rows.Count == 0)
                            {
                                // While no rows have been gathered, each table is paged with
                                // ROW_NUMBER from the page's start row; after the first rows
                                // arrive, later tables only fill the remaining count from their
                                // top.
                                int Skip = (PageNum - 1) * CurrentPageSize + 1;
                                int Take = Skip + CurrentPageSize - 1;
                                sql = "select * from (select " + Fields + ",ROW_NUMBER() over (order by " + OrderBy + ") as rownum from " + TableName + index + " where " + Condition + ") tb where rownum between " + Skip + " and " + Take;
                            }
                            else
                            {
                                sql = "select " + Fields + " from " + TableName + index + " where " + Condition + " order by " + OrderBy + " limit " + CurrentPageSize;
                            }

                            DataTable other = CustomerSqlConn.dtable(sql, pc, _connstr);
                            if (other.Rows.Count > 0)
                            {
                                dt.Merge(other);
                                // Stops reading further tables once the page is full.
                                if (dt.Rows.Count >= PageSize)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Page 1 needs no offset: each table in turn contributes up to the
                        // remaining count.
                        for (int i = 0; i < tablelist.Rows.Count; i++)
                        {
                            string table = tablelist.Rows[i]["TableEnName"].ToString();
                            string index = table.Replace(TableName, "");
                            int _index = string.IsNullOrEmpty(index) ? 1 : int.Parse(index);
                            if (_index == 1)
                            {
                                index = "";
                            }
                            int CurrentPageSize = PageSize - dt.Rows.Count;

                            sql = "select " + Fields + " from " + TableName + index + " where " + Condition + " order by " + OrderBy + " limit " + CurrentPageSize;

                            DataTable opdt = CustomerSqlConn.dtable(sql, pc, _connstr);
                            if (opdt.Rows.Count > 0)
                            {
                                dt.Merge(opdt);
                                if (dt.Rows.Count >= PageSize)
                                {
                                    break;
                                }
                            }
                        }
                    }

                }
            }
            return dt;
        }

        /// <summary>
        /// Returns the newest row (highest Id) matching Condition from the first split table,
        /// newest range first, that has one. It is empty if no table is registered or none matches.
        /// Condition is raw SQL sent without parameters.
        /// </summary>
        public DataTable QueryDetail(string Fields,string TableName,string Condition)
        {
            DataTable dt = new DataTable();
            DataTable tablelist = CustomerSqlConn.dtable("select TableEnName from sys_BigTableList where TableEnName like CONCAT(?TableName,'%') order by StartId desc", new MySqlParameter[] { SetSqlParameter("TableName", MySqlDbType.VarChar, TableName) }, _connstr);
            if (tablelist.Rows.Count>0)
            {
                for (int i=0;i< tablelist.Rows.Count;i++)
                {
                    string table= tablelist.Rows[i]["TableEnName"].ToString();
                    string tableLastNum = table.Replace(TableName, "");
                    // Same suffix mapping as in QueryList: an empty suffix or 1 reads the base
                    // table.
                    int lastnum = string.IsNullOrEmpty(tableLastNum) ? 1 : int.Parse(tableLastNum);
                    if(lastnum==1)
                    {
                        tableLastNum = "";
                    }
                    string sql = "select "+Fields+" from "+TableName+tableLastNum+" where "+Condition+" order by Id desc limit 1";
                    dt = CustomerSqlConn.dtable(sql, _connstr);
                    if(dt.Rows.Count>0)
                    {
                        break;
                    }
                }
            }
            return dt;
        }
        /// <summary>
        /// Finds a split table whose registered StartId to EndId range contains Id and reads that
        /// row from the table name as stored, without QueryList's suffix-1 mapping. It is empty if
        /// no range matches; if several match, the first row returned is used.
        /// </summary>
        public DataTable QueryDetailById(string Fields, string TableName,string Id)
        {
            DataTable dt = new DataTable();
            MySqlParameter[] sp = new MySqlParameter[] { SetSqlParameter("Id", MySqlDbType.VarChar, Id), SetSqlParameter("TableName", MySqlDbType.VarChar, TableName) };
            DataTable tablelist = CustomerSqlConn.dtable("select TableEnName from sys_BigTableList where TableEnName like CONCAT(?TableName,'%') and StartId<=?Id and EndId>=?Id", sp, _connstr);
            if (tablelist.Rows.Count > 0)
            {
                string sql = "select "+Fields+" from " + tablelist.Rows[0]["TableEnName"].ToString() + " where Id=?Id";
                dt = CustomerSqlConn.dtable(sql, new MySqlParameter[] { SetSqlParameter("Id", MySqlDbType.VarChar, Id) }, _connstr);
            }
            return dt;
        }
        /// <param name="TableName">只传表名不加1</param>
        public string GetTableName(string TableName,int Count = 0)
        {
            if(Count>0)
            {
                // Count is the capacity of one split table. Only the newest registered table
                // (highest StartId) is checked; with Count 0 or no registration the name comes
                // back unchanged.
                DataTable tablelist = CustomerSqlConn.dtable("select TableEnName,StartId,EndId from sys_BigTableList where TableEnName like CONCAT(?TableName,'%') order by StartId desc limit 1", new MySqlParameter[] { SetSqlParameter("TableName", MySqlDbType.VarChar, TableName) }, _connstr);
                if (tablelist.Rows.Count > 0)
                {
                    string StartId = tablelist.Rows[0]["StartId"].ToString();
                    string EndId = tablelist.Rows[0]["EndId"].ToString();

                    // The table counts as full when EndId - StartId - 1 reaches Count. With
                    // StartId 1 and Count 998, EndId 1000 gives 998 and rolls to a new table,
                    // while EndId 999 gives 997 and stays.
                    if(int.Parse(EndId) - int.Parse(StartId) - 1>=Count)
                    {
                        string tableLastNum = tablelist.Rows[0]["TableEnName"].ToString().Replace(TableName, "");
                        // Rolling over needs a numeric suffix on the newest table; if it is the
                        // bare base name, nothing is created and the base name is returned.
                        if(!string.IsNullOrEmpty(tableLastNum))
                        {
                            int tablenum = int.Parse(tableLastNum)+1;
                            // The new table copies the base table's structure and starts
                            // auto_increment just past the old range; e.g. a newest Article2
                            // ending at 1000 creates Article3 with ids from 1001.
                            int newStartId= int.Parse(EndId) + 1;
                            //复制表到一个新表
                            CustomerSqlConn.op("create table "+ TableName+ tablenum + " like "+ TableName + ";"
                                +"ALTER TABLE "+TableName+ tablenum + " auto_increment=" + newStartId, _connstr);
                            // The returned name becomes the new table, so Add inserts into it.
                            TableName = TableName + tablenum;
                            // Registers the new table with StartId and EndId both at its first id;
                            // its EndId then grows by one per Add through the branch below.
                            CustomerSqlConn.op("insert into sys_BigTableList (TableEnName,StartId,EndId) values (?TableEnName,"+ newStartId.ToString() + "," + newStartId.ToString() + ")", new MySqlParameter[] { SetSqlParameter("TableEnName", MySqlDbType.VarChar, TableName) }, _connstr);
                        }

                    }
                    else
                    {
                        // Not full: the newest table's EndId grows by one for the row about to be
                        // inserted, and that table's name is returned.
                        int _newid = int.Parse(EndId) + 1;
                        CustomerSqlConn.op("update sys_BigTableList set EndId="+ _newid.ToString()+" where TableEnName=?TableEnName", new MySqlParameter[] { SetSqlParameter("TableEnName", MySqlDbType.VarChar, tablelist.Rows[0]["TableEnName"].ToString()) }, _connstr);
                        TableName = tablelist.Rows[0]["TableEnName"].ToString();
                    }
                }
            }

            // The result is the given name, the current newest split table, or a newly created
            // one.
            return TableName;
        }
    }
}
