using Selnotec.Services.AfterSales.DTO;

namespace Selnotec.Services.AfterSales
{
    /// <summary>
    /// Price differences between original order lines and their replacements.
    /// </summary>
    public interface IOrderPriceChangeService
    {
        void Add(OrderItemPriceAlterationDTO alteration);

        void Cancel(string applicationId);

        void ConfirmWhenSwapOrderDelivered(string swapOrderId);

        void ConfirmWhenReturnInWarehouse(string applicationId);

        void WriteBackWhenSwapOrderRejected(string swapOrderId);
    }
}
