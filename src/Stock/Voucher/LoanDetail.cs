/*
 * Writes and reads the detail lines of a Loan form through four stored procedures. Each method
 * fetches the procedure's parameter array from SqlHelperParameterCache, fills the input slots by
 * position and runs it on connString. The indexes therefore depend on the order in which each
 * procedure declares its parameters. AddOut reads three output values back after it runs, and
 * ListByFormCode returns the procedure's result sets.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    /// <summary>
    /// Keeps no state of its own; each call overwrites the Command field inherited from DalBase.
    /// </summary>
    public class LoanDetail : DalBase
    {
        /// <summary>
        /// 在Loan单中插入出库数和残次品出库数
        /// </summary>
        /// <param name="pFormCode">Loan单编号</param>
        /// <param name="pProductCode">商品编号</param>
        /// <param name="pProductName">商品名称</param>
        /// <param name="pUnit">单位</param>
        /// <param name="pAmount">出库数量</param>
        /// <param name="pBroken">残次品出库数</param>
        /// <param name="pSize">尺码</param>
        /// <param name="pRemark">备注</param>
        /// <param name="price">单价</param>
        /// <param name="curForOrder">可订单副产品的数量</param>
        /// <param name="curBroken">可出库的残次品</param>
        public int AddOut(string pFormCode, string pProductCode, string pProductName,
            string pUnit, int pAmount, int pBroken, string pSize, string pRemark,decimal price,out int curForOrder,out int curBroken)
        {
            Command = "ProcLoanDetailInsertOut";
            // Slots 0 to 8 are inputs and slots 9 to 11 are read back afterwards, so the
            // procedure's parameter order must match this layout exactly.
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, Command);
            param[0].Value = pFormCode;
            param[1].Value = pProductCode;
            param[2].Value = pProductName;
            param[3].Value = pUnit;
            param[4].Value = pAmount;
            param[5].Value = pBroken;
            param[6].Value = pSize;
            param[7].Value = pRemark;
            param[8].Value = price;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, Command, param);
            // These are read only after ExecuteNonQuery returns, once the procedure has filled
            // slots 10 and 11 with the counts described for curForOrder and curBroken.
            curForOrder = Convert.ToInt32(param[10].Value);
            curBroken = Convert.ToInt32(param[11].Value);
            // The result is the procedure's slot 9 output, not the row count that ExecuteNonQuery
            // reports.
            return Convert.ToInt32(param[9].Value);
        }

        /// <summary>
        /// 在Loan单中插入入库数和残次品入库数
        /// </summary>
        /// <param name="pFormCode">Loan单编号</param>
        /// <param name="pProductCode">商品编号</param>
        /// <param name="pProductName">商品名称</param>
        /// <param name="pUnit">单位</param>
        /// <param name="pAmount">入库数量</param>
        /// <param name="pBroken">残次品入库数</param>
        /// <param name="pSize">尺码</param>
        /// <param name="pRemark">备注</param>
        /// <param name="price">单价</param>
        public void AddIn(string pFormCode, string pProductCode, string pProductName,
            string pUnit, int pAmount, int pBroken, string pSize, string pRemark,decimal price)
        {
            Command = "ProcLoanDetailInsertIn";
            // Uses the same nine input slots as AddOut, but nothing is read back after execution.
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, Command);
            param[0].Value = pFormCode;
            param[1].Value = pProductCode;
            param[2].Value = pProductName;
            param[3].Value = pUnit;
            param[4].Value = pAmount;
            param[5].Value = pBroken;
            param[6].Value = pSize;
            param[7].Value = pRemark;
            param[8].Value = price;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, Command, param);

        }

        /// <summary>
        /// 在Loan单中删除对应的商品的出库信息
        /// </summary>
        /// <param name="pFormCode">Loan单编号</param>
        /// <param name="pProductCode">商品编号</param>
        public void DelOutDetail(string pFormCode, string pProductCode)
        {
            Command = "ProcLoanDetailDeleteOut";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, Command);
            // Only the form number and product code are passed, so these two values identify the
            // out-detail to remove.
            param[0].Value = pFormCode;
            param[1].Value = pProductCode;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, Command, param);
        }

        /// <summary>
        /// 计算Loan明细中实时库存
        /// </summary>
        /// <param name="pFormCode">Loan表单号</param>
        public DataSet ListByFormCode(string pFormCode)
        {
            Command = "ProcLoanDetailSelectByFormCode";

            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, Command);
            param[0].Value = pFormCode;

            // Each result set the procedure produces becomes a table of the returned DataSet, in
            // the same order.
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, Command, param);
        }
    }
}
