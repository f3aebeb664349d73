using Selnotec.Card;

namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// A payment made against an order.
    /// </summary>
    public class OrderPaymentInfo
    {
        /// <summary>
        /// Holds a reference to the whole OrderInfo, not just its Id, together with a CardInfo from
        /// Selnotec.Card.
        /// </summary>
        public OrderInfo Order { get; set; }

        public string TypeId { get; set; }

        public string Paybank { get; set; }

        public string Comment { get; set; }

        public decimal PaySum { get; set; }

        public CardInfo Card { get; set; }

        public string MoneyType { get; set; }

        public string ByPeople { get; set; }
    }
}
