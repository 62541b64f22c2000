/*
 * Exercises the Library data layer against a live MySQL-compatible database. It uses one scratch
 * table that the static constructor creates once and that every test shares. Rows are written and
 * read back through dbconnNoAuth, whose reads act as the ground truth. The licensed entry points
 * are then called: dbconn, CustomerSqlConn, OtherMySqlConn, the back-office content classes,
 * DbService, and the cache, crypto and SMS helpers. The tests check that these return empty, zero,
 * -1 or false and leave the table's rows unchanged. Because the table is shared, each test marks
 * its rows with a Title of its own and counts only those.
 */
using System.Data;
using Library;
using LitJson;
using Microsoft.AspNetCore.Http;
using MySql.Data.MySqlClient;
using Xunit;

namespace Library.Tests
{
    /// <summary>
    /// Settings, SQL, cache and crypto helpers, back-office classes and SMS.
    /// Needs MariaDB on 127.0.0.1 (README: bash .ci/services).
    /// </summary>
    public class DataTests
    {
        /// <summary>
        /// The random eight-hex-digit suffix gives each run its own table, so rows left by earlier
        /// runs against the same server don't change the row counts checked below.
        /// </summary>
        private static readonly string Table = "t_" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// The where clause is concatenated in raw, so callers pass literals such as Title='plain'.
        /// Reading through dbconnNoAuth lets it see rows that the licensed readers return nothing
        /// for.
        /// </summary>
        private static DataTable Rows(string where)
        {
            return dbconnNoAuth.dtable("select Id, Title from " + Table + " where " + where);
        }

        /// <summary>
        /// Parameters are named with the ? prefix, so ?Title in the SQL text matches the parameter
        /// made by Par("Title", ...).
        /// </summary>
        private static MySqlParameter Par(string name, object value)
        {
            return new MySqlParameter("?" + name, value);
        }

        /// <summary>
        /// Runs once before any test uses Table. Sort defaults to 0, which the back-office test
        /// relies on when it checks that Sort is still 0 after a licensed Sort call.
        /// </summary>
        static DataTests()
        {
            dbconnNoAuth.op("create table " + Table + " (Id int auto_increment primary key, Title varchar(50), Sort int default 0, Status int default 1, AddDate datetime, UpdateDate datetime)");
        }

        [Fact]
        public void SettingsComeFromTheDevelopmentFileInTheApplicationFolder()
        {
            // Parses the development settings file in the application base directory so that one
            // key can be compared with what ConfigurationManager exposes.
            JsonData file = JsonMapper.ToObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.Development.json")));
            Assert.Equal(1, ConfigurationManager.EnvironmentFlag);
            Assert.Equal((string)file["Setting"]["RedisConnStr"], (string)ConfigurationManager.AppSettings["RedisConnStr"]);
            // Getting the same instance from two reads shows that AppSettings is built once and
            // then reused rather than rebuilt on each access.
            Assert.Same(ConfigurationManager.AppSettings, ConfigurationManager.AppSettings);
        }

        [Fact]
        public void SqlWithoutLicenceWritesAndReadsBackWithAndWithoutParameters()
        {
            // The apostrophe would break a quoted SQL literal, so passing it as a parameter shows
            // that binding works. The lookup below by the same parameter shows the round trip.
            dbconnNoAuth.op("insert into " + Table + " (Title) values (?Title)", new[] { Par("Title", "it's parametered") });
            dbconnNoAuth.op("insert into " + Table + " (Title) values ('plain')");

            DataTable byParameter = dbconnNoAuth.dtable("select Title from " + Table + " where Title=?Title", new[] { Par("Title", "it's parametered") });
            Assert.Single(byParameter.Rows);
            Assert.Equal("it's parametered", byParameter.Rows[0]["Title"]);
            // Covers the unparameterised overloads of op and dtable as well.
            Assert.Single(Rows("Title='plain'").Rows);
        }

