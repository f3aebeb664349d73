namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// The money and points of an order.
    /// </summary>
    public class OrderSumInfo
    {
        public decimal GoodsSum { get; set; }

        public decimal PaidSum { get; set; }

        public decimal Freight { get; set; }

        public decimal PackageSum { get; set; }

        public decimal AdditionalSum { get; set; }

        public decimal DiscountSum { get; set; }

        public int AllPoints { get; set; }
    }
}
