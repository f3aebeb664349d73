namespace Selnotec.Services.Order.DTO
{
    /// <summary>
    /// An order with its status.
    /// </summary>
    public class CartDTO
    {
        public string OrderId { get; set; }

        public string OrderStatus { get; set; }
    }
}
