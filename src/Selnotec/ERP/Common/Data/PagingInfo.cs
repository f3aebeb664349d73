/*
 * PageNo counts from 1. PagingByCondition reads PageNo and PageSize and overwrites Records and
 * Pages.
 */
namespace Selnotec.ERP.Common.Data
{
    /// <summary>
    /// 分页信息：请求的页号和页大小，查询后填入总记录数和总页数
    /// </summary>
    public class PagingInfo
    {
        public int PageNo { get; set; }
        public int PageSize { get; set; }
        public int Records { get; set; }
        public int Pages { get; set; }
    }
}
