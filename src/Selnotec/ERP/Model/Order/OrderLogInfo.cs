namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// One entry of an order's operation log.
    /// </summary>
    public class OrderLogInfo
    {
        public string Oper { get; set; }

        public string Ip { get; set; }

        public string LogTxt { get; set; }

        public int LogType { get; set; }
    }
}
