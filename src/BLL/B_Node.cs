/*
 * Wraps two ZL_Node queries around SqlHelper: a parameterized lookup of one parent's children, and
 * a select whose fields, condition and ordering are all written by the caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using ZoomLa.SQLDAL;

namespace ZoomLa.BLL
{
    /// <summary>
    /// 节点
    /// </summary>
    public class B_Node
    {
        /// <summary>
        /// 获取节点的子节点
        /// </summary>
        public DataTable GetNodes(int ParentID)
        {
            return SqlHelper.ExecuteTable(CommandType.Text, "select * from ZL_Node where ParentID=@ParentID", new SqlParameter("@ParentID", ParentID));
        }
        /// <summary>
        /// 按条件查询节点的指定字段，order为空时不排序
        /// </summary>
        public DataTable Select_Where(string where, string fields, string order)
        {
            // fields, where and order go into the SQL text as they stand. Each must already be a
            // valid SQL fragment, and where must be non-empty because the WHERE keyword is always
            // written.
            string sql = "select " + fields + " from ZL_Node where " + where;
            if (!string.IsNullOrEmpty(order))
            {
                sql += " order by " + order;
            }
            return SqlHelper.ExecuteTable(CommandType.Text, sql);
        }
    }
}
