/*
 * Pairs a product code with the quantity put into stock for a batch.
 */
namespace Selnotec.ERP.Model.Stock.Voucher
{
    /// <summary>
    /// 退换货入库批次商品入库数
    /// </summary>
    public class ReturnBatchInHouse
    {
        public string ProductCode { get; set; }
        public int Amount { get; set; }
    }
}
