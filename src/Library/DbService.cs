/*
 * Builds MySQL statements as strings and runs them through CustomerSqlConn for paged lists,
 * single-record reads, inserts, updates, deletes, sort changes and bulk imports. A schema map,
 * held as object, is cast to a dictionary from table name to a column-name-to-type-name map. Add
 * and both Edit overloads use that map to choose each parameter's MySqlDbType, and they add
 * default columns to it as they go. Tables split into numbered copies are tracked in
 * sys_BigTableList: GetTableName picks or creates the copy to write into, and QueryList,
 * QueryDetail and QueryDetailById read those registry rows. IndexData, Add, Edit, Delete, Sort and
 * Query first call SystemPublicFuction.check and return an empty or default result when it is
 * false.
 */
using MySql.Data.MySqlClient;
using MySystemLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace Library
{
    public class DbService
    {
        /// <summary>
        /// Schema map: Add and Edit cast it to Dictionary&lt;string, Dictionary&lt;string,
        /// string&gt;&gt; and index it by table name with no null check, so it must really be that
        /// type and must contain every table they write to.
        /// </summary>
        private object _database;
        /// <summary>
        /// Connection string handed to every CustomerSqlConn call in this class.
        /// </summary>
        private string _connstr;
        /// <summary>
        /// Both values are kept as references. The column types that Add and Edit insert into the
        /// schema map therefore land in the caller's map and stay there for later calls.
        /// </summary>
        public DbService(object database, string connstr)
        {
            _database = database;
            _connstr = connstr;
        }
        /// <summary>
        /// Shortcut for the first page of 20 rows, with no extra condition and all main-table
        /// columns.
        /// </summary>
        public Dictionary<string, object> IndexData(string TableName, List<RelationData> RelationDatas, string OrderBy)
        {
            return IndexData(TableName, RelationDatas, OrderBy, 1, 20, "", new List<string>());
        }
        /// <summary>
        /// Same defaults as above, but the caller chooses the page number.
        /// </summary>
        public Dictionary<string, object> IndexData(string TableName, List<RelationData> RelationDatas, string OrderBy, int PageNum)
        {
            return IndexData(TableName, RelationDatas, OrderBy, PageNum, 20, "", new List<string>());
        }
        /// <summary>
        /// Caller sets page and size; there is still no condition and the field list is empty,
        /// which selects TableName.* below.
        /// </summary>
        public Dictionary<string, object> IndexData(string TableName, List<RelationData> RelationDatas, string OrderBy, int PageNum, int PageSize)
        {
            return IndexData(TableName, RelationDatas, OrderBy, PageNum, PageSize, "", new List<string>());
        }
        /// <summary>
        /// 获取数据列表，适用于系统配置数据的数据列表
        /// </summary>
        /// <param name="TableName">要查询的主表名</param>
        /// <param name="RelationDatas">要查询的关联表信息，每个表是一个RelationData对象</param>
        /// <param name="OrderBy">排序字符串，如：Id desc</param>
        /// <param name="PageNum">页号</param>
        /// <param name="PageSize">每页显示的条数</param>
        /// <param name="Condition">查询条件</param>
        /// <param name="fields">要显示的字段</param>
        /// <returns>返回符合layui的数据列表</returns>
        public Dictionary<string, object> IndexData(string TableName, List<RelationData> RelationDatas, string OrderBy, int PageNum, int PageSize, string Condition, List<string> fields)
        {
            // When the check fails, the result is an empty dictionary with no code, count or data
            // keys, so callers cannot expect the list shape.
            if (!SystemPublicFuction.check())
            {
                return new Dictionary<string, object>();
            }

            // The select list is built with every column qualified by the main table, so joined
            // tables with the same column names stay unambiguous. For example, TableName "news"
            // with fields [Id, Title] gives "news.Id,news.Title"; an empty list gives "news.*".
            string Fields = "";
            if (fields.Count > 0)
            {
                foreach (var f in fields)
                {
                    Fields += TableName + "." + f + ",";
                }
                Fields = Fields.TrimEnd(',');
            }
            else
            {
                Fields = TableName + ".*";
            }

            if (!string.IsNullOrEmpty(OrderBy))
            {
                // Each ORDER BY term gets the main table as a prefix. For example, "Id desc,Sort"
                // becomes "news.Id desc,news.Sort".
                OrderBy = TableName + "." + OrderBy.Replace(",", "," + TableName + ".");
            }

            Dictionary<string, Dictionary<string, string>> db = _database as Dictionary<string, Dictionary<string, string>>;
            string Cond = Condition;
            string RelationTable = "";
            var resultData = new DataTable();
            string SqlStr = "";
            // Each relation gets the alias Table plus a running number that starts at 1, so the
            // same table joined twice gets distinct aliases.
            if (RelationDatas.Count > 0)
            {
                int q = 0;
                foreach (var data in RelationDatas)
                {
                    q++;
                    foreach (string field in data.ReturnField)
                    {
                        // Related columns are renamed to FieldForColumn. For example, the first
                        // relation with Table "user", Field "UserId" and ReturnField [Name] adds
                        // ",user1.Name UserIdForName".
                        Fields += "," + data.Table + q.ToString() + "." + field + " " + data.Field + "For" + field;
                    }
                    // Each join is a left join, so main rows with no match are kept and their
                    // related columns come back null. The related table's key is assumed to be Id:
                    // "left join user user1 on news.UserId=user1.Id".
                    RelationTable += " left join " + data.Table + " " + data.Table + q.ToString() + " on " + TableName + "." + data.Field + "=" + data.Table + q.ToString() + ".Id";
                }
            }

            // The condition is appended after "where 1=1", so it must begin with " and " or " or
            // ". Each column after and/or gets the main-table prefix. For example, " and Status=1
            // and (Type=2 or Type=3)" becomes " and news.Status=1 and news.(Type=2 or
            // news.Type=3)".
            Cond = Cond.Replace(" and ", " and " + TableName + ".");
            Cond = Cond.Replace(" or ", " or " + TableName + ".");
            // This repairs the prefix placed before an opening bracket. The example above ends as
            // " and news.Status=1 and (news.Type=2 or news.Type=3)".
            Cond = Cond.Replace(TableName + ".(", "(" + TableName + ".");

            if (PageNum > 1)//要分页
            {
                // The offset counts whole pages before the requested one. For example, page 3 with
                // size 20 gives "limit 40,20". A PageNum of 1 or less takes the plain "limit
                // PageSize" branch.
                int skipNum = (PageNum - 1) * PageSize;

                SqlStr = "select " + Fields + " from " + TableName + RelationTable + " where 1=1" + Cond + (string.IsNullOrEmpty(OrderBy) ? "" : " order by " + OrderBy) + " limit " + skipNum.ToString() + "," + PageSize.ToString();

            }
            else
            {
                SqlStr = "select " + Fields + " from " + TableName + RelationTable + " where 1=1" + Cond + (string.IsNullOrEmpty(OrderBy) ? "" : " order by " + OrderBy) + " limit " + PageSize.ToString();
            }
            resultData = CustomerSqlConn.dtable(SqlStr, _connstr);

            int count = 0;

            // The total uses the same condition but no joins and no limit. This works because the
            // condition's columns now carry the main-table prefix, provided they name only
            // main-table columns.
            var countdt = CustomerSqlConn.dtable("select count(1) from " + TableName + " where 1=1" + Cond, _connstr);
            if (countdt.Rows.Count > 0)
            {
                // If the count query returns no rows, count stays 0.
                count = int.Parse(countdt.Rows[0][0].ToString());
            }

            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();

            // Every row becomes a dictionary of column name to string. Values go through ToString,
            // so database nulls become "" because DBNull converts to an empty string.
            foreach (DataRow row in resultData.Rows)
            {
                Dictionary<string, object> keys = new Dictionary<string, object>();
                foreach (DataColumn dc in resultData.Columns)
                {
                    // DateTime columns are reformatted as "yyyy-MM-dd HH:mm:ss", and empty values
                    // stay "" rather than being parsed.
                    if (dc.DataType == typeof(DateTime))
                    {
                        keys.Add(dc.ColumnName, string.IsNullOrEmpty(row[dc.ColumnName].ToString()) ? "" : DateTime.Parse(row[dc.ColumnName].ToString()).ToString("yyyy-MM-dd HH:mm:ss"));
                    }
                    else
                    {
                        keys.Add(dc.ColumnName, row[dc.ColumnName].ToString());
                    }
                }
                list.Add(keys);
            }

            // code 0 and an empty msg are fixed. count is the total matching rows from the count
            // query, not the length of data, which holds only the current page.
            Dictionary<string, object> result = new Dictionary<string, object>();
            result.Add("code", 0);
            result.Add("msg", "");
            result.Add("count", count);
            result.Add("data", list);
            return result;
        }
        /// <summary>
        /// 数据添加
        /// </summary>
        /// <param name="TableName">要添加的表名</param>
        /// <param name="Fields">以字段名为key，字段值为value的字典，指明要添加的字段及对应的值</param>
        /// <param name="Count">添加记录数，如果表数据大于此值，自动使用新表插入数据</param>
        /// <param name="SycnUpdateDate">是否同步修改UpdateDate字段</param>
        /// <returns>返回插入记录的Id</returns>
        public int Add(string TableName, Dictionary<string, object> Fields, int Count = 0, bool SycnUpdateDate = true)
        {
            if (!SystemPublicFuction.check())
            {
                // A failed check returns -1, which keeps it apart from 0, the value returned when
                // the insert yields no Id row.
                return -1;
            }

            // With Count above 0 this can move the insert into a numbered split table or create
            // one. The schema lookup below then uses that name, so the split table needs its own
            // entry in the map or db[TableName] throws KeyNotFoundException.
            TableName = GetTableName(TableName, Count);

            Dictionary<string, Dictionary<string, string>> db = _database as Dictionary<string, Dictionary<string, string>>;

            List<MySqlParameter> parms = new List<MySqlParameter>();

            // db1 is the map's own inner dictionary, so the defaults added here change the shared
            // schema map. A column already listed keeps its declared type.
            Dictionary<string, string> db1 = db[TableName];
            if (!db1.ContainsKey("Status"))
            {
                db1.Add("Status", "int");
            }
            if (!db1.ContainsKey("Sort"))
            {
                db1.Add("Sort", "int");
            }
            if (!db1.ContainsKey("SeoTitle"))
            {
                db1.Add("SeoTitle", "nvarchar");
            }
            if (!db1.ContainsKey("SeoKeyword"))
            {
                db1.Add("SeoKeyword", "nvarchar");
            }
            if (!db1.ContainsKey("SeoDescription"))
            {
                db1.Add("SeoDescription", "nvarchar");
            }
            if (!db1.ContainsKey("CreateDate"))
            {
                db1.Add("CreateDate", "datetime");
            }

            string FieldStr = "";
            string ValueStr = "";
            // Fields whose value is null are left out of the insert completely, so those columns
            // get their database defaults. Each kept field adds "name," and "?name,". A key
            // missing from db1 throws KeyNotFoundException.
            foreach (var field in Fields.Keys)
            {
                if (Fields[field] != null)
                {
                    FieldStr += field + ",";
                    ValueStr += "?" + field + ",";
                    if (db1[field] == "nvarchar")
                    {
                        // nvarchar and varchar both bind as VarChar, so the two schema names
                        // behave the same here.
                        parms.Add(SetSqlParameter(field, MySqlDbType.VarChar, Fields[field]));
                    }
                    else if (db1[field] == "varchar")
                    {
                        parms.Add(SetSqlParameter(field, MySqlDbType.VarChar, Fields[field]));
                    }
                    else if (db1[field] == "int")
                    {
                        parms.Add(SetSqlParameter(field, MySqlDbType.Int32, Fields[field]));
                    }
                    else if (db1[field] == "numeric")
                    {
                        parms.Add(SetSqlParameter(field, MySqlDbType.Decimal, Fields[field]));
                    }
                    else if (db1[field] == "datetime")
                    {
                        parms.Add(SetSqlParameter(field, MySqlDbType.DateTime, Fields[field]));
                    }
                    else if (db1[field] == "bit")
                    {
                        parms.Add(SetSqlParameter(field, MySqlDbType.Bit, Fields[field]));
                    }
                    else if (db1[field] == "mediumtext")
                    {
                        parms.Add(SetSqlParameter(field, MySqlDbType.MediumText, Fields[field]));
                    }
                    else if (db1[field] == "longtext")
                    {
                        parms.Add(SetSqlParameter(field, MySqlDbType.LongText, Fields[field]));
                    }
                }
            }

            // At this point both lists are empty or end with a comma, so the date columns close
            // them with no trailing comma. For example, Fields {Title:"a"} gives
            // "Title,CreateDate,UpdateDate" and "?Title,?CreateDate,?UpdateDate".
            if (SycnUpdateDate)
            {
                FieldStr += "CreateDate,UpdateDate";
                ValueStr += "?CreateDate,?UpdateDate";
            }
            else
            {
                FieldStr += "CreateDate";
                ValueStr += "?CreateDate";
            }

            // CreateDate always comes from the local clock. The caller's CreateDate value, if one
            // was passed, is not what this parameter carries.
            parms.Add(SetSqlParameter("CreateDate", MySqlDbType.DateTime, DateTime.Now));

            if (SycnUpdateDate)
            {
                // UpdateDate is read from the clock in a separate call, so it can differ from
                // CreateDate by a tick.
                parms.Add(SetSqlParameter("UpdateDate", MySqlDbType.DateTime, DateTime.Now));
            }

            // The identity query runs in the same batch as the insert, so the returned table's
            // first cell is the Id just generated.
            string SqlStr = "insert into " + TableName + " (" + FieldStr + ") values (" + ValueStr + ");select @@IDENTITY";

            int newId = 0;
            var result = CustomerSqlConn.dtable(SqlStr, parms.ToArray(), _connstr);
            if (result.Rows.Count > 0)
            {
                // The first cell is parsed as int, so an Id beyond int range would throw here. If
                // no row comes back, newId stays 0.
                newId = int.Parse(result.Rows[0][0].ToString());
            }

            return newId;
        }
        /// <summary>
        /// 修改数据
        /// </summary>
        /// <param name="TableName">要修改的表名</param>
        /// <param name="Fields">以字段名为key，字段值为value的字典，指明要修改的字段及对应的值</param>
        /// <param name="Id">要修改的记录的Id</param>
        public void Edit(string TableName, Dictionary<string, object> Fields, int Id)
        {
            if (!SystemPublicFuction.check())
            {
                return;
            }
            // With Count 0, GetTableName returns the name unchanged and does not query the
            // database, so updates always target the name the caller gave.
            TableName = GetTableName(TableName, 0);

            Dictionary<string, Dictionary<string, string>> db = _database as Dictionary<string, Dictionary<string, string>>;
            List<MySqlParameter> parms = new List<MySqlParameter>();


            // Adds the same shared-map defaults as Add, except that UpdateDate replaces Sort and
            // CreateDate.
            Dictionary<string, string> db1 = db[TableName];
            if (!db1.ContainsKey("Status"))
            {
                db1.Add("Status", "int");
            }
            if (!db1.ContainsKey("SeoTitle"))
            {
                db1.Add("SeoTitle", "nvarchar");
            }
            if (!db1.ContainsKey("SeoKeyword"))
            {
                db1.Add("SeoKeyword", "nvarchar");
            }
            if (!db1.ContainsKey("SeoDescription"))
            {
                db1.Add("SeoDescription", "nvarchar");
            }
            if (!db1.ContainsKey("UpdateDate"))
            {
                db1.Add("UpdateDate", "datetime");
            }

            string UpdateStr = "";
            // Unlike Add, null values are written: text becomes "", int and numeric become 0, and
            // other types bind null. Every key must exist in db1.
            foreach (string Field in Fields.Keys)
            {
                UpdateStr += Field + "=?" + Field + ",";
                if (db1[Field] == "nvarchar")
                {
                    string v = Fields[Field] == null ? "" : Fields[Field].ToString();
                    parms.Add(SetSqlParameter(Field, MySqlDbType.VarChar, v));
                }
                else if (db1[Field] == "varchar")
                {
                    string v = Fields[Field] == null ? "" : Fields[Field].ToString();
                    parms.Add(SetSqlParameter(Field, MySqlDbType.VarChar, v));
                }
                else if (db1[Field] == "int")
                {
                    // A non-null value is unboxed with a direct cast, so it must be a boxed int; a
                    // long or a string throws InvalidCastException.
                    int v = Fields[Field] == null ? 0 : (int)Fields[Field];
                    parms.Add(SetSqlParameter(Field, MySqlDbType.Int32, v));
                }
                else if (db1[Field] == "numeric")
                {
                    // Same strict unboxing: the value must be a boxed decimal; a double or an int
                    // throws.
                    decimal v = Fields[Field] == null ? 0 : (decimal)Fields[Field];
                    parms.Add(SetSqlParameter(Field, MySqlDbType.Decimal, v));
                }
                else if (db1[Field] == "datetime")
                {
                    parms.Add(SetSqlParameter(Field, MySqlDbType.DateTime, Fields[Field]));
                }
                else if (db1[Field] == "bit")
                {
                    parms.Add(SetSqlParameter(Field, MySqlDbType.Bit, Fields[Field]));
                }
                else if (db1[Field] == "mediumtext")
                {
                    parms.Add(SetSqlParameter(Field, MySqlDbType.MediumText, Fields[Field]));
                }
                else if (db1[Field] == "longtext")
                {
                    parms.Add(SetSqlParameter(Field, MySqlDbType.LongText, Fields[Field]));
                }
            }

            // UpdateStr already ends with a comma, so this entry closes the list. For example,
            // {Title, Status} gives "Title=?Title,Status=?Status,UpdateDate=?UpdateDate".
            UpdateStr += "UpdateDate=?UpdateDate";

            parms.Add(SetSqlParameter("UpdateDate", MySqlDbType.DateTime, DateTime.Now));

            // Id is an int, so it is written into the WHERE clause as a number and needs no
            // parameter.
            string SqlStr = "update " + TableName + " set " + UpdateStr + " where Id=" + Id.ToString();

            CustomerSqlConn.op(SqlStr, parms.ToArray(), _connstr);
        }
        /// <summary>
        /// 修改数据
        /// </summary>
        /// <param name="TableName">要修改的表名</param>
        /// <param name="Fields">以字段名为key，字段值为value的字典，指明要修改的字段及对应的值</param>
        /// <param name="Condition">更新记录的条件，应为sql可运行的条件</param>
        public void Edit(string TableName, Dictionary<string, object> Fields, string Condition, bool Special = false)
        {
            if (!SystemPublicFuction.check())
            {
                return;
            }
            // An empty condition returns before any SQL is built, so this overload never issues an
            // update that has only "where 1=1".
            if (string.IsNullOrEmpty(Condition))
            {
                return;
            }

            TableName = GetTableName(TableName, 0);

            Dictionary<string, Dictionary<string, string>> db = _database as Dictionary<string, Dictionary<string, string>>;
            List<MySqlParameter> parms = new List<MySqlParameter>();


            Dictionary<string, string> db1 = db[TableName];
            // When Special is true, no default columns are added to the map and UpdateDate is not
            // stamped. Only the caller's fields are set, and each of them must already be in the
            // schema map.
            if (!Special)
            {
                if (!db1.ContainsKey("Status"))
                {
                    db1.Add("Status", "int");
                }
                if (!db1.ContainsKey("SeoTitle"))
                {
                    db1.Add("SeoTitle", "nvarchar");
                }
                if (!db1.ContainsKey("SeoKeyword"))
                {
                    db1.Add("SeoKeyword", "nvarchar");
                }
                if (!db1.ContainsKey("SeoDescription"))
                {
                    db1.Add("SeoDescription", "nvarchar");
                }
                if (!db1.ContainsKey("UpdateDate"))
                {
                    db1.Add("UpdateDate", "datetime");
                }
            }

            string UpdateStr = "";
            // Null handling and type mapping are the same as in the Id overload: null text becomes
            // "", null numbers become 0, and int and decimal values are unboxed strictly.
            foreach (string Field in Fields.Keys)
            {
                UpdateStr += Field + "=?" + Field + ",";
                if (db1[Field] == "nvarchar")
                {
                    string v = Fields[Field] == null ? "" : Fields[Field].ToString();
                    parms.Add(SetSqlParameter(Field, MySqlDbType.VarChar, v));
                }
                else if (db1[Field] == "varchar")
                {
                    string v = Fields[Field] == null ? "" : Fields[Field].ToString();
                    parms.Add(SetSqlParameter(Field, MySqlDbType.VarChar, v));
                }
                else if (db1[Field] == "int")
                {
                    int v = Fields[Field] == null ? 0 : (int)Fields[Field];
                    parms.Add(SetSqlParameter(Field, MySqlDbType.Int32, v));
                }
                else if (db1[Field] == "numeric")
                {
                    decimal v = Fields[Field] == null ? 0 : (decimal)Fields[Field];
                    parms.Add(SetSqlParameter(Field, MySqlDbType.Decimal, v));
                }
                else if (db1[Field] == "datetime")
                {
                    parms.Add(SetSqlParameter(Field, MySqlDbType.DateTime, Fields[Field]));
                }
                else if (db1[Field] == "bit")
                {
                    parms.Add(SetSqlParameter(Field, MySqlDbType.Bit, Fields[Field]));
                }
                else if (db1[Field] == "mediumtext")
                {
                    parms.Add(SetSqlParameter(Field, MySqlDbType.MediumText, Fields[Field]));
                }
                else if (db1[Field] == "longtext")
                {
                    parms.Add(SetSqlParameter(Field, MySqlDbType.LongText, Fields[Field]));
                }
            }

            if (!Special)
            {
                UpdateStr += "UpdateDate=?UpdateDate";
                parms.Add(SetSqlParameter("UpdateDate", MySqlDbType.DateTime, DateTime.Now));
            }
            // This removes the trailing comma left when Special skipped UpdateDate. When Special
            // is false, the list ends with UpdateDate and nothing is trimmed.
            UpdateStr = UpdateStr.TrimEnd(',');

            // The condition is appended straight after "1=1" and its columns get no table prefix,
            // so it must begin with a connector such as " and Status=0".
            string SqlStr = "update " + TableName + " set " + UpdateStr + " where 1=1" + Condition;

            CustomerSqlConn.op(SqlStr, parms.ToArray(), _connstr);
        }
        /// <summary>
        /// 数据删除
        /// </summary>
        /// <param name="TableName">指定要删除的表名</param>
        /// <param name="Id">要删除的记录Id</param>
        public void Delete(string TableName, int Id)
        {
            if (!SystemPublicFuction.check())
            {
                return;
            }
            // Deletes always target the name as given, because Count 0 leaves it unchanged. The Id
            // is bound as a parameter.
            TableName = GetTableName(TableName, 0);
            List<MySqlParameter> parms = new List<MySqlParameter>();
            parms.Add(SetSqlParameter("Id", MySqlDbType.Int32, Id));
            string SqlStr = "delete from " + TableName + " where Id=?Id";
            CustomerSqlConn.op(SqlStr, parms.ToArray(), _connstr);
        }
        /// <summary>
        /// 修改记录排序
        /// </summary>
        /// <param name="TableName">指定要修改的表名</param>
        /// <param name="Sort">排序值</param>
        /// <param name="Id">记录Id</param>
        public void Sort(string TableName, int Sort, int Id)
        {
            if (!SystemPublicFuction.check())
            {
                return;
            }
            // The sort value and Id are both bound as Int32 parameters, and the update hits the
            // unsplit table name.
            TableName = GetTableName(TableName, 0);
            List<MySqlParameter> parms = new List<MySqlParameter>();
            parms.Add(SetSqlParameter("Id", MySqlDbType.Int32, Id));
            parms.Add(SetSqlParameter("Sort", MySqlDbType.Int32, Sort));
            CustomerSqlConn.op("update " + TableName + " set Sort=?Sort where Id=?Id", parms.ToArray(), _connstr);
        }
        /// <summary>
        /// 设置sql参数对象
        /// </summary>
        /// <param name="FieldName">字段名</param>
        /// <param name="FieldType">字段类型</param>
        /// <param name="Value">字段值</param>
        /// <returns></returns>
        private MySqlParameter SetSqlParameter(string FieldName, MySqlDbType FieldType, object Value)
        {
            MySqlParameter parm = new MySqlParameter();
            // The "?" prefix makes the parameter match the "?Field" placeholders built into the
            // statements. Callers pass the bare field name.
            parm.ParameterName = "?" + FieldName;
            parm.MySqlDbType = FieldType;
            parm.Value = Value;
            return parm;
        }
        /// <summary>
        /// 大表数据查询
        /// 大表会被分成多个表后缀为数字（如：_1,_2），依据分表规则按倒序查询时可以按此方法获取多个表中的数据。
        /// 优化思路是：首先查询当前表，如果数据量大于每页显示数量则从当前表读取数据，否则依次查询分表合并数据
        /// </summary>
        /// <param name="Fields">要查询的字段</param>
        /// <param name="TableName">表名称</param>
        /// <param name="Condition">查询条件</param>
        /// <param name="OrderBy">排序规则</param>
        /// <param name="PageNum">页号</param>
        /// <param name="PageSize">每页中显示的记录数</param>
        /// <returns></returns>
        public DataTable QueryList(string Fields, string TableName, string Condition, string OrderBy, int PageNum, int PageSize)
        {
            DataTable dt = new DataTable();

            // Lists the registry tables whose names start with TableName, newest range first. When
            // nothing is registered, an empty DataTable is returned without querying TableName
            // itself.
            var tbs = CustomerSqlConn.dtable("select TableEnName,StartId,EndId,StartCreateDate,EndCreateDate from sys_BigTableList where TableEnName like '" + TableName + "%' order by StartId desc", _connstr);
            if (tbs.Rows.Count > 0)
            {
                // With one registered table, the base TableName is queried directly. Here
                // Condition and OrderBy are complete clauses placed after "where" and "order by",
                // unlike IndexData.
                if (tbs.Rows.Count == 1)//只有1个表
                {
                    string SqlStr = "";
                    if (PageNum > 1)
                    {
                        // The row-number window selects one page. For example, page 3 with size 20
                        // gives rownum between 41 and 60.
                        int start = (PageNum - 1) * PageSize + 1;
                        int end = start + PageSize - 1;
                        SqlStr = "select * from (select " + Fields + ",ROW_NUMBER() over (order by " + OrderBy + ") as rownum from " + TableName + " where " + Condition + ") tb where rownum between " + start.ToString() + " and " + end.ToString();
                    }
                    else
                    {
                        SqlStr = "select " + Fields + " from " + TableName + " where " + Condition + " order by " + OrderBy + " limit " + PageSize.ToString();
                    }
                    dt = CustomerSqlConn.dtable(SqlStr, _connstr);
                }
                else//大于1个表
                {
                    string SqlStr = "";
                    if (PageNum > 1)//分页处理
                    {
                        for (int n = 0; n < tbs.Rows.Count; n++)
                        {
                            string tbName = tbs.Rows[n]["TableEnName"].ToString();
                            // The suffix is the registry name minus the base name. An empty suffix
                            // or "1" maps back to the base table, so "log1" reads "log" and "log3"
                            // reads "log3". A suffix that is not numeric makes int.Parse throw.
                            string endStr = tbName.Replace(TableName, "");
                            int endStrNum = string.IsNullOrEmpty(endStr) ? 1 : int.Parse(endStr);
                            if (endStrNum == 1)
                            {
                                endStr = "";
                            }
                            // skipNum is the number of rows still needed to fill the page. While
                            // nothing has been collected, the page window is applied to the
                            // current table.
                            int skipNum = PageSize - dt.Rows.Count;
                            if (dt.Rows.Count == 0)
                            {
                                int start = (PageNum - 1) * skipNum + 1;
                                int end = start + skipNum - 1;
                                SqlStr = "select * from (select " + Fields + ",ROW_NUMBER() over (order by " + OrderBy + ") as rownum from " + TableName + endStr + " where " + Condition + ") tb where rownum between " + start.ToString() + " and " + end.ToString();
                            }
                            else
                            {
                                // Once some rows are held, the next table only tops them up from
                                // its first rows. For example, PageSize 20 after 12 merged rows
                                // gives "limit 8".
                                SqlStr = "select " + Fields + " from " + TableName + endStr + " where " + Condition + " order by " + OrderBy + " limit " + skipNum.ToString();
                            }
                            var result = CustomerSqlConn.dtable(SqlStr, _connstr);
                            if (result.Rows.Count > 0)
                            {
                                // Merge appends the rows from this table. The loop stops as soon
                                // as a full page is collected, so older tables are not queried.
                                dt.Merge(result);
                                if (dt.Rows.Count >= PageSize)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    else//不分页处理
                    {
                        // For the first page, tables are read newest first, and each one adds its
                        // leading rows until PageSize rows are held.
                        for (int n = 0; n < tbs.Rows.Count; n++)
                        {
                            string tbName = tbs.Rows[n]["TableEnName"].ToString();
                            string endStr = tbName.Replace(TableName, "");
                            int endStrNum = string.IsNullOrEmpty(endStr) ? 1 : int.Parse(endStr);
                            if (endStrNum == 1)
                            {
                                endStr = "";
                            }
                            int skipNum = PageSize - dt.Rows.Count;
                            SqlStr = "select " + Fields + " from " + TableName + endStr + " where " + Condition + " order by " + OrderBy + " limit " + skipNum.ToString();
                            var result = CustomerSqlConn.dtable(SqlStr, _connstr);
                            if (result.Rows.Count > 0)
                            {
                                dt.Merge(result);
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
        /// 查询大表中某条记录
        /// 通过倒序查找，可以优化查询时间
        /// </summary>
        /// <param name="Fields">要查询的字段</param>
        /// <param name="TableName">表名称</param>
        /// <param name="Condition">查询条件</param>
        /// <returns></returns>
        public DataTable QueryDetail(string Fields, string TableName, string Condition)
        {
            DataTable dt = new DataTable();

            // Tables are searched newest range first. The first table that yields a match ends the
            // search, and the row with the highest Id in it is returned.
            var tbs = CustomerSqlConn.dtable("select TableEnName from sys_BigTableList where TableEnName like '" + TableName + "%' order by StartId desc", _connstr);
            if (tbs.Rows.Count > 0)
            {
                for (int n = 0; n < tbs.Rows.Count; n++)
                {
                    string tbName = tbs.Rows[n]["TableEnName"].ToString();
                    string endStr = tbName.Replace(TableName, "");
                    int endStrNum = string.IsNullOrEmpty(endStr) ? 1 : int.Parse(endStr);
                    if (endStrNum == 1)
                    {
                        endStr = "";
                    }
                    string SqlStr = "select " + Fields + " from " + TableName + endStr + " where " + Condition + " order by Id desc limit 1";
                    // dt is replaced on every pass, so when nothing matches, the empty result from
                    // the last table is returned.
                    dt = CustomerSqlConn.dtable(SqlStr, _connstr);
                    if (dt.Rows.Count > 0)
                    {
                        break;
                    }
                }
            }

            return dt;
        }
        /// <summary>
        /// 通过Id查询大表中某条记录
        /// 通过倒序查找，可以优化查询时间
        /// </summary>
        /// <param name="Fields">要查询的字段</param>
        /// <param name="TableName">表名称</param>
        /// <param name="Id">记录Id</param>
        /// <returns></returns>
        public DataTable QueryDetailById(string Fields, string TableName, string Id)
        {
            DataTable dt = new DataTable();

            List<MySqlParameter> parms = new List<MySqlParameter>();
            parms.Add(SetSqlParameter("Id", MySqlDbType.VarChar, Id));
            // Only the split table whose StartId..EndId range covers the Id is used. Its full
            // registry name is queried, and no suffix-1 mapping is applied.
            var tbs = CustomerSqlConn.dtable("select TableEnName from sys_BigTableList where TableEnName like '" + TableName + "%' and StartId<=?Id and EndId>=?Id", parms.ToArray(), _connstr);
            if (tbs.Rows.Count > 0)
            {
                List<MySqlParameter> idParms = new List<MySqlParameter>();
                idParms.Add(SetSqlParameter("Id", MySqlDbType.VarChar, Id));
                string SqlStr = "select " + Fields + " from " + tbs.Rows[0]["TableEnName"].ToString() + " where Id=?Id";
                // An empty table comes back when no registered range contains the Id.
                dt = CustomerSqlConn.dtable(SqlStr, idParms.ToArray(), _connstr);
            }

            return dt;
        }
        /// <summary>
        /// 通过条件查询一条记录返回一条数据
        /// </summary>
        /// <param name="Fields">要检索的字段</param>
        /// <param name="TableName">数据表名</param>
        /// <param name="Condition">检索条件</param>
        /// <returns>返回一条数据，如果查询多条记录，则返回最后一条记录的数据</returns>
        public Dictionary<string, object> Query(string Fields, string TableName, string Condition)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            if (!SystemPublicFuction.check())
            {
                return new Dictionary<string, object>();
            }
            // Fields and TableName go through function.CheckString before they are concatenated.
            // Condition is used as given, as a complete predicate after "where".
            Fields = function.CheckString(Fields);
            TableName = function.CheckString(TableName);
            string SqlStr = "select " + Fields + " from " + TableName + " where " + Condition + " limit 1";

            var dt = CustomerSqlConn.dtable(SqlStr, _connstr);
            // When a row is found, it is flattened with the same rules as IndexData: DateTime
            // columns are formatted and all other values become strings. When nothing matches, an
            // empty dictionary is returned.
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                foreach (DataColumn dc in dt.Columns)
                {
                    if (dc.DataType == typeof(DateTime))
                    {
                        data.Add(dc.ColumnName, string.IsNullOrEmpty(dr[dc.ColumnName].ToString()) ? "" : DateTime.Parse(dr[dc.ColumnName].ToString()).ToString("yyyy-MM-dd HH:mm:ss"));
                    }
                    else
                    {
                        data.Add(dc.ColumnName, dr[dc.ColumnName].ToString());
                    }
                }
            }

            return data;
        }
        /// <summary>
        /// 通过id查询一条记录返回一条数据
        /// </summary>
        /// <param name="Fields">要检索的字段</param>
        /// <param name="TableName">数据表名</param>
        /// <param name="Id">记录id</param>
        /// <returns>返回一条数据，如果查询多条记录，则返回最后一条记录的数据</returns>
        public Dictionary<string, object> Query(string Fields, string TableName, int Id)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            if (!SystemPublicFuction.check())
            {
                return new Dictionary<string, object>();
            }
            Fields = function.CheckString(Fields);
            TableName = function.CheckString(TableName);
            // The numeric Id is written straight into the SQL, and at most one row is read.
            string SqlStr = "select " + Fields + " from " + TableName + " where Id=" + Id.ToString() + " limit 1";

            var dt = CustomerSqlConn.dtable(SqlStr, _connstr);
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                foreach (DataColumn dc in dt.Columns)
                {
                    if (dc.DataType == typeof(DateTime))
                    {
                        data.Add(dc.ColumnName, string.IsNullOrEmpty(dr[dc.ColumnName].ToString()) ? "" : DateTime.Parse(dr[dc.ColumnName].ToString()).ToString("yyyy-MM-dd HH:mm:ss"));
                    }
                    else
                    {
                        data.Add(dc.ColumnName, dr[dc.ColumnName].ToString());
                    }
                }
            }

            return data;
        }
        /// <summary>
        /// 获取实际应该插入记录到哪个表中
        /// </summary>
        /// <param name="TableName">传入的表名称</param>
        /// <param name="Count">添加记录数，如果表数据大于此值，自动使用新表插入数据</param>
        /// <returns></returns>
        public string GetTableName(string TableName, int Count = 0)
        {
            // With Count of 0 or less, the name comes back unchanged and the database is not
            // touched.
            if (Count > 0)
            {
                // Reads the registry row with the highest StartId among names that start with
                // TableName, which is the table currently being filled.
                var bigTable = CustomerSqlConn.dtable("select TableEnName,StartId,EndId from sys_BigTableList where TableEnName like '" + TableName + "%' order by StartId desc limit 1", _connstr);
                if (bigTable.Rows.Count > 0)
                {
                    string StartId = bigTable.Rows[0]["StartId"].ToString();
                    string EndId = bigTable.Rows[0]["EndId"].ToString();
                    // The range is treated as full when EndId - StartId - 1 >= Count. For example,
                    // StartId 1 and Count 1000 roll over once EndId reaches 1002, but stay put at
                    // EndId 1001.
                    if ((int.Parse(EndId) - int.Parse(StartId) - 1) >= Count)
                    {
                        string TableNameNo = bigTable.Rows[0]["TableEnName"].ToString().Replace(TableName, "");
                        // An empty suffix means the newest entry is the base table itself. In that
                        // case no table is created, the registry is not changed, and the base name
                        // is returned.
                        if (!string.IsNullOrEmpty(TableNameNo))
                        {
                            // The new copy is numbered one past the current suffix and copies the
                            // base table's structure. Its auto_increment starts at EndId+1 so Ids
                            // keep rising across tables. For example, "log2" with EndId 2000 gives
                            // "log3" starting at 2001.
                            int newTableNameNo = int.Parse(TableNameNo) + 1;
                            int newStartId = int.Parse(EndId) + 1;
                            CustomerSqlConn.op("create table " + TableName + newTableNameNo.ToString() + " like " + TableName + ";"
                                + "ALTER TABLE " + TableName + newTableNameNo.ToString() + " auto_increment=" + newStartId.ToString(), _connstr);
                            TableName += newTableNameNo.ToString();
                            // The new table is registered with StartId and EndId both set to its
                            // first Id, so its fill count starts again.
                            CustomerSqlConn.op("insert into sys_BigTableList (TableEnName,StartId,EndId) values ('" + TableName + "'," + newStartId.ToString() + "," + newStartId.ToString() + ")", _connstr);
                        }
                    }
                    else
                    {
                        // While there is room, each call raises EndId by one before the insert
                        // happens. EndId therefore counts calls that landed here, and the newest
                        // table's name is returned.
                        int NewEndId = int.Parse(EndId) + 1;
                        CustomerSqlConn.op("update sys_BigTableList set EndId=" + NewEndId.ToString() + " where TableEnName='" + bigTable.Rows[0]["TableEnName"].ToString() + "'", _connstr);
                        TableName = bigTable.Rows[0]["TableEnName"].ToString();
                    }
                }
            }
            return TableName;
        }
        /// <summary>
        /// 导入数据
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="excelData">excel数据</param>
        /// <param name="fields">对应的字段设定</param>
        public void Import(string tableName, List<Dictionary<string, object>> excelData, List<ImportFields> fields)
        {
            // Builds one batch with an insert statement per row and all parameters in a single
            // list, then runs it once at the end.
            string sqlStr = "";
            string filedStr = "";
            List<MySqlParameter> parms = new List<MySqlParameter>();
            Dictionary<string, string> importedData = new Dictionary<string, string>();
            var rowIndex = 0;
            foreach (var obj in excelData)
            {
                rowIndex++;
                string valueStr = "";
                int fieldIndex = 0;

                // The column list comes only from the first row's keys that match a SourceField,
                // in key order. Later rows must have the same keys in the same order, or their
                // values will not line up with the columns.
                if (rowIndex == 1)
                {
                    foreach (var key in obj.Keys)
                    {
                        var finded = fields.FirstOrDefault(m => m.SourceField == key);
                        if (finded != null)
                        {
                            string targetField = finded.TargetField;
                            filedStr += targetField + ",";
                        }
                    }
                }

                foreach (var key in obj.Keys)
                {
                    var finded = fields.FirstOrDefault(m => m.SourceField == key);
                    if (finded != null)
                    {
                        string targetField = finded.TargetField;
                        fieldIndex++;
                        // Parameter names are unique across the whole batch. For example, the
                        // third matched field of row 2 is bound as ?p2_3.
                        string parmName = "p" + rowIndex.ToString() + "_" + fieldIndex.ToString();
                        // For a relation field, the cell value is looked up in RelationTableName
                        // by RelationFieldName, and the first column of the first match is stored
                        // instead of the cell.
                        if (!string.IsNullOrEmpty(finded.RelationTableName) && !string.IsNullOrEmpty(finded.RelationFieldName))
                        {
                            string relation_id = "";

                            // Lookups are cached under "targetField_value", so a value repeated
                            // across rows is queried once. A value that finds no match is not
                            // cached, and "" is inserted for it each time.
                            if (importedData.ContainsKey(targetField + "_" + obj[key].ToString()))
                            {
                                relation_id = importedData[targetField + "_" + obj[key].ToString()];
                            }
                            else
                            {
                                List<MySqlParameter> relationParms = new List<MySqlParameter>();
                                relationParms.Add(SetSqlParameter("RelationValue", MySqlDbType.VarChar, obj[key].ToString()));

                                var result = CustomerSqlConn.dtable("select " + finded.RelationReturnFieldName + " from " + finded.RelationTableName + " where " + finded.RelationFieldName + "=?RelationValue", relationParms.ToArray(), _connstr);
                                if (result.Rows.Count > 0)
                                {
                                    importedData.Add(targetField + "_" + obj[key].ToString(), result.Rows[0][0].ToString());
                                    relation_id = result.Rows[0][0].ToString();
                                }
                            }

                            valueStr += "?" + parmName + ",";
                            parms.Add(SetSqlParameter(parmName, MySqlDbType.VarChar, relation_id));
                        }
                        else
                        {
                            valueStr += "?" + parmName + ",";
                            // Every value is bound as a VarChar string whatever the column type. A
                            // null cell throws NullReferenceException on ToString.
                            parms.Add(SetSqlParameter(parmName, MySqlDbType.VarChar, obj[key].ToString()));
                        }
                    }
                }

                sqlStr += "insert into " + tableName + " (" + filedStr.TrimEnd(',') + ") values (" + valueStr.TrimEnd(',') + ");";
            }

            // An empty excelData leaves sqlStr empty, and then no statement is run.
            if (!string.IsNullOrEmpty(sqlStr))
            {
                CustomerSqlConn.op(sqlStr, parms.ToArray(), _connstr);
            }
        }
    }
}
