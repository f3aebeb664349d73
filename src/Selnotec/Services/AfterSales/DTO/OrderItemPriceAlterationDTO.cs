namespace Selnotec.Services.AfterSales.DTO
{
    /// <summary>
    /// A price difference between an original order line and its replacement (OriginalOrderPremium).
    /// </summary>
    public class OrderItemPriceAlterationDTO
    {
        public string OrderId { get; set; }

        public ApplicationDTO Application { get; set; }

        public string SKU { get; set; }

        public long OrderItemId { get; set; }

        public int Amount { get; set; }

        public decimal OldPrice { get; set; }

        public decimal NewPrice { get; set; }

        public decimal PriceDiff { get; set; }

        public int Status { get; set; }
    }
}
