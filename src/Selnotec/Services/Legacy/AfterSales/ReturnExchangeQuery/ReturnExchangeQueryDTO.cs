/*
 * Carries the filters and paging of the return and exchange query. The three ids are long and
 * default to 0, while the time range is passed as text together with an integer SearchTimeType,
 * and the remaining filters are plain strings.
 */
namespace Selnotec.Services.Legacy.AfterSales.ReturnExchangeQuery
{
    /// <summary>
    /// Criteria of the return and exchange application query.
    /// </summary>
    public class ReturnExchangeQueryDTO
    {
        public long OrigOrderId { get; set; }

        public long ApplicationId { get; set; }

        public long ReplacementOrderId { get; set; }

        public int SearchTimeType { get; set; }

        public string BeginTime { get; set; }

        public string EndTime { get; set; }

        public string Addressee { get; set; }

        public string Phone { get; set; }

        public string UserName { get; set; }

        public string ReturnHouseCode { get; set; }

        public string CsNo { get; set; }

        public string AcceptType { get; set; }

        public string ReturnType { get; set; }

        public string Status { get; set; }

        public string ExceptionType { get; set; }

        /// <summary>
        /// PageNo and PageSize default to 0, and nothing here checks them.
        /// </summary>
        public int PageNo { get; set; }

        public int PageSize { get; set; }
    }
}
