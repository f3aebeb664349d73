using System.Collections.Generic;
using System.Data;
using System.Linq;
using SqlServerStandIn;

namespace Selnotec.ERP.DAL.Tests.Order
{
    /// <summary>
    /// Short forms for the Order tests: long positional parameter lists and FormCode tables.
    /// </summary>
    internal static class OrderKit
    {
        private static readonly Dictionary<char, string> Types = new Dictionary<char, string>
        {
            { 'i', "int" }, { 'l', "bigint" }, { 's', "nvarchar(200)" }, { 'm', "decimal(18,2)" },
            { 'b', "bit" }, { 'd', "datetime" }
        };

        /// <summary>
        /// A parameter list from type letters (i int, l bigint, s nvarchar, m decimal, b bit, d datetime),
        /// an upper-case letter marking an output: "lsI" gives "@p0 bigint, @p1 nvarchar(200), @p2 int output".
        /// </summary>
        public static string Sig(string letters)
        {
            return string.Join(", ", letters.Where(c => c != ' ').Select((c, i) =>
                "@p" + i + " " + Types[char.ToLowerInvariant(c)] + (char.IsUpper(c) ? " output" : "")));
        }

        /// <summary>A one-row table with a FormCode column, for list procedures.</summary>
        public static DataTable Forms(params long[] codes)
        {
            return Data.Table("FormCode", codes.Select(c => Data.Row(c)).ToArray());
        }

        /// <summary>An answer of one FormCode table, for list procedures.</summary>
        public static Answer Rows(params long[] codes)
        {
            return Answer.Rows(Forms(codes));
        }

        /// <summary>The parameter values of a request, in order.</summary>
        public static object[] Values(this Request request)
        {
            return request.Parameters.Select(p => p.Value).ToArray();
        }
    }
}
