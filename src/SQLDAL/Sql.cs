/*
 * Builds a select over any table from a condition and ordering written by the caller. SqlHelper
 * receives it with top as the row cap, where 0 returns every row.
 */
using System;
using System.Data;

namespace ZoomLa.SQLDAL
{
    /// <summary>
    /// 通用查询
    /// </summary>
    public class Sql
    {
        /// <summary>
        /// 按条件与排序查询表，最多返回top行
        /// </summary>
        public static DataTable Sels(string tbname, string where, string order, int top)
        {
            string sql = "select * from " + tbname + " where " + where + " order by " + order;
            return SqlHelper.ExecuteTable(top, CommandType.Text, sql);
        }
    }
}
