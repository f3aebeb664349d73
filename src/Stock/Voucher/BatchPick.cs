/*
 * Fetches pick-list print data for one batch pick code and warehouse by running a stored procedure
 * on CurrentConnection and returning only its first result table.
 */
using Microsoft.ApplicationBlocks.Data;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Common ;


namespace Selnotec.ERP.DAL.Stock.Voucher
{
	/// <summary>
	/// 批量生成出库单（波次）类
	/// </summary>
    public class BatchPick : DalBase
    {
        /// <summary>
        /// 获取拣货打印datatable
        /// </summary>
         /// <param name="batchPickCode">波次号</param>
         /// <param name="houseCode">仓库号</param>
        /// <returns></returns>
        public DataTable GetPrintTable(string batchPickCode,string houseCode)
        {
            prcName="ProcOrderDetailPrintByBatchPickCode";
            SqlParameter[] para=new SqlParameter []{
                new SqlParameter("@batchPickCode",batchPickCode),
                new SqlParameter("@housecode",houseCode)
            };
            // Both values are passed as given, without the null-to-empty mapping used in other
            // classes.
            return SqlHelper.ExecuteDataset(CurrentConnection, CommandType.StoredProcedure, prcName, para).Tables[0];

        }
    }
}
