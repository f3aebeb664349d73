/*
 * Reads and updates after-sales payment data for a returns form. Nearly all of it runs on a
 * SqlTransaction passed in by the caller, so nothing here commits or rolls back. Cancellation
 * works by setting IsCancel on ReturnsPayment and OnSitePayment rows rather than deleting them.
 * The refundable amount comes from a stored procedure's output parameter, keyed by the order
 * behind a notice. The exchange order is read on a separate connection outside any ambient
 * transaction. The instance methods put their statement text into the sql and proc members
 * inherited from DalBase.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Order.AfterSales
{
    /// <summary>
    /// 退换货收货：退款支付、现场单支付和换货订单信息
    /// </summary>
    public class Receipt : DalBase
    {
        /// <summary>
        /// 退换货单是否还有未取消的退款支付
        /// </summary>
        private const string EXISTS_RETURNS_PAYMENT = "select count(0) from ReturnsPayment where ReturnsCode=@ReturnsCode and IsCancel=0";

        /// <summary>
        /// 取消退换货单的退款支付
        /// </summary>
        private const string CANCEL_RETURNS_PAYMENT = "update ReturnsPayment set IsCancel=1 where ReturnsCode=@ReturnsCode and IsCancel=0";

        /// <summary>
        /// 判断退换货单是否有需要取消的退款支付(未取消的ReturnsPayment)
        /// </summary>
        /// <param name="tran">调用方的事务</param>
        /// <param name="returnsCode">退换货单号</param>
        /// <returns>true=有未取消的退款支付</returns>
        public static bool IsNeedUpdateReturnPayment(SqlTransaction tran, string returnsCode)
        {
            SqlParameter spm = new SqlParameter("@ReturnsCode", SqlDbType.NVarChar);
            // A null returns code is sent as an empty string rather than as DBNull.
            spm.Value = (object)returnsCode ?? string.Empty;
            // Two open payments give a count of 2 and true; if every payment is already cancelled,
            // the count is 0 and the result is false.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(tran, CommandType.Text, EXISTS_RETURNS_PAYMENT, spm)) > 0;
        }

        /// <summary>
        /// 把退换货单未取消的退款支付标为取消
        /// </summary>
        /// <param name="tran">调用方的事务</param>
        /// <param name="returnsCode">退换货单号</param>
        public static void UpdaetReturnsPaymentToCancel(SqlTransaction tran, string returnsCode)
        {
            SqlParameter spm = new SqlParameter("@ReturnsCode", SqlDbType.NVarChar);
            spm.Value = (object)returnsCode ?? string.Empty;
            // The IsCancel=0 filter makes a repeated call harmless, because the second call
            // matches no rows.
            SqlHelper.ExecuteNonQuery(tran, CommandType.Text, CANCEL_RETURNS_PAYMENT, spm);
        }

        /// <summary>
        /// 获得通知单所属订单的可退货款
        /// </summary>
        /// <param name="noticeCode">通知单号</param>
        /// <param name="tran">调用方的事务</param>
        /// <returns>可退金额</returns>
        public decimal GetCanReturnMoney(string noticeCode, SqlTransaction tran)
        {
            sql = "select FormCode from Notice where NoticeCode=@NoticeCode";
            // Runs inside the caller's transaction, so a Notice row that transaction inserted but
            // has not committed is still found.
            object formCode = SqlHelper.ExecuteScalar(tran, CommandType.Text, sql, new SqlParameter("@NoticeCode", (object)noticeCode ?? string.Empty));
            // ExecuteScalar gives null when no row matches and DBNull when FormCode is null; both
            // cases are reported as a missing notice.
            if (formCode == null || formCode == DBNull.Value)
            {
                throw new Exception(string.Format("通知单{0}不存在", noticeCode));
            }

            proc = "ProcOrderFormCheckReturnMoney";
            // Parameters come from the procedure definition. Slot 0 is taken as the order code
            // input and slot 1 as the output holding the amount, so their positions matter.
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, proc);
            param[0].Value = Convert.ToInt64(formCode);
            // The connection string is used only to discover the parameters; the procedure itself
            // runs on the transaction's connection.
            SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, proc, param);
            // The amount is whatever the procedure left in its second parameter after running, and
            // it must be non-null to convert.
            return Convert.ToDecimal(param[1].Value);
        }

        /// <summary>
        /// 获得退换货单生成的换货订单(OrderForm.ReturnsCode)及其应付金额(商品金额+运费)
        /// </summary>
        /// <remarks>
        /// 调用方在未提交的事务中写入OrderForm.ReturnsCode，所以用另一连接以nolock读取
        /// </remarks>
        /// <param name="returnsCode">退换货单号</param>
        /// <param name="paidAmount">换货订单的商品金额+运费</param>
        /// <returns>换货订单号</returns>
        public long GetOrderInfo(string returnsCode, out decimal paidAmount)
        {
            // When several orders share a returns code, the highest FormCode wins: orders 1001 and
            // 1005 give 1005. If Price or TransferPrice is null, the SQL sum is null.
            sql = "select top 1 FormCode,Price+TransferPrice as PaidAmount from OrderForm (nolock) where ReturnsCode=@ReturnsCode order by FormCode desc";
            SqlParameter spm = new SqlParameter("@ReturnsCode", SqlDbType.NVarChar);
            spm.Value = (object)returnsCode ?? string.Empty;
            // Suppress stops the new connection from enlisting in an ambient TransactionScope,
            // such as one opened by a unit of work, so the read runs on its own.
            using (new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Suppress))
            using (SqlDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, sql, spm))
            {
                // No matching order throws, and the message names the returns code.
                if (!dr.Read())
                {
                    throw new Exception(string.Format("退换货单{0}没有对应的换货订单", returnsCode));
                }
                // A null sum from the query becomes an amount of 0.
                paidAmount = dr["PaidAmount"] != DBNull.Value ? Convert.ToDecimal(dr["PaidAmount"]) : 0;
                return Convert.ToInt64(dr["FormCode"]);
            }
        }

        /// <summary>
        /// 修改订单现场支付(OnSitePayment)的取消标识
        /// </summary>
        /// <param name="isCancel">true=取消；false=有效</param>
        /// <param name="orderCode">订单号</param>
        /// <param name="tran">调用方的事务</param>
        public void UpdateOnSitePayment(bool isCancel, long orderCode, SqlTransaction tran)
        {
            // Updates every OnSitePayment row of the order whatever its current flag, so passing
            // false also restores payments that were cancelled earlier.
            sql = "update OnSitePayment set IsCancel=@IsCancel where FormCode=@FormCode";
            SqlParameter[] param = new SqlParameter[]{
                new SqlParameter("@IsCancel", SqlDbType.Bit),
                new SqlParameter("@FormCode", SqlDbType.BigInt)
            };
            param[0].Value = isCancel;
            param[1].Value = orderCode;
            SqlHelper.ExecuteNonQuery(tran, CommandType.Text, sql, param);
        }
    }
}
