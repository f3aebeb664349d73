/*
 * Describes one suit in an order by its code, name, serial and two prices, all set through the
 * constructor and settable afterwards.
 */
namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// A suit (set of products sold together) in an order.
    /// </summary>
    public class OrderSuitInfo
    {
        public OrderSuitInfo(OrderInfo order, string code, string name, int suitSerial, decimal vPrice, decimal price)
        {
            Code = code;
            Name = name;
            SuitSerial = suitSerial;
            VPrice = vPrice;
            Price = price;
        }

        public string Code { get; set; }

        public string Name { get; set; }

        public int SuitSerial { get; set; }

        /// <summary>
        /// VPrice and Price are kept separately; nothing here derives one from the other.
        /// </summary>
        public decimal VPrice { get; set; }

        public decimal Price { get; set; }
    }
}
