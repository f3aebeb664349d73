namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// A SKU as offered for ordering, with its price and stock.
    /// </summary>
    public class GoodsForOrderDTO
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Unit { get; set; }

        public string Size { get; set; }

        public string Status { get; set; }

        public decimal Price { get; set; }

        public string PurchaseArrivalTime { get; set; }

        public int PurchaseNumber { get; set; }

        public int TotalAvailableStock { get; set; }

        public int AvailableStockInMainWarehouse { get; set; }
    }
}
