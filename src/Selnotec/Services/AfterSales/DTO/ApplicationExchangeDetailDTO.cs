/*
 * Holds one exchange line: the order line it relates to, the SKU or suit and row, quantity, price,
 * discount, points and special offer type, plus a reference to a return line.
 */
namespace Selnotec.Services.AfterSales.DTO
{
    /// <summary>
    /// An exchange line of an application (AcceptDetail, Direction 1).
    /// </summary>
    public class ApplicationExchangeDetailDTO
    {
        public long LineId { get; set; }

        public string ApplicationID { get; set; }

        public long OrderLineId { get; set; }

        public string SKUId { get; set; }

        public string SuitId { get; set; }

        public int SuitSerial { get; set; }

        public string ProductName { get; set; }

        public string Unit { get; set; }

        public string Size { get; set; }

        public int Amount { get; set; }

        public decimal SellPrice { get; set; }

        public decimal Discount { get; set; }

        public int Points { get; set; }

        public int PointsEarned { get; set; }

        /// <summary>
        /// Null unless a caller pairs this line with a return line; nothing here sets it.
        /// </summary>
        public ApplicationReturnDetailDTO ReturnItem { get; set; }

        public string SpecialOfferType { get; set; }
    }
}
