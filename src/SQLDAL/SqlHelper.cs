/*
 * Runs a command through the ADO.NET provider factory named by the Connection connection string
 * and fills a DataTable; the shorter overload forwards with no row cap. Only the name and value of
 * each SqlParameter are copied into a provider parameter, so settings such as type or direction
 * are not passed on.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace ZoomLa.SQLDAL
{
    /// <summary>
    /// 数据库访问，连接串与数据提供程序取自web.config中的Connection
    /// </summary>
    public class SqlHelper
    {
        /// <summary>
        /// 执行查询，返回结果表
        /// </summary>
        public static DataTable ExecuteTable(CommandType cmdType, string cmdText, params SqlParameter[] cmdParms)
        {
            return ExecuteTable(0, cmdType, cmdText, cmdParms);
        }
        /// <summary>
        /// 执行查询，最多返回maxRecords行(0为不限)
        /// </summary>
        public static DataTable ExecuteTable(int maxRecords, CommandType cmdType, string cmdText, params SqlParameter[] cmdParms)
        {
            ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings["Connection"];
            // If the Connection entry is missing, setting is null and this line throws
            // NullReferenceException.
            DbProviderFactory factory = DbProviderFactories.GetFactory(setting.ProviderName);
            using (DbConnection conn = factory.CreateConnection())
            using (DbCommand cmd = conn.CreateCommand())
            using (DbDataAdapter adapter = factory.CreateDataAdapter())
            {
                conn.ConnectionString = setting.ConnectionString;
                cmd.CommandType = cmdType;
                cmd.CommandText = cmdText;
                foreach (SqlParameter parm in cmdParms)
                {
                    DbParameter p = cmd.CreateParameter();
                    p.ParameterName = parm.ParameterName;
                    p.Value = parm.Value;
                    cmd.Parameters.Add(p);
                }
                adapter.SelectCommand = cmd;
                DataTable dt = new DataTable();
                // Fill opens and closes the connection itself. Starting at record 0, a maxRecords
                // of 0 loads every row, while 10 keeps only the first 10.
                adapter.Fill(0, maxRecords, dt);
                return dt;
            }
        }
    }
}
