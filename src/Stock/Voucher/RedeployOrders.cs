/*
 * Reads pending redeployment demand and runs the procedure that updates its flag.
 */
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using System.Data;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    public class RedeployOrders:DalBase
    {
        /// <summary>
        /// 按仓库和商品汇总未处理的调拨需求数量
        /// </summary>
        public DataSet GetRequirementSum()
        {
            // Only rows with flag 0 are summed, giving one total per house and product pair.
            sqlStr = @"select HouseCode,ProductCode,sum(amount) amount from RedeployOrders where flag=0 
group by HouseCode,ProductCode";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sqlStr);
        }

        public void UpdateFlag()
        {
            sqlStr = "ProcRedeployOrderFlag";
            // No parameters are passed; all row selection happens inside ProcRedeployOrderFlag.
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlStr);
        }
    }
}
