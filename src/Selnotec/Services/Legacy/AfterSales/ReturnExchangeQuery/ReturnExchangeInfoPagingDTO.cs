/*
 * Wraps one page of query rows with its page number, size, total record count and page count. The
 * constructor creates the row list, so an empty page has zero items rather than null.
 */
using System.Collections.Generic;

namespace Selnotec.Services.Legacy.AfterSales.ReturnExchangeQuery
{
    /// <summary>
    /// One page of the return and exchange application query.
    /// </summary>
    public class ReturnExchangeInfoPagingDTO
    {
        public ReturnExchangeInfoPagingDTO()
        {
            ReturnItems = new List<ReturnExchangeInfoDTO>();
        }

        public int PageNo { get; set; }

        public int PageSize { get; set; }

        public int Records { get; set; }

        /// <summary>
        /// Stored as given; nothing here computes it from Records and PageSize.
        /// </summary>
        public int Pages { get; set; }

        public IList<ReturnExchangeInfoDTO> ReturnItems { get; set; }
    }
}
