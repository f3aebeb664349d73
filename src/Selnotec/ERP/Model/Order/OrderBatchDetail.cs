namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// One order in an order batch.
    /// </summary>
    public class OrderBatchDetail
    {
        public string BatchNo { get; set; }

        public long FormCode { get; set; }

        public string CreatMan { get; set; }

        public string UpdateMan { get; set; }

        public int Status { get; set; }

        public string Ip { get; set; }
    }
}
