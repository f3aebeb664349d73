namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// A promotion of an order, as saved by OrderPromotionData.
    /// </summary>
    public class OrderPromotionInfo
    {
        public PromotionInfo Promotion { get; set; }
    }
}
