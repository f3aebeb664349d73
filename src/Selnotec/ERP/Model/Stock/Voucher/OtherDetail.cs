/*
 * Holds one line of a stock voucher, keyed by VoucherID, with product, amount, price and reason
 * id.
 */
namespace Selnotec.ERP.Model.Stock.Voucher
{
    /// <summary>
    /// 其他出入库明细
    /// </summary>
    public class OtherDetail
    {
        public string VoucherID { get; set; }
        public string ProductCode { get; set; }
        public int Amount { get; set; }
        public decimal Price { get; set; }
        public int ReasonID { get; set; }
    }
}
