namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// A promotion applied to a whole order.
    /// </summary>
    public class OrderPromotion
    {
        public OrderPromotion(OrderInfo order, PromotionInfo promotion)
        {
            Promotion = promotion;
        }

        public PromotionInfo Promotion { get; set; }
    }
}
