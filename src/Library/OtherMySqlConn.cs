/*
 * Runs SQL against a MySQL database whose connection string is the shared static connstr, either
 * filling a DataTable or executing a non-query, each with a plain-text or parameterized form.
 * Every call first consults MySystemLib.SystemPublicFuction.check(); when it returns false nothing
 * is executed and the caller gets an empty table or a silent return. Each call opens and closes
 * its own connection built from connstr, so connstr must be assigned before the first call. Query
 * methods log failures and still return the table, while non-query methods log and then rethrow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.Net.Mail;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Web;
using System.Xml.Serialization;
using LitJson;

namespace Library
{
	public class OtherMySqlConn
    {
        /// <summary>
        /// Read afresh by every call when it builds a new connection, so assigning it redirects all
        /// later calls; being a public static field, all threads share one value.
        /// </summary>
        public static string connstr = "";



        /// <summary>
        /// Fills a table from a SQL string that is passed to the adapter exactly as given.
        /// </summary>
        public static DataTable dtable(string sqlstr)
        {
            // No connection is attempted here; the caller receives a table with no columns and no
            // rows.
            if (MySystemLib.SystemPublicFuction.check() == false)
            {
                return new DataTable();
            }

            using (MySql.Data.MySqlClient.MySqlConnection conn = new MySql.Data.MySqlClient.MySqlConnection(connstr))
            {
                // Open sits outside the try, so a failure to connect reaches the caller without
                // being logged here.
                conn.Open();


                DataTable table = new DataTable();

                try
                {
                    using (MySql.Data.MySqlClient.MySqlDataAdapter adapter = new MySql.Data.MySqlClient.MySqlDataAdapter(sqlstr, conn))
                    {
                        adapter.Fill(table);
                    }
                }
                catch (Exception ex)
                {
				    // Query errors are logged with a timestamp, the exception text and the SQL,
				    // then swallowed; the caller gets the table as it stands after the failure,
				    // which may be empty.
				    function.WriteLog(System.DateTime.Now.ToString() + " 函数：dtable(返回记录集(DataTable))   " + ex.ToString() + "\r\n" + sqlstr);
                }

                conn.Close();
                conn.Dispose();

                return table;
            }
        }


        /// <summary>
        /// Same flow as the plain overload, but the values in pc are bound to the select command,
        /// so parameter names in sqlstr must match those in pc.
        /// </summary>
        public static DataTable dtable(string sqlstr, MySql.Data.MySqlClient.MySqlParameter[] pc)
        {
            if (MySystemLib.SystemPublicFuction.check() == false)
            {
                return new DataTable();
            }

            using (MySql.Data.MySqlClient.MySqlConnection conn = new MySql.Data.MySqlClient.MySqlConnection(connstr))
            {
                conn.Open();

                DataTable table = new DataTable();
                try
                {
                    using (MySql.Data.MySqlClient.MySqlDataAdapter adapter = new MySql.Data.MySqlClient.MySqlDataAdapter())
                    {
                        adapter.SelectCommand = new MySql.Data.MySqlClient.MySqlCommand();
                        adapter.SelectCommand.Connection = conn;
                        adapter.SelectCommand.CommandText = sqlstr;
                        adapter.SelectCommand.CommandType = CommandType.Text;
                        adapter.SelectCommand.Parameters.AddRange(pc);

                        adapter.Fill(table);
                        // Detaches the caller's parameter objects from this command; this only
                        // runs when Fill succeeded, since an exception jumps past it.
                        adapter.SelectCommand.Parameters.Clear();
                    }

                }
                catch (Exception ex)
                {
				    function.WriteLog(System.DateTime.Now.ToString()  + " 函数：dtable(返回记录集(DataTable))   " + ex.ToString() + "\r\n" + sqlstr);
                }

                conn.Close();
                conn.Dispose();

                return table;
            }
        }



        /// <summary>
        /// Executes a statement that returns no rows; here the try also covers Open, so connection
        /// failures are logged too.
        /// </summary>
        public static void op(string sqlstr)
        {
            // Returns without executing anything, and the caller cannot tell this apart from
            // success.
            if (MySystemLib.SystemPublicFuction.check() == false)
            {
                return;
            }

            try
            {
                using (MySql.Data.MySqlClient.MySqlConnection conn = new MySql.Data.MySqlClient.MySqlConnection(connstr))
                {
                    conn.Open();

                    using (MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(sqlstr, conn))
                    {
                        cmd.ExecuteNonQuery();
                    }



                    conn.Close();
                    conn.Dispose();
                }
            }
            catch (Exception ex)
            {
				function.WriteLog(System.DateTime.Now.ToString()  + " 函数：op(返回记录集)   " + ex.ToString() + "\r\n" + sqlstr);
				// Rethrows with the original stack trace after logging, so callers still see the
				// failure.
				throw;
            }
        }

        /// <summary>
        /// Parameterized counterpart of the plain op; placeholders in sqlstr are filled from pc.
        /// </summary>
        public static void op(string sqlstr, MySql.Data.MySqlClient.MySqlParameter[] pc)
        {
            if (MySystemLib.SystemPublicFuction.check() == false)
            {
                return;
            }

            try
            {
                using (MySql.Data.MySqlClient.MySqlConnection conn = new MySql.Data.MySqlClient.MySqlConnection(connstr))
                {
                    conn.Open();

                    using (MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandText = sqlstr;
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.AddRange(pc);
                        cmd.ExecuteNonQuery();
                        // Reached only when ExecuteNonQuery succeeded.
                        cmd.Parameters.Clear();
                    }

                    conn.Close();
                    conn.Dispose();
                }
            }
            catch (Exception ex)
            {
				function.WriteLog(System.DateTime.Now.ToString() + " 函数：op(返回记录集)   " + ex.ToString() + "\r\n" + sqlstr);
				throw;
            }
        }
	}
}
