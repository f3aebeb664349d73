namespace Selnotec.Domain.Model.Orders
{
    /// <summary>
    /// A product to be moved between warehouses for an order (OrderRedeploy).
    /// </summary>
    public class OrderRedeploy
    {
        public long FormCode { get; set; }

        public string ProductCode { get; set; }

        public string HouseCode { get; set; }

        public string OrderHouseCode { get; set; }

        public int Amount { get; set; }
    }
}
