using System;
using System.Data;

namespace Selnotec.ERP.DAL.Tests
{
    /// <summary>
    /// Result tables for the stand-in's answers.
    /// </summary>
    public static class Data
    {
        /// <summary>
        /// A table with the comma-separated columns, each typed by its first non-null value
        /// (string when there is none); null becomes DBNull.
        /// </summary>
        public static DataTable Table(string columns, params object[][] rows)
        {
            DataTable table = new DataTable();
            string[] names = columns.Split(',');
            for (int i = 0; i < names.Length; i++)
            {
                Type type = typeof(string);
                foreach (object[] row in rows)
                {
                    if (row[i] != null && row[i] != DBNull.Value)
                    {
                        type = row[i].GetType();
                        break;
                    }
                }
                table.Columns.Add(names[i].Trim(), type);
            }
            foreach (object[] row in rows)
            {
                object[] values = new object[row.Length];
                for (int i = 0; i < row.Length; i++)
                {
                    values[i] = row[i] ?? DBNull.Value;
                }
                table.Rows.Add(values);
            }
            return table;
        }

        public static object[] Row(params object[] values)
        {
            return values;
        }
    }
}
