/*
 * Static helpers for hand-built SQL and direct ADO.NET calls. The two LongTime methods each build
 * a command through CreateCommand on a new connection with a caller-chosen timeout, and dispose
 * everything before returning. ValueArrayToQueryString and DataTableToSql turn .NET values into
 * SQL text; DataTableToSql does this per value through ToSqlLiteral.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace Selnotec.ERP.Common.Data
{
    /// <summary>
    /// 数据访问的公共方法：拼 IN 列表、长时间执行的命令、数据集判空、把数据表转成插入语句
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// 把一组值拼成 IN 列表的内容：quoted 时每个值加单引号（引号内的单引号加倍），否则原样以逗号分隔；没有值时返回 null
        /// </summary>
        public static string ValueArrayToQueryString(IEnumerable values, bool quoted = true)
        {
            // {"a","O'Neil"} gives 'a','O''Neil', and unquoted {1,2} gives 1,2. A null item
            // becomes an empty string. No items gives null, which callers must handle before
            // writing "in (...)".
            object[] items = values.Cast<object>().ToArray();
            return items.Length == 0 ? null : string.Join(",", items.Select(v => quoted ? "'" + Convert.ToString(v).Replace("'", "''") + "'" : Convert.ToString(v)));
        }

        private static SqlCommand CreateCommand(SqlConnection connection, string commandText, CommandType commandType, SqlParameter[] parameters, int timeout)
        {
            SqlCommand command = new SqlCommand(commandText, connection);
            command.CommandType = commandType;
            // Measured in seconds; 0 means the command waits without limit.
            command.CommandTimeout = timeout;
            if (parameters != null)
            {
                command.Parameters.AddRange(parameters);
            }
            return command;
        }

        /// <summary>
        /// 执行耗时的查询，timeout 为命令超时秒数
        /// </summary>
        public static DataSet LongTimeExecuteDataSet(string connString, string commandText, CommandType commandType, SqlParameter[] parameters, int timeout)
        {
            using (SqlConnection connection = new SqlConnection(connString))
            using (SqlCommand command = CreateCommand(connection, commandText, commandType, parameters, timeout))
            using (SqlDataAdapter adapter = new SqlDataAdapter(command))
            {
                DataSet ds = new DataSet();
                // Fill opens and closes the connection itself, which is why no Open call is needed
                // here.
                adapter.Fill(ds);
                // Detaching the parameters lets the caller add the same SqlParameter objects to
                // another command, since a parameter can belong to only one collection.
                command.Parameters.Clear();
                return ds;
            }
        }

        /// <summary>
        /// 执行耗时的非查询命令，timeout 为命令超时秒数
        /// </summary>
        public static int LongTimeExecuteNonQuery(string connString, string commandText, CommandType commandType, SqlParameter[] parameters, int timeout)
        {
            using (SqlConnection connection = new SqlConnection(connString))
            using (SqlCommand command = CreateCommand(connection, commandText, commandType, parameters, timeout))
            {
                // ExecuteNonQuery needs an open connection. It returns the affected row count, or
                // -1 when the server reports none.
                connection.Open();
                int rows = command.ExecuteNonQuery();
                command.Parameters.Clear();
                return rows;
            }
        }

        /// <summary>
        /// 数据集为空、没有表或第一张表没有行时为真
        /// </summary>
        public static bool DataSetIsEmpty(DataSet ds)
        {
            // Only the first table is checked: a second table with rows still counts as empty.
            return ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0;
        }

        /// <summary>
        /// 每行按 format 生成一句：{0} 为第一列的值，{1} 为整行的值列表（字符串和日期加引号，空值为 null）
        /// </summary>
        public static string DataTableToSql(DataTable table, string format)
        {
            StringBuilder sql = new StringBuilder();
            foreach (DataRow row in table.Rows)
            {
                string[] values = row.ItemArray.Select(ToSqlLiteral).ToArray();
                // With format "insert into T values({1})" and a row (5, O'Neil, null), this gives
                // insert into T values(5,N'O''Neil',null). {0} is inserted raw, without quoting.
                sql.AppendLine(string.Format(format, row[0], string.Join(",", values)));
            }
            return sql.ToString();
        }

        private static string ToSqlLiteral(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return "null";
            }
            if (value is bool)
            {
                // Booleans become 1 or 0 for bit columns.
                return (bool)value ? "1" : "0";
            }
            if (value is DateTime)
            {
                // Dates keep millisecond precision inside quotes.
                return "'" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            }
            if (value is string || value is Guid)
            {
                // Strings and Guids become N-prefixed Unicode literals, with embedded quotes
                // doubled.
                return "N'" + value.ToString().Replace("'", "''") + "'";
            }
            // Numbers use the invariant culture, so 1.5 is always written with a point.
            return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
