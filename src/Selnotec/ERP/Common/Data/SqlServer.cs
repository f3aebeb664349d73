/*
 * Runs two queries with the same filter: a count that fills page.Records and page.Pages, then a
 * row_number window that returns only the requested page.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.Common.Data
{
    /// <summary>
    /// SQL Server 上的分页查询
    /// </summary>
    public static class SqlServer
    {
        /// <summary>
        /// 按条件分页查询。where 和 order 原样拼入查询，各自以关键字开头（" where ..."、"order by ..."）；
        /// 查询后把总记录数和总页数写回 page，返回当前页的数据。
        /// </summary>
        public static DataSet PagingByCondition(string connString, string fields, string tables, string orderBy, string where, PagingInfo page)
        {
            string countSql = string.Format("select count(*) from {0} {1}", tables, where);
            page.Records = Convert.ToInt32(SqlHelper.ExecuteScalar(connString, CommandType.Text, countSql));
            // Ceiling division: 23 records at a page size of 10 gives (23+9)/10 = 3 pages. A page
            // size of 0 gives 0 pages.
            page.Pages = page.PageSize > 0 ? (page.Records + page.PageSize - 1) / page.PageSize : 0;

            // orderBy must be a complete "order by ..." clause, because it is placed inside
            // over().
            string pageSql = string.Format("select * from (select row_number() over({0}) as RowNo, {1} from {2} {3}) as PagedRows where RowNo between @FirstRow and @LastRow order by RowNo", orderBy, fields, tables, where);
            // PageNo 3 with a page size of 10 selects rows 21 to 30; PageNo 1 selects rows 1 to
            // 10.
            int firstRow = (page.PageNo - 1) * page.PageSize + 1;
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, pageSql,
                new SqlParameter("@FirstRow", firstRow),
                new SqlParameter("@LastRow", firstRow + page.PageSize - 1));
        }
    }
}
