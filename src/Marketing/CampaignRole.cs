/*
 * Reads enabled campaign rule rows, which hold flags for rejecting, returning, exchanging, paying
 * and the order steps, for one campaign or for the campaigns linked to an order. Both queries
 * return the same column list, so callers can read either result the same way.
 */
namespace Selnotec.ERP.DAL.Marketing
{
    using Microsoft.ApplicationBlocks.Data;
    using System;
    using System.Data;
    using System.Data.SqlClient;

    public class CampaignRole : DalBase
    {
        public DataSet GetByCampaignId(string campaignId)
        {
            base.CmdText = "SELECT cr.CampaignRoleId,cr.CampaignId,cr.CanReject,cr.CanReturn,cr.CanExchange,cr.PointProportion,cr.IsTransferPriceFree,\r\n\t\t\t\t\tcr.IsUnChangeblePayment,cr.PaymentTypeID,cr.FinancePaymentTypeID,cr.PaymentStyle,cr.ProductEditStyle,\r\n\t\t\t\t\tcr.CanInvoice,cr.CanUseGiftCard,cr.IsShowInWeb,cr.IsNeedAddresseeStep,cr.IsNeedTransferStep,cr.IsNeedPaymentStep,\r\n\t\t\t\t\tcr.IsNeedReceiveTimeStep,cr.IsNeedOrderDetailsStep,cr.Enable,cr.CreateBy,cr.CreateTime,cr.PointsJoinNeeded\r\n\t\t\t\tFROM CampaignRole cr\r\n\t\t\t\tWHERE cr.Enable=1 AND cr.CampaignId=@CampaignId";
            // A null campaignId is sent as DBNull. CampaignId=NULL matches no row in SQL, so the
            // DataSet comes back with an empty table.
            return SqlHelper.ExecuteDataset(base.connString, CommandType.Text, base.CmdText, new SqlParameter("@CampaignId", (object)campaignId ?? DBNull.Value));
        }

        public DataSet GetByOrderId(string orderId)
        {
            base.CmdText = "SELECT cr.CampaignRoleId,cr.CampaignId,cr.CanReject,cr.CanReturn,cr.CanExchange,cr.PointProportion,cr.IsTransferPriceFree,\r\n\t\t\t\t\tcr.IsUnChangeblePayment,cr.PaymentTypeID,cr.FinancePaymentTypeID,cr.PaymentStyle,cr.ProductEditStyle,\r\n\t\t\t\t\tcr.CanInvoice,cr.CanUseGiftCard,cr.IsShowInWeb,cr.IsNeedAddresseeStep,cr.IsNeedTransferStep,cr.IsNeedPaymentStep,\r\n\t\t\t\t\tcr.IsNeedReceiveTimeStep,cr.IsNeedOrderDetailsStep,cr.Enable,cr.CreateBy,cr.CreateTime,cr.PointsJoinNeeded\r\n\t\t\t\tFROM CampaignRole cr\r\n\t\t\t\t\tJOIN OrderCampaign oc ON cr.CampaignId=oc.CampaignId\r\n\t\t\t\tWHERE cr.Enable=1 AND oc.FormCode=@FormCode";
            // orderId is matched against OrderCampaign.FormCode. An order linked to several
            // campaigns yields one row per enabled campaign rule.
            return SqlHelper.ExecuteDataset(base.connString, CommandType.Text, base.CmdText, new SqlParameter("@FormCode", (object)orderId ?? DBNull.Value));
        }
    }
}
