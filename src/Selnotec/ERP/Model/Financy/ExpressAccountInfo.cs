namespace Selnotec.ERP.Model.Financy
{
    /// <summary>
    /// An entry in a courier company's account.
    /// </summary>
    public class ExpressAccountInfo
    {
        public int ExpressCompanyID { get; set; }

        public long FormCode { get; set; }

        public decimal SumMoney { get; set; }

        public string Oper { get; set; }

        public string Remark { get; set; }
    }
}
