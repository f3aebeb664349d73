namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// One priced item of an order, by price type.
    /// </summary>
    public class OrderPriceDetail
    {
        public int PriceType { get; set; }

        public decimal Sum { get; set; }
    }
}
