namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// An exchange order: the new order sent out for goods a customer returns.
    /// </summary>
    public class SwapOrder : OrderInfo
    {
        public int ReturnWay { get; set; }

        public string NoticeId { get; set; }

        public string AcceptId { get; set; }
    }
}
