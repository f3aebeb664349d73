namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// An order batch header: the orders a warehouse hands to one courier together.
    /// </summary>
    public class OrderBatchHead
    {
        public string BatchNo { get; set; }

        public string CreatMan { get; set; }

        public string UpdateMan { get; set; }

        public string HouseCode { get; set; }

        public int ExpressCompanyId { get; set; }

        public int Status { get; set; }

        public int SendHouseSign { get; set; }
    }
}
