using System;

namespace ZoomLa.Model
{
    /// <summary>
    /// 内容模型信息
    /// </summary>
    public class M_ModelInfo
    {
        /// <summary>
        /// 模型的内容表名
        /// </summary>
        public string TableName { get; set; }
    }
}
