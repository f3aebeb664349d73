/*
 * Holds one line of a return or exchange voucher: the product, suit and row it came from, its
 * quantity, price, discount, embroidery amount, points, warehouse and status. It also has a second
 * set of product, suit, row, price and amount fields that carry the suffix Com.
 */
namespace Selnotec.ERP.Model.Stock.Voucher
{
    /// <summary>
    /// 退换货单明细
    /// </summary>
    public class ReturnInDetail
    {
        public string ProductCode { get; set; }
        public string SuitCode { get; set; }
        public int SuitRowNO { get; set; }
        public string ProductName { get; set; }
        public int Amount { get; set; }
        public decimal SellPrice { get; set; }
        public string Size { get; set; }
        /// <summary>
        /// A string here, whereas OtherVoucher.ReasonID is an int.
        /// </summary>
        public string ReasonID { get; set; }
        public string Remark { get; set; }
        public decimal Discount { get; set; }
        public decimal CiXiu { get; set; }
        public int PresentPoint { get; set; }
        public string HouseCode { get; set; }
        public string ProductStatus { get; set; }
        public string ProductCodeCom { get; set; }
        public string SuitCodeCom { get; set; }
        public int SuitRowNOCom { get; set; }
        public decimal SellPriceCom { get; set; }
        public int AmountCom { get; set; }
        public int Points { get; set; }
        public int LineId { get; set; }
    }
}
