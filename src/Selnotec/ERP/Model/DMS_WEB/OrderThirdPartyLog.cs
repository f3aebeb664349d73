using System;

namespace Selnotec.ERP.Model.DMS_WEB
{
    /// <summary>
    /// One log entry of an order delivered by a third-party courier.
    /// </summary>
    public class OrderThirdPartyLog
    {
        public long FormCode { get; set; }

        public string Operater { get; set; }

        public string IP { get; set; }

        public string LogTxt { get; set; }

        public DateTime LogTime { get; set; }

        public int Status { get; set; }

        public int LogType { get; set; }
    }
}
