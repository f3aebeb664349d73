using System;

namespace Selnotec.Services.Financy
{
    /// <summary>
    /// Criteria of the station cash payable query.
    /// </summary>
    public class CashPayableQueryCriteriaDTO
    {
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public int Stationid { get; set; }

        public bool SummaryFlag { get; set; }

        public int ReturnType { get; set; }
    }
}
