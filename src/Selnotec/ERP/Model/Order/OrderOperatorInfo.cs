namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// The customer-service operator who entered an order.
    /// </summary>
    public class OrderOperatorInfo
    {
        public string CsNo { get; set; }

        public string CsName { get; set; }

        public string CsNameAndNo { get; set; }
    }
}
