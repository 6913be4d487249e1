/*
 * Runs ODBC commands and returns a row count, a scalar, a forward-only reader, a DataSet or a
 * DataTable. The overloads in each family differ only in where the connection comes from: the
 * static ConnectionStringLocalTransaction, an explicit connection string, a caller's connection,
 * or a transaction. Every execute path builds a fresh OdbcCommand and passes it to PrepareCommand,
 * which opens the connection if needed and attaches the text, type, transaction and parameters.
 * Most paths then clear the command's parameters after running it. A synchronized Hashtable stores
 * parameter arrays under string keys and hands back clones of them.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Collections;

namespace TORVITRO
{/// <summary>
    /// 连接数据库
    /// use (conn.Open)
    /// </summary>
    /// <returns></returns>
    abstract class SqlHelper
    {
        #region OpenConnection
        /// <summary>
        /// 测试数据库连接
        /// </summary>
        /// <returns></returns>
        public static bool OpenConnection()
        {
            // The try covers both constructing and opening the connection, so any failure in
            // either step becomes false. On success the using block closes the connection again.
            try
            {
                // ConnectionStringLocalTransaction receives ConnectionString's value only when the
                // class is initialised. Assigning ConnectionString later does not change it, so
                // callers must set ConnectionStringLocalTransaction itself.
                using (OdbcConnection conn = new OdbcConnection(ConnectionStringLocalTransaction))
                {
                    conn.Open();
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 测试数据库连接
        /// </summary>
        /// <param name="ConnectionStr"></param>
        /// <returns></returns>
        public static bool OpenConnection(string ConnectionStr)
        {
            // Only Open sits inside the try in this overload. Returning false from inside the
            // using block still disposes the connection.
            using (OdbcConnection conn = new OdbcConnection(ConnectionStr))
            {
                try
                {
                    conn.Open();
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
        #region ExecuteNonQuery2
        /// <summary>
        /// 执行非查询数据操作(增.删,改)
        /// 
        /// </summary>
        /// <param name="cmdType"></param>
        /// <param name="cmdText"></param>
        /// <returns></returns>
        public static int ExecuteNonQuery(CommandType cmdType, string cmdText)
        {
            OdbcCommand cmd = new OdbcCommand();

            // The using block closes the connection once the count has been read and returned, so
            // no connection outlives the call.
            using (OdbcConnection conn = new OdbcConnection(ConnectionStringLocalTransaction))
            {
                SqlHelper.PrepareCommand(cmd, conn, null, cmdType, cmdText);
               
                // The result is the row count reported by the driver for the statement.
                int val = cmd.ExecuteNonQuery();
                // Clearing detaches the parameter objects from this command, so the same objects
                // can be added to another command's collection later. An OdbcParameter can belong
                // to only one collection at a time.
                cmd.Parameters.Clear();
                return val;

            }
        }

        /// <summary>
        /// 执行非查询数据操作(增.删,改)
        /// 
        /// </summary>
        /// <param name="cmdType"></param>
        /// <param name="cmdText"></param>
        /// <param name="commandParameters"></param>
        /// <returns></returns>
        public static int ExecuteNonQuery(CommandType cmdType, string cmdText, params OdbcParameter[] commandParameters)
        {
            OdbcCommand cmd = new OdbcCommand();
            using (OdbcConnection conn = new OdbcConnection(ConnectionStringLocalTransaction))
            {
                // Parameters are bound in array order, so their order must match the positions of
                // the placeholders in cmdText.
                PrepareCommand(cmd, conn, null, cmdType, cmdText, commandParameters);
                int val = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                return val;
            }
        }

        /// <summary>
        /// 执行非查询数据操作(增.删,改)
        /// 
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="cmdType"></param>
        /// <param name="cmdText"></param>
        /// <param name="commandParameters"></param>
        /// <returns></returns>
        public static int ExecuteNonQuery(string connectionString, CommandType cmdType, string cmdText, params OdbcParameter[] commandParameters)
        {
            OdbcCommand cmd = new OdbcCommand();
            using (OdbcConnection conn = new OdbcConnection(connectionString))
            {
                //注意cmd原始的连接对象////新的连接对象conn

                PrepareCommand(cmd, conn, null, cmdType, cmdText, commandParameters);
                int val = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                return val;

            }
        }

        /// <summary>
        /// 执行非查询数据操作(增.删,改)
        /// 
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="cmdType"></param>
        /// <param name="cmdText"></param>
        /// <param name="commandParameters"></param>
        /// <returns></returns>
        public static int ExecuteNonQuery(OdbcConnection connection, CommandType cmdType, string cmdText, params OdbcParameter[] commandParameters)
        {
            // The caller owns this connection. PrepareCommand opens it if it is closed, and this
            // method leaves it open afterwards.
            OdbcCommand cmd = new OdbcCommand();
            PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
            int val = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();

            return val;

        }

        /// <summary>
        /// 执行非查询数据操作(增.删,改)
        /// 
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="cmdType"></param>
        /// <param name="cmdText"></param>
        /// <param name="commandParameters"></param>
        /// <returns></returns>
        public static int ExecuteNonQuery(OdbcTransaction trans, CommandType cmdType, string cmdText, params OdbcParameter[] commandParameters)
        {
            OdbcCommand cmd = new OdbcCommand();
            // The command runs on the transaction's own connection and is enlisted in it.
            // Committing or rolling back stays with the caller.
            PrepareCommand(cmd, trans.Connection, trans, cmdType, cmdText, commandParameters);
            int val = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            return val;
        }


        #endregion
        #region ExecuteReader2
        /// <summary>
        /// 返回数据阅读器
        /// 
        /// </summary>
        /// <param name="cmdType"></param>
        /// <param name="cmdText"></param>
        /// <returns></returns>
        public static OdbcDataReader ExecuteReader(CommandType cmdType, string cmdText)
        {
            OdbcCommand cmd = new OdbcCommand();
            // This connection is deliberately not wrapped in using, because the returned reader
            // must keep it open until the reader is read.
            OdbcConnection conn = new OdbcConnection(ConnectionStringLocalTransaction);

            try
            {

                SqlHelper.PrepareCommand(cmd, conn, null, cmdType, cmdText);
                // With CloseConnection, closing or disposing the reader also closes the
                // connection, so the caller must close the reader to release it.
                OdbcDataReader rdr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                cmd.Parameters.Clear();
                return rdr;

            }
            catch
            {
                // Reached only if preparing or executing fails before a reader exists. The
                // connection is closed and the original exception is rethrown unchanged.
                conn.Close();
                throw;
            }
        }

        /// <summary>
        /// 返回数据阅读器
        /// 
        /// </summary>
        /// <param name="cmdType"></param>
        /// <param name="cmdText"></param>
        /// <param name="commandParameters"></param>
        /// <returns></returns>
        public static OdbcDataReader ExecuteReader(CommandType cmdType, string cmdText, params OdbcParameter[] commandParameters)
        {
            OdbcCommand cmd = new OdbcCommand();
            // The parameter overload follows the same ownership rule: the connection's lifetime
            // passes to the returned reader.
            OdbcConnection conn = new OdbcConnection(ConnectionStringLocalTransaction);
            try
            {
                PrepareCommand(cmd, conn, null, cmdType, cmdText, commandParameters);
                OdbcDataReader rdr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                cmd.Parameters.Clear();
                return rdr;

            }
            catch
            {
                conn.Close();
                throw;
            }
        }

        /// <summary>
        /// 返回数据阅读器
        /// 
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="cmdType"></param>
        /// <param name="cmdText"></param>
        /// <param name="commandParameters"></param>
        /// <returns></returns>
        public static OdbcDataReader ExecuteReader(string connectionString, CommandType cmdType, string cmdText, params OdbcParameter[] commandParameters)
        {
            OdbcCommand cmd = new OdbcCommand();
            OdbcConnection conn = new OdbcConnection(connectionString);
            try
            {
                PrepareCommand(cmd, conn, null, cmdType, cmdText, commandParameters);
                OdbcDataReader rdr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                cmd.Parameters.Clear();
                return rdr;

            }
            catch
            {
                conn.Close();
                throw;
            }
        }
        #endregion
        #region ExecuteScalar2
        /// <summary>
        /// 数据查询.返回第一行第一列
        /// 
        /// </summary>
        /// <param name="cmdType"></param>
        /// <param name="cmdText"></param>
        /// <returns></returns>
        public static object ExecuteScalar(CommandType cmdType, string cmdText)
        {
            OdbcCommand cmd = new OdbcCommand();
            using (OdbcConnection conn = new OdbcConnection(ConnectionStringLocalTransaction))
            {
                SqlHelper.PrepareCommand(cmd, conn, null, cmdType, cmdText);
                // Yields the first column of the first row. With no rows, ExecuteScalar returns
                // null rather than throwing.
                object val = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
                return val;
            }
        }

        /// <summary>
        /// 数据查询.返回第一行第一列
        /// 
        /// </summary>
        /// <param name="cmdType"></param>
        /// <param name="cmdText"></param>
        /// <param name="commandParameters"></param>
        /// <returns></returns>
        public static object ExecuteScalar(CommandType cmdType, string cmdText, params OdbcParameter[] commandParameters)
        {
            OdbcCommand cmd = new OdbcCommand();
            using (OdbcConnection conn = new OdbcConnection(ConnectionStringLocalTransaction))
            {

                SqlHelper.PrepareCommand(cmd, conn, null, cmdType, cmdText, commandParameters);
                object val = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
                return val;
            }
        }

        /// <summary>
        /// 数据查询.返回第一行第一列
        /// 
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="cmdType"></param>
        /// <param name="cmdText"></param>
        /// <param name="commandParameters"></param>
        /// <returns></returns>
        public static object ExecuteScalar(string connectionString, CommandType cmdType, string cmdText, params OdbcParameter[] commandParameters)
        {
            OdbcCommand cmd = new OdbcCommand();
            using (OdbcConnection conn = new OdbcConnection(connectionString))
            {
                PrepareCommand(cmd, conn, null, cmdType, cmdText, commandParameters);
                object val = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
                return val;
            }
        }

        /// <summary>
        /// 数据查询.返回第一行第一列
        /// 
        /// </summary>
        /// <param name="cmdType"></param>
        /// <param name="cmdText"></param>
        /// <returns></returns>

        public static object ExecuteScalar(OdbcConnection connection, CommandType cmdType, string cmdText, params OdbcParameter[] commandParameters)
        {
            OdbcCommand cmd = new OdbcCommand();
            // The caller's connection is opened if needed and left open after the scalar is read.
            PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
            object val = cmd.ExecuteScalar();
            cmd.Parameters.Clear();
            return val;
        }
        #endregion
        #region ExecuteDataSet
        /// <summary>
        /// Fill adds one DataTable to the DataSet for each result set the command returns.
        /// </summary>
        public static DataSet ExecuteDataSet(CommandType cmdType, string cmdText)
        {
            DataSet ds = new DataSet();
            OdbcCommand cmd = new OdbcCommand();
            using (OdbcConnection conn = new OdbcConnection(ConnectionStringLocalTransaction))
            {

                PrepareCommand(cmd, conn, null, cmdType, cmdText);
                //将SQL和DataSet结合

                OdbcDataAdapter adp = new OdbcDataAdapter();//以命令填充数据集对象
                adp.SelectCommand = cmd;
                // The connection is already open here, so Fill leaves it open, and the surrounding
                // using block closes it. No parameters were added on this path, so none are
                // cleared.
                adp.Fill(ds);
            }
             return ds;
        }

     
        public static DataSet ExecuteDataSet(CommandType cmdType, string cmdText, params OdbcParameter[] commandParameters)
        {
            DataSet ds = new DataSet();
            OdbcCommand cmd = new OdbcCommand();
            using (OdbcConnection conn = new OdbcConnection(ConnectionStringLocalTransaction))
            {
                PrepareCommand(cmd, conn, null, cmdType, cmdText, commandParameters);
                OdbcDataAdapter adp = new OdbcDataAdapter();//以命令填充数据集对象
                adp.SelectCommand = cmd;
                adp.Fill(ds);
                cmd.Parameters.Clear();
            }
            return ds;
        }

        public static DataSet ExecuteDataSet(string connectionString, CommandType cmdType, string cmdText, params OdbcParameter[] commandParameters)
        {
            DataSet ds = new DataSet();
            OdbcCommand cmd = new OdbcCommand();
            using (OdbcConnection conn = new OdbcConnection(connectionString))
            {
                PrepareCommand(cmd, conn, null, cmdType, cmdText, commandParameters);
                OdbcDataAdapter adp = new OdbcDataAdapter();//以命令填充数据集对象
                adp.SelectCommand = cmd;
                adp.Fill(ds);
                cmd.Parameters.Clear();
            }
            return ds;
        }


        /// <summary>
        /// Works on the caller's connection, opening it if closed and leaving it open after the
        /// fill.
        /// </summary>
        public static DataSet ExecuteDataSet(OdbcConnection connection, CommandType cmdType, string cmdText, params OdbcParameter[] commandParameters)
        {
            DataSet ds = new DataSet();
            OdbcCommand cmd = new OdbcCommand();
            PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
            OdbcDataAdapter adp = new OdbcDataAdapter();//以命令填充数据集对象
            adp.SelectCommand = cmd;
            adp.Fill(ds);
            cmd.Parameters.Clear();
            return ds;
        }
        #endregion 
        #region ExecuteDataTable
        /// <summary>
        /// Fill puts only the first result set into this single table.
        /// </summary>
        public static DataTable ExecuteDataTable(CommandType cmdType, string cmdText)
        {
            DataTable ds = new DataTable();
            OdbcCommand cmd = new OdbcCommand();
            using (OdbcConnection conn = new OdbcConnection(ConnectionStringLocalTransaction))
            {
                //将SQL和DataSet结合
                PrepareCommand(cmd, conn, null, cmdType, cmdText);
                OdbcDataAdapter adp = new OdbcDataAdapter();//以命令填充数据集对象
                adp.SelectCommand = cmd;
                // For a SELECT that matches nothing, the table gets its columns but no rows.
                adp.Fill(ds);
            }
            return ds;
        }

     
        public static DataTable ExecuteDataTable(CommandType cmdType, string cmdText, params OdbcParameter[] commandParameters)
        {
            DataTable ds = new DataTable();
            OdbcCommand cmd = new OdbcCommand();
            using (OdbcConnection conn = new OdbcConnection(ConnectionStringLocalTransaction))
            {

                PrepareCommand(cmd, conn, null, cmdType, cmdText, commandParameters);
                OdbcDataAdapter adp = new OdbcDataAdapter();//以命令填充数据集对象
                adp.SelectCommand = cmd;
                adp.Fill(ds);
                cmd.Parameters.Clear();
            }
            return ds;
        }

        public static DataTable ExecuteDataTable(string connectionString, CommandType cmdType, string cmdText, params OdbcParameter[] commandParameters)
        {
            DataTable ds = new DataTable();
            OdbcCommand cmd = new OdbcCommand();
            using (OdbcConnection conn = new OdbcConnection(connectionString))
            {
                PrepareCommand(cmd, conn, null, cmdType, cmdText, commandParameters);
                OdbcDataAdapter adp = new OdbcDataAdapter();//以命令填充数据集对象
                adp.SelectCommand = cmd;
                adp.Fill(ds);
                cmd.Parameters.Clear();
            }
            return ds;
        }
        #endregion
        /// <summary>
        /// 执行前预处理
        /// 
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="conn"></param>
        /// <param name="trans"></param>
        /// <param name="cmdType"></param>
        /// <param name="cmdText"></param>
        /// <param name="cmdParms"></param>
        private static void PrepareCommand(OdbcCommand cmd, OdbcConnection conn, OdbcTransaction trans, CommandType cmdType, string cmdText, OdbcParameter[] cmdParms)
        {
            // The connection is opened only when it is not already open, so a caller's open
            // connection or a transaction's connection is reused as it is.
            if (conn.State != ConnectionState.Open)
                conn.Open();
            cmd.Connection = conn;
            cmd.CommandText = cmdText;
            // A null transaction leaves cmd.Transaction untouched, and the command runs outside
            // any transaction.
            if (trans != null)
                cmd.Transaction = trans;
            cmd.CommandType = cmdType;//直接用调用参数 
            // A null array adds nothing. Otherwise each parameter is added in array order, because
            // the ODBC provider binds parameters by position to ? placeholders rather than by
            // name.
            if (cmdParms != null)
            {
                foreach (OdbcParameter parm in cmdParms)
                    cmd.Parameters.Add(parm);
            }
        }

        /// <summary>
        /// 执行前预处理
        /// 
        /// </summary>

        /// <param name="cmd"></param>
        /// <param name="conn"></param>
        /// <param name="trans"></param>
        /// <param name="cmdType"></param>
        /// <param name="cmdText"></param>
        private static void PrepareCommand(OdbcCommand cmd, OdbcConnection conn, OdbcTransaction trans, CommandType cmdType, string cmdText)
        {
            // This overload is identical except that it attaches no parameters. Callers without a
            // parameter array use it.
            if (conn.State != ConnectionState.Open)
                conn.Open();
            cmd.Connection = conn;
            cmd.CommandText = cmdText;
            if (trans != null)
                cmd.Transaction = trans;
            cmd.CommandType = cmdType;//直接用调用参数 
        }

        #region 存储过程操作

        /// <summary>
        /// 获得储存过程的缓存参数
        /// </summary>
        /// <param name="cacheKey">参数缓存键值 </param>
        /// <returns></returns>
        public static OdbcParameter[] GetCachedParameters(string cacheKey)
        {
            // The Hashtable indexer returns null for a key that was never cached, so the cast
            // yields null and the method returns null.
            OdbcParameter[] cachedParms = (OdbcParameter[])parmCache[cacheKey];


            if (cachedParms == null)
                return null;

            // Each cached parameter is cloned, so callers can set values on their copies without
            // changing the stored template. Two callers holding the same key therefore never share
            // objects.
            OdbcParameter[] clonedParms = new OdbcParameter[cachedParms.Length];

            for (int i = 0, j = cachedParms.Length; i < j; i++)
                clonedParms[i] = (OdbcParameter)((ICloneable)cachedParms[i]).Clone();

            return clonedParms;
        }

        public static void CacheParameters(string cacheKey, params OdbcParameter[] commandParameters)
        {
            // Stores the caller's array itself, not copies, and replaces any array already held
            // under this key. Later changes to those objects show up in every clone made
            // afterwards.
            parmCache[cacheKey] = commandParameters;
        }

        #endregion

        #region 属性

        /// <summary>
        /// 设置
        /// </summary>
        public static string ConnectionString = "";
        /// <summary>
        /// Local
        /// </summary>
        public static string ConnectionStringLocalTransaction = ConnectionString;

        /// <summary>
        /// 参数高速缓存
        /// Hashtable结构 ： 存储使用频率较高的参数。
        /// 根据参数的不同，将参数转成Hash值，从而通过匹配此值，进行参数的查询.
        /// </summary>
        private static Hashtable parmCache = Hashtable.Synchronized(new Hashtable());
        #endregion
    }
}
