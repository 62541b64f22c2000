/*
 * Runs MySQL queries and commands against a connection string the caller passes on every call.
 * Each method first asks SystemPublicFuction.check() and, when it is false, returns an empty
 * DataTable or does nothing, without touching the database. Every call opens its own connection,
 * so calls share no state. The dtable overloads log and swallow query errors, so a failure looks
 * like an empty result, while update and op log and then rethrow.
 */
using System;
using MySql.Data.MySqlClient;
using System.Data;
using System.Security.Cryptography;
using MySystemLib;

namespace Library
{
    public  class CustomerSqlConn
    {
        /// <summary>
        /// 返回记录集【DataTable】
        /// </summary>
        /// <param name="sqlstr"></param>
        /// <returns></returns>
        public static DataTable dtable(string sqlstr, string connstr)
        {
            // A false check returns before any connection opens, and the fresh empty DataTable
            // cannot be told apart from a query that matched no rows.
            if (!SystemPublicFuction.check())
            {
                return new DataTable();
            }
            using (MySqlConnection myConnection = new MySqlConnection(connstr))
            {


                // Open sits outside the try, so a bad connection string or an unreachable server
                // throws to the caller without being logged here.
                myConnection.Open();
                using (DataTable dt = new DataTable())
                {

                    try
                    {
                        using (MySqlDataAdapter myDatAdapter = new MySqlDataAdapter(sqlstr, myConnection))
                        {
                            myDatAdapter.Fill(dt);
                        }
                    }
                    catch (Exception e)
                    {
                        // The exception is logged with the SQL text and not rethrown, so execution
                        // falls through and dt is still returned.
                        function.WriteLog(DateTime.Now.ToString() + " 函数：dtable(返回记录集(DataTable))   " + e.ToString() + "\r\n" + sqlstr);

                    }
                    myConnection.Close();
                    myConnection.Dispose();
                    return dt;
                }
            }
        }
        /// <summary>
        /// Parameterized form: placeholders in sqlstr are filled from pc on the server rather than
        /// spliced into the SQL text.
        /// </summary>
        public static DataTable dtable(string sqlstr, MySqlParameter[] pc, string connstr)
        {
            if (!SystemPublicFuction.check())
            {
                return new DataTable();
            }
            using (MySqlConnection myConnection = new MySqlConnection(connstr))
            {


                myConnection.Open();
                using (DataTable dt = new DataTable())
                {
                    try
                    {
                        using (MySqlDataAdapter myDatAdapter = new MySqlDataAdapter())
                        {

                            myDatAdapter.SelectCommand = new MySqlCommand();
                            myDatAdapter.SelectCommand.Connection = myConnection;//给Com实例添加Conn
                            myDatAdapter.SelectCommand.CommandText = sqlstr;//添加CommText
                            myDatAdapter.SelectCommand.CommandType = System.Data.CommandType.Text;
                            myDatAdapter.SelectCommand.Parameters.AddRange(pc);//利用command的parameters属性创建对象
                            myDatAdapter.Fill(dt);
                            // Once Fill succeeds, this detaches the caller's parameter objects
                            // from the command, so the same pc array can be bound again later.
                            myDatAdapter.SelectCommand.Parameters.Clear();
                        }
                    }
                    catch (Exception e)
                    {
                        function.WriteLog(DateTime.Now.ToString() + " 函数：dtable(返回记录集(DataTable))   " + e.ToString() + "\r\n" + sqlstr);

                    }
                    myConnection.Close();
                    myConnection.Dispose();
                    return dt;
                }
            }
        }

        /// <summary>
        /// Writes the pending changes in dt back to the database. sqlstr must be a SELECT of the
        /// target table that includes its primary key, because MySqlCommandBuilder derives the
        /// INSERT, UPDATE and DELETE statements from it.
        /// </summary>
        public static void update(DataTable dt, string tbname, string connstr, string sqlstr)
        {
            if (!SystemPublicFuction.check())
            {
                return;
            }
            using (MySqlConnection myConnection = new MySqlConnection(connstr))
            {

                myConnection.Open();

                try
                {
                    MySqlDataAdapter myDatAdapter = new MySqlDataAdapter();
                    myDatAdapter.SelectCommand = new MySqlCommand(sqlstr, myConnection);
                    // Creating the builder registers it with the adapter, which asks it for the
                    // generated commands during Update.
                    MySqlCommandBuilder myComBuilder = new MySqlCommandBuilder(myDatAdapter);

                    DataTable mydt = new DataTable();

                    // Runs the SELECT once into a separate table, and none of its rows are merged
                    // into dt.
                    myDatAdapter.Fill(mydt);

                    // Sends one statement per changed row, chosen by RowState, and Unchanged rows
                    // send nothing. Rows that succeed are reset to Unchanged, so a second call
                    // does not resend them.
                    myDatAdapter.Update(dt);
                }
                catch (Exception e)
                {
                    function.WriteLog(DateTime.Now.ToString() + " 函数：update(返回记录集(DataTable))   " + e.ToString());
                    // Unlike dtable, errors are rethrown after logging, so a failed write never
                    // looks like success.
                    throw;
                }
                myConnection.Close();
                myConnection.Dispose();
            }


        }

        /// <summary>
        /// Runs a statement that returns no rows. The affected-row count from ExecuteNonQuery is
        /// discarded.
        /// </summary>
        public static void op(string sqlstr, string connstr)
        {
            if (!SystemPublicFuction.check())
            {
                return;
            }
            // This try also covers Open, so connection failures are logged with the SQL before
            // being rethrown.
            try
            {
                using (MySqlConnection myConnection = new MySqlConnection(connstr))
                {

                    myConnection.Open();
                    using (MySqlCommand mycommand = new MySqlCommand(sqlstr, myConnection))
                    {

                        mycommand.ExecuteNonQuery();
                    }
                    myConnection.Close();
                    myConnection.Dispose();
                }
            }
            catch (Exception e)
            {
                function.WriteLog(DateTime.Now.ToString() + " 函数：op(返回记录集)   " + e.ToString() + "\r\n" + sqlstr);
                throw;
            }
        }

        public static void op(string sqlstr, MySqlParameter[] pc, string connstr)
        {
            if (!SystemPublicFuction.check())
            {
                return;
            }
            try
            {
                using (MySqlConnection myConnection = new MySqlConnection(connstr))
                {

                    myConnection.Open();
                    using (MySqlCommand mycommand = new MySqlCommand())
                    {
                        mycommand.Connection = myConnection;//给Com实例添加Conn
                        mycommand.CommandText = sqlstr;//添加CommText
                        mycommand.CommandType = System.Data.CommandType.Text;
                        mycommand.Parameters.AddRange(pc);//利用command的parameters属性创建对象

                        mycommand.ExecuteNonQuery();
                        mycommand.Parameters.Clear();
                    }
                    myConnection.Close();
                    myConnection.Dispose();
                }
            }
            catch (Exception e)
            {
                function.WriteLog(DateTime.Now.ToString() + " 函数：op(返回记录集)   " + e.ToString() + "\r\n" + sqlstr);
                throw;
            }
        }
    }
}
