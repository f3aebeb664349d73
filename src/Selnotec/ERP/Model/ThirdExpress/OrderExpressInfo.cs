/*
 * Holds the courier delivery record of one order, keyed by a numeric order code and the courier's
 * string code. It carries the weights, destination station, signer, courier contact, remarks from
 * each side, exception and return flags, a compensation amount, a status and the completion time.
 */
using System;

namespace Selnotec.ERP.Model.ThirdExpress
{
    /// <summary>
    /// The delivery record of an order sent by a third-party courier.
    /// </summary>
    public class OrderExpressInfo
    {
        public long FormCode { get; set; }

        public string ExpressCode { get; set; }

        public decimal RealWeight { get; set; }

        public decimal VolumeWeight { get; set; }

        public string GoalStation { get; set; }

        public string SignMan { get; set; }

        public string ExpressMan { get; set; }

        public string ExpressPhone { get; set; }

        public string ExpressRemark { get; set; }

        public string GuestRemark { get; set; }

        public DateTime RemarkTime { get; set; }

        public string DealResult { get; set; }

        public string OtherRemark { get; set; }

        public bool IsExcept { get; set; }

        public decimal Compensate { get; set; }

        public bool IsReturn { get; set; }

        public int Status { get; set; }

        /// <summary>
        /// Non-nullable, so it reads DateTime.MinValue until set.
        /// </summary>
        public DateTime DeliverCompleteTime { get; set; }
    }
}
