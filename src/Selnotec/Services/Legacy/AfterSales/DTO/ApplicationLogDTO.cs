using System;

namespace Selnotec.Services.Legacy.AfterSales.DTO
{
    /// <summary>
    /// A log entry of an application (AcceptLog).
    /// </summary>
    public class ApplicationLogDTO
    {
        public string LogTxt { get; set; }

        public string Operater { get; set; }

        public DateTime LogTime { get; set; }
    }
}
