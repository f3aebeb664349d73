/*
 * Adds a column test to IDataReader. It scans the current result set's field names and compares
 * them ordinally, ignoring case. Unlike GetOrdinal, which throws for a missing name, it returns
 * false.
 */
using System;
using System.Data;

namespace Selnotec.ERP.Common.Data
{
    /// <summary>
    /// IDataReader 的扩展方法
    /// </summary>
    public static class DataReaderExtension
    {
        /// <summary>
        /// 结果集中是否有该列（列名不区分大小写）
        /// </summary>
        public static bool IsContainsColumn(this IDataReader dr, string columnName)
        {
            for (int i = 0; i < dr.FieldCount; i++)
            {
                if (string.Equals(dr.GetName(i), columnName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
