/*
 * Holds one return line with the same product, suit, quantity, price and points fields as
 * ApplicationExchangeDetailDTO. It adds remarks and a reason given both as an id and as text, and
 * has no reference back to an exchange line.
 */
namespace Selnotec.Services.AfterSales.DTO
{
    /// <summary>
    /// A return line of an application (AcceptDetail, Direction 0).
    /// </summary>
    public class ApplicationReturnDetailDTO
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

        public string Remarks { get; set; }

        public string ReasonId { get; set; }

        public string Reason { get; set; }
    }
}
