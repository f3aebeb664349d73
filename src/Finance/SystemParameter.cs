using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Model;


namespace Selnotec.ERP.DAL.Finance
{
    /// <summary>
    /// One entry point for finance queries; the argument and result are untyped, so each
    /// implementation decides what it accepts and returns.
    /// </summary>
    public interface IFinanceQuery
    {
        /// <summary>
        /// 执行查询
        /// </summary>
        /// <param name="queryType"></param>
        object mExecuteSql(object queryType);
    }
    /// <summary>
    /// 查询类型(即条件)
    /// </summary>
    public enum eQueryType
    {
        /// <summary>
        /// 仓库信息
        /// </summary>
        仓库信息=0,
        /// <summary>
        /// 产品品类
        /// </summary>
        产品品类,
        /// <summary>
        /// 供应商
        /// </summary>
        供应商,
        /// <summary>
        /// 内部部门
        /// </summary>
        内部部门,
        /// <summary>
        /// 经营品牌
        /// </summary>
        经营品牌,
        /// <summary>
        /// 开始日期
        /// </summary>
        BEGINDATE,
        /// <summary>
        /// 截止日期
        /// </summary>
        ENDDATE,
        /// <summary>
        /// 仓库编码
        /// </summary>
        HOUSECODE,
        /// <summary>
        /// 系统参数类型
        /// </summary>
        NTYPE,
        /// <summary>
        /// 商品编码
        /// </summary>
        PRODUCTCODE,
        /// <summary>
        /// 供应商ID
        /// </summary>
        SUPPLIERID
    }
}
