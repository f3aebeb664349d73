using System;

namespace Selnotec.ERP.Model.CS
{
    /// <summary>
    /// A log entry of a customer service task (OrderTaskLog).
    /// </summary>
    public class CSWorkLogInfo
    {
        public long LogID { get; set; }

        public string WorkID { get; set; }

        public string Oper { get; set; }

        public string OperName { get; set; }

        public string DeliverTo { get; set; }

        public string ActionDescription { get; set; }

        public string Comment { get; set; }

        public DateTime LogTime { get; set; }
    }
}
