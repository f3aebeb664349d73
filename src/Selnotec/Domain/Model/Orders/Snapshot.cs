namespace Selnotec.Domain.Model.Orders
{
    /// <summary>
    /// The latest snapshot of an order.
    /// </summary>
    public class Snapshot
    {
        public string OrderId { get; set; }

        public SS Content { get; set; }
    }
}
