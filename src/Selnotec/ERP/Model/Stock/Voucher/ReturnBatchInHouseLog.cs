/*
 * Logs, per batch and product, a total quantity and four further integer counts; nothing here
 * checks that those counts add up to Quantity.
 */
namespace Selnotec.ERP.Model.Stock.Voucher
{
    /// <summary>
    /// 退换货入库批次入库日志
    /// </summary>
    public class ReturnBatchInHouseLog
    {
        public string BatchNo { get; set; }
        public string ProductCode { get; set; }
        public int Quantity { get; set; }
        public int NormalQuantity { get; set; }
        public int ReturnBroken { get; set; }
        public int NoReturnBrokenA { get; set; }
        public int NoReturnBrokenB { get; set; }
    }
}
