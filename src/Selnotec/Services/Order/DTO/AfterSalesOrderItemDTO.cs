/*
 * Carries one line of a replacement order: SKU, name, unit and size, amount, price and discount,
 * suit placement, gift flag, and points spent and earned.
 */
namespace Selnotec.Services.Order.DTO
{
    /// <summary>
    /// A line of a replacement order.
    /// </summary>
    public class AfterSalesOrderItemDTO
    {
        public long Id { get; set; }

        public string SKUId { get; set; }

        public string ProductName { get; set; }

        public string Unit { get; set; }

        public string Size { get; set; }

        public int Amount { get; set; }

        public decimal Price { get; set; }

        public decimal Discount { get; set; }

        public string SuitId { get; set; }

        public string SuitIdInSwapOrder { get; set; }

        public int SuitSerialNumber { get; set; }

        /// <summary>
        /// IsLargess and the point counts are independent fields; nothing in this type adjusts
        /// Price or Discount for them.
        /// </summary>
        public bool IsLargess { get; set; }

        public int PointsSpent { get; set; }

        public int PointsEarned { get; set; }
    }
}
