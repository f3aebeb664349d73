namespace Selnotec.Services.Order
{
    /// <summary>
    /// Kind of an order price row (OrderPrices.PriceTypeId).
    /// </summary>
    public enum ChargeType
    {
        PromotionCarriedForward
    }
}
