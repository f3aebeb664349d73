/*
 * Carries one after-sales application between services: the order and user it belongs to, delivery
 * data, money, points and payment fields, its status and operator, and its return lines, exchange
 * lines, price change log and order redeploy records. The constructor creates the delivery info
 * and every collection, so these start empty instead of null, while Operator and the strings stay
 * null until assigned.
 */
using System;
using System.Collections.Generic;
using Selnotec.Domain.Model.Orders;
using Selnotec.Services.Common.DTO;

namespace Selnotec.Services.AfterSales.DTO
{
    /// <summary>
    /// An after-sales application (AcceptForm) with its return and exchange lines.
    /// </summary>
    public class ApplicationDTO
    {
        public ApplicationDTO()
        {
            DeliveryInfo = new DeliveryInfoDTO();
            ReturnDetails = new List<ApplicationReturnDetailDTO>();
            ExchangeDetails = new List<ApplicationExchangeDetailDTO>();
            PriceChangeLog = new List<PriceChangeLogDTO>();
            OrderRedeploy = new List<OrderRedeploy>();
        }

        public string Id { get; set; }

        public byte ApplicationType { get; set; }

        /// <summary>
        /// Raw code; ApplicationReturnType names 2 as Exchange.
        /// </summary>
        public byte ReturnType { get; set; }

        public long OrderId { get; set; }

        public int UserId { get; set; }

        public DeliveryInfoDTO DeliveryInfo { get; set; }

        public string Remarks { get; set; }

        public decimal ReturnSum { get; set; }

        public decimal ExchangeSum { get; set; }

        public string Recorder { get; set; }

        /// <summary>
        /// AcceptStatus declares only Completed, as 90, so the default 0 matches no member until
        /// Status is assigned.
        /// </summary>
        public AcceptStatus Status { get; set; }

        public string ReasonId { get; set; }

        public string Reason { get; set; }

        public string PaymentTypeId { get; set; }

        public DateTime UpdateTime { get; set; }

        public bool IsPayByCarriage { get; set; }

        public bool IsManualHandling { get; set; }

        public decimal PromotionDeductions { get; set; }

        public decimal FreightDeductions { get; set; }

        public int ReturnPoints { get; set; }

        public short CalcPriceType { get; set; }

        public decimal ReturnCash { get; set; }

        public int ExchangePoints { get; set; }

        public bool BalancePay { get; set; }

        public string CODTypeId { get; set; }

        public long NewOrderId { get; set; }

        public long SnapshotId { get; set; }

        public OperatorDTO Operator { get; set; }

        public List<ApplicationReturnDetailDTO> ReturnDetails { get; set; }

        public List<ApplicationExchangeDetailDTO> ExchangeDetails { get; set; }

        public List<PriceChangeLogDTO> PriceChangeLog { get; set; }

        public List<OrderRedeploy> OrderRedeploy { get; set; }
    }
}
