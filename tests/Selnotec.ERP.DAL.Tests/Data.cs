using System;
using System.Data;
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.Services;
using SqlServerStandIn;

namespace Selnotec.ERP.DAL.Tests
{
    /// <summary>
    /// Result tables and answers for the stand-in, and the unit of work as the DAL opens one.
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

        /// <summary>An answer of one row with one value in the named column.</summary>
        public static Answer One(string column, object value)
        {
            return Answer.Rows(Table(column, Row(value)));
        }

        /// <summary>The text with each run of white space folded to one space, trimmed.</summary>
        public static string Squeeze(string text)
        {
            return System.Text.RegularExpressions.Regex.Replace(text.Trim(), @"\s+", " ");
        }

        /// <summary>
        /// An answer with these output values ("@name", value, "@name", value, …) and, after them,
        /// these result tables.
        /// </summary>
        public static Answer Outputs(params object[] pairs)
        {
            Answer answer = new Answer();
            for (int i = 0; i + 1 < pairs.Length && !(pairs[i] is DataTable); i += 2)
            {
                answer.Outputs[(string)pairs[i]] = pairs[i + 1];
            }
            answer.Tables.AddRange(pairs.OfType<DataTable>());
            return answer;
        }

        public static IUnitOfWork UnitOfWork()
        {
            return ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition);
        }

        /// <summary>The first value of the first row of the first table.</summary>
        public static object First(this DataSet data)
        {
            return data.Tables[0].First();
        }

        /// <summary>The first value of the first row.</summary>
        public static object First(this DataTable table)
        {
            return table.Rows[0][0];
        }
    }
}
