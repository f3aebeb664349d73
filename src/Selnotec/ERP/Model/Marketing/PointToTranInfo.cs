/*
 * Holds one points-for-freight setting: point cost, a number, a time window and a validity flag.
 */
using System;

namespace Selnotec.ERP.Model.Marketing
{
    /// <summary>
    /// The settings of the points-for-freight campaign.
    /// </summary>
    public class PointToTranInfo
    {
        public int ID { get; set; }

        public int Points { get; set; }

        public int Number { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        /// <summary>
        /// IsValid is a stored flag, not computed from StartTime and EndTime.
        /// </summary>
        public bool IsValid { get; set; }
    }
}
