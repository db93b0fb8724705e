/*
 * Static helpers for SQL Server. The connection string is read once, from the "SqlServer" entry in
 * config. Each call opens its own connection from getConn, runs one command, batch or list of
 * statements, and closes it, so calls share no connection. The query helpers return a DataSet, a
 * DataTable or a scalar, and NoneQuery returns an affected-row count. ExecuteTrasaction and
 * ExecTran commit only when their work succeeds. Overloads that take a SqlParameter[] bind it to
 * the command, and the others run the SQL text as passed.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Configuration;
using System.Data;

namespace Handler_RENTELIO
{
    class SqlHelper
    {
        /// <summary>
        /// This runs in the static initializer, so without a "SqlServer" entry every SqlHelper
        /// member throws a TypeInitializationException.
        /// </summary>
        public  static readonly string connection = ConfigurationManager.ConnectionStrings["SqlServer"].ConnectionString;
        public static SqlConnection getConn()
        {
            // The connection is returned unopened; the caller must open and dispose it.
            return new SqlConnection(connection);
        }
        public static DataSet GetDataSet(string sql)
        {
            SqlConnection conn = null;
            try
            {
                conn = getConn();
                conn.Open();
                SqlCommand cmd = new SqlCommand(sql,conn);
                SqlDataAdapter da=new SqlDataAdapter (cmd);
                DataSet ds=new DataSet ();
                // Fill adds one table per result set, so a batch of two SELECTs yields
                // ds.Tables[0] and ds.Tables[1].
                da.Fill(ds);
                return ds;
            }
            catch (Exception ex)
            {
 
                throw ex;
            }
            finally
            {
                try
                {
                    // Closing in finally releases the connection even when Fill throws; the empty
                    // catch swallows any error from Close itself.
                    conn.Close();
                }
                catch{}
            }
        }
        public static object Scalar(string sql)
        {
            using (SqlConnection conn = getConn())
            {
                try
                {
                    SqlCommand cmd = new SqlCommand(sql, conn);
                    conn.Open();
                   // ExecuteScalar returns the first column of the first row, null when there are
                   // no rows, and DBNull.Value when that cell is NULL.
                   return cmd.ExecuteScalar();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        public static object Scalar(string sql,SqlParameter[] paras)
        {
            using (SqlConnection conn = getConn())
            {
                try
                {
                    SqlCommand cmd = new SqlCommand(sql, conn);
                    conn.Open();
                    // A null array runs the SQL with no parameters bound.
                    if (paras != null)
                    {
                        cmd.Parameters.AddRange(paras);
                    }
                    return cmd.ExecuteScalar();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        public static int NoneQuery(string sql)
        {
            using (SqlConnection conn = getConn())
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                   // This is the affected-row count; statements other than INSERT, UPDATE or
                   // DELETE return -1.
                   return  cmd.ExecuteNonQuery();
                }
            }
            
        }
        public static int NoneQuery(string sql, SqlParameter[] paras)
        {
            using (SqlConnection conn = getConn())
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.AddRange(paras);
                    return cmd.ExecuteNonQuery();
                }
            }
        }
        public static DataTable GetDateTable(string sql)
        {
            using (SqlConnection conn = getConn())
            {
                DataTable dt=new DataTable ();
                try{
                    // The adapter opens and closes the closed connection itself, so no Open call
                    // is needed.
                    SqlDataAdapter sda=new SqlDataAdapter (sql,conn);
                    sda.Fill(dt);
                }
                catch(Exception ex){
                    throw ex;
                }
                return dt;
            }
           
        }
        public static DataTable GetDateTable(string sql,SqlParameter[] paras)
        {
            using (SqlConnection conn = getConn())
            {
                DataTable dt = new DataTable();
                try
                {
                    SqlCommand cmd = new SqlCommand(sql, conn);
                    // The parameters stay owned by this command, so passing the same SqlParameter
                    // instances to another command throws ArgumentException.
                    cmd.Parameters.AddRange(paras);
                    SqlDataAdapter sda = new SqlDataAdapter(cmd);
                    sda.Fill(dt);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                return dt;
            }
        }
        /// <summary>
        /// 事务
        /// </summary>
        public static bool ExecuteTrasaction(string sqlStr, SqlParameter[] paras)
        {
            SqlConnection conn = null;
            
            bool result = true;
            SqlTransaction trans = null;
            try
            {
                conn = getConn();
                conn.Open();
                trans = conn.BeginTransaction();
                SqlCommand cmd = new SqlCommand(sqlStr, conn, trans);
                cmd.Parameters.AddRange(paras);
                int num = cmd.ExecuteNonQuery();
                // The commit needs at least one affected row; an UPDATE that matches nothing is
                // rolled back and the method returns false.
                if (num > 0)
                {
                    trans.Commit();
                    result = true;
                }
                else
                {
                    trans.Rollback();
                    result = false;
                }
            }
            catch (Exception ex)
            {
                // trans is still null when getConn, Open or BeginTransaction failed, and there is
                // nothing to roll back.
                if (trans != null)
                {
                    trans.Rollback();
                }
                result = false;
                // The exception is rethrown after rollback, so a false return only ever means zero
                // rows were affected.
                throw ex;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
            return result;
        }

       

        /// <summary>
        /// 一个连接，事务执行多条语句
        /// </summary>
        public static void ExecTran(List<string> Sqlstr)
        {
            SqlConnection conn = null;
            SqlTransaction trans = null;
            try
            {
                conn = getConn();
                conn.Open();
                trans = conn.BeginTransaction();
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = trans;
                // The statements run in list order inside one transaction. The first failure skips
                // the rest and rolls back all earlier ones. An empty list commits an empty
                // transaction.
                for (int i = 0; i < Sqlstr.Count; i++)
                {
                    cmd.CommandText = Sqlstr[i];
                    cmd.ExecuteNonQuery();
                }
                trans.Commit();
            }
            catch (Exception ex)
            {
                if (trans != null)
                {
                    trans.Rollback();
                }
                throw ex;
            }
            finally
            {

                try
                {
                    conn.Close();
                    // The empty catch also absorbs the NullReferenceException raised when the
                    // connection or transaction was never created.
                    trans.Dispose();
                }
                catch { }
            }
        }
    }
}
