/*
 * Static ADO.NET helpers that run raw SQL text against SQL Server and return a DataSet, DataTable,
 * scalar value, affected-row count or a transaction success flag. Every method opens its own
 * SqlConnection for the call and closes or disposes it before returning. Calls share no state
 * apart from the two connection strings, which are read once from configuration. Most methods use
 * the "SqlConnection" entry through getConn; only the GetDataSet overload that takes a bool uses
 * the "SqlServer" entry. The parameterised overloads add the caller's SqlParameter array to the
 * command exactly as given.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace Handler_YH
{
    public class DBHelper
    {
        /// <summary>
        /// 连接字符串
        /// </summary>
        public static readonly string connection = System.Configuration.ConfigurationManager.ConnectionStrings["SqlConnection"].ConnectionString;
        /// <summary>
        /// Second connection string, read only by the GetDataSet overload that takes a bool. Both
        /// static fields are read when the class is first used, so a missing configuration entry
        /// surfaces as a TypeInitializationException on first access.
        /// </summary>
        public static readonly string connection1 = System.Configuration.ConfigurationManager.ConnectionStrings["SqlServer"].ConnectionString;

        /// <summary>
        /// SqlConnection实例化
        /// </summary>
        /// <returns></returns>
        public static SqlConnection getConn()
        {
            // Returns a new connection that has not been opened; the caller opens it and must
            // close or dispose it.
            return new SqlConnection(connection);
        }

        #region  GetDateSet,查询
        /// <summary>
        /// GetDateSet,查询
        /// </summary>
        /// <param name="sql">Sql语句查询</param>
        /// /// <returns> 可离线数据流 </returns>
        public static DataSet GetDataSet(string sql)
        {
            // Declared outside the try so that the finally block can reach it.
            SqlConnection mycon = null;

            try
            {
                mycon = getConn();
                mycon.Open();

                SqlCommand mysqlComm = new SqlCommand(sql, mycon);
                SqlDataAdapter ad = new SqlDataAdapter(mysqlComm);
                DataSet dset = new DataSet();
                // Fill adds one DataTable for each result set the SQL returns, so a batch of two
                // SELECTs gives a DataSet with two tables.
                ad.Fill(dset);

                // The DataSet stays usable after finally closes the connection, because Fill has
                // already copied every row into memory.
                return dset;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The inner try keeps a failing Close from replacing the exception being rethrown.
                // This includes a null mycon when getConn or Open threw first.
                try
                { mycon.Close(); }
                catch { }
            }
        }

        /// <summary>
        /// GetDateSet,查询
        /// </summary>
        /// <param name="sql">Sql语句查询</param>
        /// <param name="istrue"></param>
        /// <returns>可离线数据流 </returns>
        public static DataSet GetDataSet(string sql, bool istrue)
        {
            SqlConnection mycon = null;

            try
            {
                // Same flow as the one-argument overload, but it connects with the SqlServer
                // connection string.
                mycon = new SqlConnection(connection1);
                mycon.Open();

                SqlCommand mysqlComm = new SqlCommand(sql, mycon);
                SqlDataAdapter ad = new SqlDataAdapter(mysqlComm);
                DataSet dset = new DataSet();
                ad.Fill(dset);

                return dset;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                try
                { mycon.Close(); }
                catch { }
            }
        }
        #endregion

        #region Scalar单值方法
        /// <summary>
        /// Scalar单值方法
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static Object Scalar(string sql)
        {
            // The using block disposes the connection on every exit path, including the rethrow.
            using (SqlConnection mycon = getConn())
            {
                SqlCommand comm;

                try
                {
                    comm = new SqlCommand(sql, mycon);
                    mycon.Open();
                    // ExecuteScalar returns the first column of the first row. It returns null
                    // when there are no rows and DBNull.Value for a SQL NULL, so callers have to
                    // handle both.
                    Object o = comm.ExecuteScalar();
                    return o;
                }
                catch (Exception ex)
                {

                    throw ex;
                }
            }
        }

        /// <summary>
        /// Scalar单值方法（带参数）
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="paras"></param>
        /// <returns></returns>
        public static Object Scalar(string sql, SqlParameter[] paras)
        {
            using (SqlConnection mycon = getConn())
            {
                SqlCommand comm;

                try
                {
                    comm = new SqlCommand(sql, mycon);
                    mycon.Open();
                    // With a null array the command runs without parameters.
                    if (paras != null)
                    {
                        comm.Parameters.AddRange(paras);
                    }
                    Object o = comm.ExecuteScalar();
                    return o;
                }
                catch (Exception ex)
                {

                    throw ex;
                }
            }
        }
        #endregion

        #region 增、删、改语句执行此方法

        /// <summary>
        /// 增、删、改语句执行此方法
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static int NoneQuery(string sql)
        {
            using (SqlConnection mycon = getConn())
            {
                mycon.Open();
                using (SqlCommand comm = new SqlCommand(sql, mycon))
                {
                    // Returns the rows affected by INSERT, UPDATE or DELETE; other statement kinds
                    // give -1.
                    return comm.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// 增、删、改语句执行此方法（带参）
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="paras"></param>
        /// <returns></returns>
        public static int NoneQuery(string sql, SqlParameter[] paras)
        {
            using (SqlConnection mycon = getConn())
            {
                mycon.Open();
                using (SqlCommand comm = new SqlCommand(sql, mycon))
                {
                    // A SqlParameter can belong to only one command's collection, so passing the
                    // same array to a second command without clearing the first throws
                    // ArgumentException.
                    comm.Parameters.AddRange(paras);
                    return comm.ExecuteNonQuery();
                }
            }
        }

        #endregion

        #region 查询方法
        /// <summary>
        /// 查询方法
        /// </summary>
        /// <param name="sql">Sql语句</param>
        /// <returns>返回DataTable基于已建立模型的结果集</returns>
        public static DataTable GetDateTable(string sql)
        {
            using (SqlConnection mycon = getConn())
            {
                DataTable dt = new DataTable();

                try
                {
                    // The connection is never opened here: Fill opens a closed connection itself
                    // and closes it again when it finishes.
                    SqlDataAdapter ap = new SqlDataAdapter(sql, mycon);
                    ap.Fill(dt);

                }
                catch (Exception ex)
                {

                    throw ex;
                }
                // When the query returns no rows, dt is empty but still has the result's columns.
                return dt;
            }

        }

        /// <summary>
        /// 查询方法(有参数)
        /// </summary>
        /// <param name="sql">Sql语句</param>
        /// <returns>返回DataTable基于已建立模型的结果集</returns>
        public static DataTable GetDateTable(string sql, SqlParameter[] paras)
        {
            using (SqlConnection mycon = getConn())
            {
                DataTable dt = new DataTable();

                try
                {
                    SqlCommand comm = new SqlCommand(sql, mycon);
                    comm.Parameters.AddRange(paras);
                    SqlDataAdapter ap = new SqlDataAdapter(comm);
                    ap.Fill(dt);
                }
                catch (Exception ex)
                {

                    throw ex;
                }
                return dt;
            }

        }
        #endregion

        #region  带参数事务执行方法
        /// <summary>
        /// 带参数事务执行方法
        /// </summary>
        /// <param name="sqlStr"></param>
        /// <param name="paras"></param>
        /// <returns></returns>
        public static bool ExecuteTrasaction(string sqlStr, SqlParameter[] paras)
        {
            SqlConnection mycon = null;
            // Every path reassigns b, so its initial true never reaches the return.
            bool b = true;
            SqlTransaction myTrans = null;
            try
            {
                mycon = getConn();
                mycon.Open();
                // The command has to be given this transaction; SqlCommand refuses to run on a
                // connection that has a pending local transaction unless it is enlisted.
                myTrans = mycon.BeginTransaction();
                SqlCommand comm = new SqlCommand(sqlStr, mycon, myTrans);
                comm.Parameters.AddRange(paras);
                int num = comm.ExecuteNonQuery();
                // The transaction commits only when at least one row was affected. An UPDATE that
                // matches nothing returns 0, and a batch under SET NOCOUNT ON returns -1; both are
                // rolled back and give false.
                if (num > 0)
                {
                    myTrans.Commit();
                    b = true;
                }
                else
                {
                    myTrans.Rollback();
                    b = false;
                }
            }
            catch
            {
                // Exceptions do not propagate; they become a false result. myTrans is still null
                // when the failure happened before BeginTransaction.
                if (myTrans != null)
                    myTrans.Rollback();
                b = false;
            }
            finally
            {
                // mycon is null only when getConn threw.
                if (mycon != null)
                    mycon.Close();
            }
            return b;
        }
        #endregion
    }
}
