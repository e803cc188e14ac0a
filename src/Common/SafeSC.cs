/*
 * Tests a string against one case-insensitive regular expression of SQL comment markers, statement
 * separators and common statement shapes, and throws a plain Exception when any part matches.
 */
using System;
using System.Text.RegularExpressions;

namespace ZoomLa.Common
{
    /// <summary>
    /// 安全检测
    /// </summary>
    public class SafeSC
    {
        //注释、语句分隔、存储过程及常见注入语句
        private static readonly Regex SqlInject = new Regex(@"--|/\*|\*/|;|\bxp_|\b(union\s+(all\s+)?select|select\s.+\sfrom|insert\s+into|delete\s+from|drop\s+(table|database)|update\s+\w+\s+set|exec(ute)?[\s(]|declare\s+@|truncate\s+table|(and|or)\s+['""\w]+\s*=)", RegexOptions.IgnoreCase);
        /// <summary>
        /// 检测SQL注入，发现时抛出异常
        /// </summary>
        public static void CheckDataEx(string data)
        {
            // For example, "x' or '1'='1" matches through "or '1'=", while text without these
            // markers passes.
            if (SqlInject.IsMatch(data))
            {
                throw new Exception("数据中含有非法字符");
            }
        }
    }
}
