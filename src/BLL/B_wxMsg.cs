/*
 * Queries the ZL_wxMsg reply-rule table through SqlHelper in one of two ways. It either matches
 * message type, keyword and rule type exactly as parameters, or runs a condition and ordering
 * written by the caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using ZoomLa.SQLDAL;

namespace ZoomLa.BLL
{
    /// <summary>
    /// 微信回复规则
    /// </summary>
    public class B_wxMsg
    {
        /// <summary>
        /// Both queries insert this table name directly into their SQL text.
        /// </summary>
        private string TbName = "ZL_wxMsg";
        /// <summary>
        /// 按消息类型、关键字与规则类型查询
        /// </summary>
        public DataTable SelByTKT(string getType, string keys, int type)
        {
            string sql = "select * from " + TbName + " where GetType=@GetType And Keys=@Keys And Type=@Type";
            SqlParameter[] sp = new SqlParameter[] { new SqlParameter("@GetType", getType), new SqlParameter("@Keys", keys), new SqlParameter("@Type", type) };
            return SqlHelper.ExecuteTable(CommandType.Text, sql, sp);
        }
        /// <summary>
        /// 按条件查询，order为空时不排序
        /// </summary>
        public DataTable Sel(string where, string order)
        {
            // The WHERE keyword is always emitted, so where must be a complete, non-empty SQL
            // condition that is inserted as it stands.
            string sql = "select * from " + TbName + " where " + where;
            if (!string.IsNullOrEmpty(order))
            {
                sql += " order by " + order;
            }
            return SqlHelper.ExecuteTable(CommandType.Text, sql);
        }
    }
}
