/*
 * Holds a purchase contract: supplier, rates, money terms, ratification, execution state, product
 * category and brand, plus five child lists. Each list has a bool Changed flag beside it. The list
 * and its flag are independent properties, so assigning or editing a list does not set its flag.
 * PurchaseProject and PurchaseProjectPlan share the element type ContractPurchaseProjectInfo. None
 * of the lists is created here, so each one is null on a new contract.
 */
using System;
using System.Collections.Generic;

namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 采购合同
    /// </summary>
    public class ContractInfo
    {
        public string Code { get; set; }

        public int SupplierID { get; set; }

        public string SupplierName { get; set; }

        public decimal AmountTopRate { get; set; }

        public decimal AmountBottomRate { get; set; }

        public decimal TotalMoney { get; set; }

        public short BalanceMode { get; set; }

        public decimal InTaxRate { get; set; }

        public int GuaranteeDays { get; set; }

        public decimal GuaranteeMoney { get; set; }

        public decimal PrePayMoney { get; set; }

        public int PayAfterDays { get; set; }

        public string Recorder { get; set; }

        public DateTime RecordTime { get; set; }

        public short RatifyFlag { get; set; }

        public string Ratifier { get; set; }

        /// <summary>
        /// RatifyTime and PurchaseFinishedDate are nullable, unlike RecordTime, so they can be left
        /// empty.
        /// </summary>
        public DateTime? RatifyTime { get; set; }

        /// <summary>
        /// This is a plain int rather than ContractExecuteStatus, so a cast is needed to compare it
        /// with the enum.
        /// </summary>
        public int ExecuteStatus { get; set; }

        public bool IsPurchaseFinished { get; set; }

        public DateTime? PurchaseFinishedDate { get; set; }

        public string FactoryId { get; set; }

        public string FactoryName { get; set; }

        public int CategoryCode { get; set; }

        public string CategoryName { get; set; }

        public int TopCategoryCode { get; set; }

        /// <summary>
        /// BrandInfo also has a DeductionRate; this one is stored on the contract itself, and
        /// nothing here links the two.
        /// </summary>
        public decimal DeductionRate { get; set; }

        public int BrandId { get; set; }

        public string PurchasePlanId { get; set; }

        public int PaymentWay { get; set; }

        public string PaymentWayName { get; set; }

        public string AgreementConpany { get; set; }

        public int ContractPurchaseNumber { get; set; }

        public int ContractShowStaus { get; set; }

        public decimal DisCostForLate { get; set; }

        public decimal DisCostForQuality { get; set; }

        public IList<ContractPayProjectInfo> PayProject { get; set; }

        public bool PayProjectChanged { get; set; }

        public IList<ContractPurchaseProjectInfo> PurchaseProject { get; set; }

        public bool PurchaseProjectChanged { get; set; }

        public IList<ContractPurchaseProjectInfo> PurchaseProjectPlan { get; set; }

        public bool PurchaseProjectPlanChanged { get; set; }

        public IList<ContractTermDetailInfo> TermDetail { get; set; }

        public bool TermDetailChanged { get; set; }

        public IList<ContractPromotionInfo> Promotions { get; set; }

        public bool PromotionsChanged { get; set; }
    }
}
