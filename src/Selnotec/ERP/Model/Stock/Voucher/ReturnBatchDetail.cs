/*
 * Ties one returns voucher code to a batch number, with creator, updater and an integer status
 * whose values are not defined here.
 */
namespace Selnotec.ERP.Model.Stock.Voucher
{
    /// <summary>
    /// 退换货入库批次明细
    /// </summary>
    public class ReturnBatchDetail
    {
        public string BatchNo { get; set; }
        public string ReturnsCode { get; set; }
        public string CreatMan { get; set; }
        public string UpdateMan { get; set; }
        public int Status { get; set; }
    }
}
