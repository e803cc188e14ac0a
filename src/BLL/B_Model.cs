/*
 * Reads one ZL_Model row by ID through SqlHelper and copies only its TableName column into a new
 * M_ModelInfo.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using ZoomLa.Model;
using ZoomLa.SQLDAL;

namespace ZoomLa.BLL
{
    /// <summary>
    /// 内容模型
    /// </summary>
    public class B_Model
    {
        /// <summary>
        /// 按模型ID获取模型，不存在时返回空模型
        /// </summary>
        public M_ModelInfo GetModelById(int ModelID)
        {
            DataTable dt = SqlHelper.ExecuteTable(CommandType.Text, "select * from ZL_Model where ModelID=@ModelID", new SqlParameter("@ModelID", ModelID));
            M_ModelInfo info = new M_ModelInfo();
            // When no row matches, the new object is returned unchanged, so TableName stays null
            // rather than an empty string.
            if (dt.Rows.Count > 0)
            {
                info.TableName = dt.Rows[0]["TableName"].ToString();
            }
            return info;
        }
    }
}
