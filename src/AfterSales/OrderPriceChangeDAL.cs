/*
 * Records and settles per-line price differences for after-sales applications in the
 * OriginalOrderPremium table. Add inserts one row per alteration with the caller's status. The
 * other methods move rows still at status 0 to confirmed (1) or cancelled (-1), matched by
 * application id or swap order id, and a stored procedure handles rejected swap orders. Because
 * each of these updates filters on status 0, they confirm or cancel a row at most once. All
 * commands run on base.CurrentConnection.
 */
namespace Selnotec.ERP.DAL.AfterSales
{
    using Microsoft.ApplicationBlocks.Data;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using Selnotec.Services.AfterSales;
    using Selnotec.Services.AfterSales.DTO;

    public class OrderPriceChangeDAL : DalBase, IOrderPriceChangeService
    {
        /// <summary>
        /// Inserts one alteration row, with HappenTime and RecordTime both taken from the server's
        /// getdate(). ReturnsCode is always empty and Points is always 0, whatever the DTO holds.
        /// </summary>
        public void Add(OrderItemPriceAlterationDTO alteration)
        {
            base.sql = "INSERT INTO OriginalOrderPremium(FormCode,AcceptCode,ReturnsCode,SwapOrderId,ProductCode,LineId,Points,Amount,OrgSellPrice,\r\nChangeSellPrice,DiffSellPrice,HappenTime,RecordTime,Direction,Status)\r\nVALUES(@FormCode,@AcceptCode,@ReturnsCode,@SwapOrderId,@ProductCode,@LineId,@Points,@Amount,@OrgSellPrice,@ChangeSellPrice,\r\n@DiffSellPrice,getdate(),getdate(),@Direction,@Status)";
            List<SqlParameter> sqls = new List<SqlParameter>();
            SqlParameter parameter = new SqlParameter("@FormCode", SqlDbType.VarChar, 20) {
                Value = alteration.OrderId
            };
            sqls.Add(parameter);
            SqlParameter parameter2 = new SqlParameter("@AcceptCode", SqlDbType.VarChar, 20) {
                Value = alteration.Application.Id
            };
            sqls.Add(parameter2);
            SqlParameter parameter3 = new SqlParameter("@ReturnsCode", SqlDbType.VarChar, 20) {
                Value = ""
            };
            sqls.Add(parameter3);
            SqlParameter parameter4 = new SqlParameter("@SwapOrderId", SqlDbType.BigInt) {
                Value = alteration.Application.NewOrderId
            };
            sqls.Add(parameter4);
            SqlParameter parameter5 = new SqlParameter("@ProductCode", SqlDbType.VarChar, 20) {
                Value = alteration.SKU
            };
            sqls.Add(parameter5);
            SqlParameter parameter6 = new SqlParameter("@LineId", SqlDbType.BigInt) {
                Value = alteration.OrderItemId
            };
            sqls.Add(parameter6);
            SqlParameter parameter7 = new SqlParameter("@Points", SqlDbType.Decimal) {
                Precision = 0x12,
                Scale = 2,
                Value = 0
            };
            sqls.Add(parameter7);
            SqlParameter parameter8 = new SqlParameter("@Amount", SqlDbType.Int) {
                Value = alteration.Amount
            };
            sqls.Add(parameter8);
            SqlParameter parameter9 = new SqlParameter("@OrgSellPrice", SqlDbType.Decimal) {
                Precision = 0x12,
                Scale = 2,
                Value = alteration.OldPrice
            };
            sqls.Add(parameter9);
            SqlParameter parameter10 = new SqlParameter("@ChangeSellPrice", SqlDbType.Decimal) {
                Precision = 0x12,
                Scale = 2,
                Value = alteration.NewPrice
            };
            sqls.Add(parameter10);
            SqlParameter parameter11 = new SqlParameter("@DiffSellPrice", SqlDbType.Decimal) {
                Precision = 0x12,
                Scale = 2,
                Value = alteration.PriceDiff
            };
            sqls.Add(parameter11);
            // Direction is true when the application produced a swap order (NewOrderId > 0). It is
            // false when NewOrderId is 0 or negative.
            SqlParameter parameter12 = new SqlParameter("@Direction", SqlDbType.Bit) {
                Value = alteration.Application.NewOrderId > 0L
            };
            sqls.Add(parameter12);
            SqlParameter parameter13 = new SqlParameter("@Status", SqlDbType.Int) {
                Value = alteration.Status
            };
            sqls.Add(parameter13);
            SqlHelper.ExecuteNonQuery(base.CurrentConnection, CommandType.Text, this.sql, sqls.ToArray());
        }

        /// <summary>
        /// Cancels an application's pending rows (status 0): sets status to -1 and restamps
        /// HappenTime, leaving confirmed rows unchanged. A null id is matched as an empty string.
        /// </summary>
        public void Cancel(string applicationId)
        {
            this.sql = "update OriginalOrderPremium set status=-1,happentime=getdate() where AcceptCode=@AcceptCode and status=0";
            SqlParameter[] commandParameters = new SqlParameter[] { new SqlParameter("@AcceptCode", (object)applicationId ?? string.Empty) };
            SqlHelper.ExecuteNonQuery(base.CurrentConnection, CommandType.Text, this.sql, commandParameters);
        }

        /// <summary>
        /// Confirms the pending rows tied to a delivered swap order and restamps HappenTime.
        /// </summary>
        public void ConfirmWhenSwapOrderDelivered(string swapOrderId)
        {
            this.sql = "UPDATE [OriginalOrderPremium] SET  [HappenTime]=getdate(),[Status]=1 WHERE [SwapOrderId]=@SwapOrderId AND status=0";
            SqlParameter[] commandParameters = new SqlParameter[] { new SqlParameter("@SwapOrderId", (object)swapOrderId ?? DBNull.Value) };
            SqlHelper.ExecuteNonQuery(base.CurrentConnection, CommandType.Text, this.sql, commandParameters);
        }

        /// <summary>
        /// Confirms an application's pending rows once the returned goods reach the warehouse. It
        /// uses the same filter as Cancel but sets status 1.
        /// </summary>
        public void ConfirmWhenReturnInWarehouse(string applicationId)
        {
            this.sql = "update OriginalOrderPremium set status=1,happentime=getdate() where AcceptCode=@AcceptCode and status=0";
            SqlParameter[] commandParameters = new SqlParameter[] { new SqlParameter("@AcceptCode", (object)applicationId ?? string.Empty) };
            SqlHelper.ExecuteNonQuery(base.CurrentConnection, CommandType.Text, this.sql, commandParameters);
        }

        /// <summary>
        /// Hands the swap order id to the stored procedure, which decides what changes in
        /// OriginalOrderPremium.
        /// </summary>
        public void WriteBackWhenSwapOrderRejected(string swapOrderId)
        {
            this.sql = "ProcOriginalOrderPremiumWriteBackWhenSwapOrderRejected";
            SqlParameter[] commandParameters = new SqlParameter[] { new SqlParameter("@SwapOrderId", swapOrderId) };
            SqlHelper.ExecuteNonQuery(base.CurrentConnection, CommandType.StoredProcedure, this.sql, commandParameters);
        }
    }
}
