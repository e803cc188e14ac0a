/*
 * Converts a string to an int with int.TryParse. Null, blank, non-numeric and out-of-range input
 * all yield 0.
 */
using System;

namespace ZoomLa.Common
{
    /// <summary>
    /// 类型转换
    /// </summary>
    public class DataConverter
    {
        /// <summary>
        /// 转为整数，非数字时为0
        /// </summary>
        public static int CLng(string input)
        {
            int result;
            int.TryParse(input, out result);
            return result;
        }
    }
}
