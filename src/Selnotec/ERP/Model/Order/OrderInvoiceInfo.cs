namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// The invoice the customer asked for with an order.
    /// </summary>
    public class OrderInvoiceInfo
    {
        public bool NeedInvoice { get; set; }

        public string Title { get; set; }

        public string Type { get; set; }
    }
}