        [Fact]
        public void BadStatementGivesAnEmptyTableOrThrowsAndALogLine()
        {
            // The random name makes sure the table doesn't exist and makes the statement text
            // unique, so the log search below can't match lines from other runs.
            string bad = "select * from no_such_table_" + Guid.NewGuid().ToString("N");

            // dtable absorbs the failure and hands back an empty table, while op with a parameter
            // array lets the MySqlException through.
            DataTable table = dbconnNoAuth.dtable(bad);
            Assert.Throws<MySqlException>(() => dbconnNoAuth.op(bad + "_op", new MySqlParameter[0]));

            Assert.Empty(table.Rows);
            // Joins the contents of every file in the log folder under the base directory, because
            // the test doesn't pick out which file the logger wrote to.
            string log = string.Concat(Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "log")).Select(File.ReadAllText));
            // The dtable statement must appear followed by CRLF; the op statement, with its _op
            // suffix, only has to appear somewhere.
            Assert.Contains(bad + "\r\n", log);
            Assert.Contains(bad + "_op", log);
        }

        [Fact]
        public void SqlBehindTheLicenceNeitherWritesNorReads()
        {
            // This is the raw connection string from System.Configuration, separate from
            // Library.ConfigurationManager. The same string goes to each licensed class, so only
            // the licence path differs, not the target database.
            string connstr = System.Configuration.ConfigurationManager.AppSettings["SqlConnStr"];
            // OtherMySqlConn reads this static field instead of taking a connection string per
            // call, so it must be set before its op and dtable are used.
            OtherMySqlConn.connstr = connstr;
            // Makes sure the table isn't empty, so the empty reads below show that the licensed
            // readers return nothing even when there is data to read.
            dbconnNoAuth.op("insert into " + Table + " (Title) values ('visible')");

            dbconn.op("insert into " + Table + " (Title) values ('licensed')");
            dbconn.op("insert into " + Table + " (Title) values (?T)", new[] { Par("T", "licensed") });
            CustomerSqlConn.op("insert into " + Table + " (Title) values ('licensed')", connstr);
            OtherMySqlConn.op("insert into " + Table + " (Title) values ('licensed')");
            DataTable changed = dbconnNoAuth.dtable("select Id, Title from " + Table + " where Title='visible'");
            // The altered row is pushed back through CustomerSqlConn.update with a select command.
            // The first assertion shows that no row ended up with the 'licensed' title.
            changed.Rows[0]["Title"] = "licensed";
            CustomerSqlConn.update(changed, Table, connstr, "select Id, Title from " + Table);

            Assert.Empty(Rows("Title='licensed'").Rows);
            Assert.Empty(dbconn.dtable("select * from " + Table).Rows);
            Assert.Empty(CustomerSqlConn.dtable("select * from " + Table, connstr).Rows);
            Assert.Empty(OtherMySqlConn.dtable("select * from " + Table, new MySqlParameter[0]).Rows);
        }

        [Fact]
        public void CacheIsWrittenButReadingIsLicensed()
        {
            // Writes through both classes must finish without throwing, including the overload
            // with an extra integer argument.
            dbconnNoAuth.InsertCache("k", "v");
            dbconnNoAuth.InsertCache("k2", "v", 5);
            dbconn.InsertCache("k", "v");

            // Every cache read returns an empty string, not null, even straight after a write of
            // the same key.
            Assert.Equal("", dbconnNoAuth.GetCache("k"));
            Assert.Equal("", dbconnNoAuth.oGetCache("k2"));
            Assert.Equal("", dbconn.GetCache("k"));
            Assert.Equal("", dbconn.oGetCache("k"));
        }

        [Fact]
        public void CryptoHelpersAreLicensed()
        {
            // For these inputs, each helper returns an empty string in both directions, so no
            // encrypt/decrypt pair can be round-tripped here.
            Assert.Equal("", dbconn.DesEncrypt("text"));
            Assert.Equal("", dbconn.DesDecrypt("dGV4dA=="));
            Assert.Equal("", dbconn.Encrypt3DES("text"));
            Assert.Equal("", dbconn.Decrypt3DES("dGV4dA=="));
            Assert.Equal("", dbconn.AesEncrypt("text", "0123456789abcdef"));
            Assert.Equal("", dbconn.AesDecrypt("00", "0123456789abcdef"));
            Assert.Equal("", dbconnNoAuth.Encrypt3DES("text"));
            Assert.Equal("", dbconnNoAuth.Decrypt3DES("dGV4dA=="));
            Assert.Equal("", dbconnNoAuth.AesEncrypt("text", "0123456789abcdef"));
            Assert.Equal("", dbconnNoAuth.AesDecrypt("00", "0123456789abcdef"));
        }

        [Fact]
        public void BackOfficeEditsAreLicensed()
        {
            string connstr = System.Configuration.ConfigurationManager.AppSettings["SqlConnStr"];
            var context = new DefaultHttpContext();
            // Maps a table name to a map of column name to type string; it is passed to each
            // content class and to DbService.
            var database = new Dictionary<string, Dictionary<string, string>> { [Table] = new Dictionary<string, string> { ["Title"] = "varchar" } };
            var fields = new Dictionary<string, object> { ["Title"] = "licensed" };
            // Maps a column name to a display label; ChannelContent takes this map in place of the
            // table map.
            var columns = new Dictionary<string, string> { ["Title"] = "标题" };
            dbconnNoAuth.op("insert into " + Table + " (Title) values ('kept')");
            // Id of the row that every edit, sort and delete below targets.
            int id = Convert.ToInt32(Rows("Title='kept'").Rows[0]["Id"]);

            var admin = new AdminContent(context, database);
            var byConn = new AdminContentByConn(context, database, connstr);
            var customer = new AdminContentCustomer(context, database);
            var other = new AdminContentOther(context, database);
            var channel = new ChannelContent(context, columns);
            var service = new DbService(database, connstr);
            // Add returns -1 from all six classes instead of a new id.
            Assert.Equal(-1, admin.Add(Table, fields));
            Assert.Equal(-1, byConn.Add(Table, fields));
            Assert.Equal(-1, customer.Add(Table, fields));
            Assert.Equal(-1, other.Add(Table, fields));
            Assert.Equal(-1, channel.Add(Table, fields));
            Assert.Equal(-1, service.Add(Table, fields));
            admin.Edit(Table, fields, id);
            byConn.Edit(Table, fields, id);
            customer.Edit(Table, fields, id);
            other.Edit(Table, fields, id);
            channel.Edit(Table, fields, id);
            service.Edit(Table, fields, id);
            // DbService also has an Edit overload that takes a where clause string in place of an
            // id.
            service.Edit(Table, fields, "Id=" + id);
            admin.Sort(Table, 9, id);
            service.Sort(Table, 9, id);
            // Import maps each row's SourceField key to the TargetField column, so this one row
            // would become a Title of 'licensed' if it were written.
            service.Import(Table, new List<Dictionary<string, object>> { new Dictionary<string, object> { ["标题"] = "licensed" } },
                new List<ImportFields> { new ImportFields { SourceField = "标题", TargetField = "Title" } });
            admin.Delete(Table, id);
            byConn.Delete(Table, id);
            customer.Delete(Table, id);
            other.Delete(Table, id);
            channel.Delete(Table, id);
            service.Delete(Table, id);

            // The row survives all the deletes with its title and its default Sort of 0, despite
            // Sort(Table, 9, id). No edit or import produced a 'licensed' row.
            DataTable rows = dbconnNoAuth.dtable("select Title, Sort from " + Table + " where Id=" + id);
            Assert.Equal("kept", rows.Rows[0]["Title"]);
            Assert.Equal(0, Convert.ToInt32(rows.Rows[0]["Sort"]));
            Assert.Empty(Rows("Title='licensed'").Rows);
        }

        [Fact]
        public void BackOfficeListsAndQueriesAreLicensed()
        {
            string connstr = System.Configuration.ConfigurationManager.AppSettings["SqlConnStr"];
            var context = new DefaultHttpContext();
            var database = new Dictionary<string, Dictionary<string, string>> { [Table] = new Dictionary<string, string> { ["Title"] = "varchar" } };
            var fields = new Dictionary<string, string> { ["Title"] = "标题" };
            // Makes sure a row exists, so each empty result shows that the list and query methods
            // return nothing rather than finding nothing.
            dbconnNoAuth.op("insert into " + Table + " (Title) values ('listed')");

            Assert.Empty(new AdminContent(context, database).IndexData(Table, fields, "Id desc"));
            Assert.Empty(new AdminContentByConn(context, database, connstr).IndexData(Table, fields, "Id desc"));
            Assert.Empty(new AdminContentCustomer(context, database).IndexData(Table, fields, "Id desc"));
            Assert.Empty(new AdminContentOther(context, database).IndexData(Table, fields, "Id desc"));
            Assert.Empty(new ChannelContent(context, fields).IndexData(Table, fields, "Id desc"));
            var service = new DbService(database, connstr);
            Assert.Empty(service.IndexData(Table, new List<RelationData>(), "Id desc"));
            // Query accepts either a where clause string or an integer id.
            Assert.Empty(service.Query("Title", Table, "1=1"));
            Assert.Empty(service.Query("Title", Table, 1));
            // QueryList, QueryDetail and QueryDetailById return DataTables, so emptiness is
            // checked on Rows; IndexData and Query results are checked directly.
            Assert.Empty(new AdminContent(context, database).QueryList("*", Table, "", "Id desc", 1, 10).Rows);
            Assert.Empty(new AdminContent(context, database).QueryDetail("*", Table, "1=1").Rows);
            Assert.Empty(new AdminContentOther(context, database).QueryDetailById("*", Table, "1").Rows);
            Assert.Empty(service.QueryList("*", Table, "", "Id desc", 1, 10).Rows);
            Assert.Empty(new ChannelContent(context, fields).QueryDetail("*", Table, "1=1").Rows);
        }

        [Fact]
        public void SmsIsLicensed()
        {
            // Each send reports false, the count is 0 and the balance comes back as the string
            // "-1".
            Assert.False(Smsdingdongcloud.SendMsg(new List<string> { "13800000000" }, "hello", "user", "pwd"));
            Assert.False(Smsdingdongcloud.Sendtz("13800000000", "hello", "user", "pwd"));
            Assert.Equal(0, Smsdingdongcloud.smscount("user", "pwd"));
            Assert.Equal("-1", Smsdingdongcloud.getCurCount("user", "pwd"));
        }
    }
}
