/*
 * Holds one result row of the return and exchange query, combining the application, the original
 * and replacement orders, the returns form, the customer, the courier, the warehouse and the staff
 * involved.
 */
using System;

namespace Selnotec.Services.Legacy.AfterSales.ReturnExchangeQuery
{
    /// <summary>
    /// A row of the return and exchange application query.
    /// </summary>
    public class ReturnExchangeInfoDTO
    {
        public string ApplicationId { get; set; }

        /// <summary>
        /// Ids and money values such as OrderId, ProductSum and OrderSum are strings here, while
        /// ReturnExchangeQueryDTO takes the order and application ids as long.
        /// </summary>
        public string OrderId { get; set; }

        public string OrderStyle { get; set; }

        public string ReplacementOrderId { get; set; }

        /// <summary>
        /// The DateTime fields are non-nullable, so any time the filler leaves out reads
        /// DateTime.MinValue.
        /// </summary>
        public DateTime ReturnsCreateTime { get; set; }

        public string Source { get; set; }

        public DateTime SendTime { get; set; }

        public string AcceptTypeId { get; set; }

        public string AcceptTypeName { get; set; }

        public string ReturnsId { get; set; }

        public string ReturnTypeId { get; set; }

        public string ReturnTypeName { get; set; }

        public string StatusName { get; set; }

        public string ExceptionTypeId { get; set; }

        public DateTime StockInTime { get; set; }

        public string ProductSum { get; set; }

        public string UserName { get; set; }

        public string Addressee { get; set; }

        public string OrderSum { get; set; }

        public string CompanyName { get; set; }

        public DateTime AcceptCreateTime { get; set; }

        public string HouseCode { get; set; }

        public string Recorder { get; set; }

        public string Handler { get; set; }

        public string NewOrderId { get; set; }

        public string LoanTypeName { get; set; }

        public string IsLoan { get; set; }

        public DateTime ConfirmTime { get; set; }
    }
}
