namespace Selnotec.ERP.Model.Financy
{
    /// <summary>
    /// One entry of a refund's log.
    /// </summary>
    public class RefundLog
    {
        public int RefundID { get; set; }

        public string Operater { get; set; }

        public string IP { get; set; }

        public string LogTxt { get; set; }
    }
}
