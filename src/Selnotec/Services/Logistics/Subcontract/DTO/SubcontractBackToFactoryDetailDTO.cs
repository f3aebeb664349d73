/*
 * Holds one line of a subcontract back-to-factory form. String ids tie it to the form, the
 * in-store form, the in-store plan and the contract, and it carries product, location, colour
 * type, good and broken quantities, unit and total subcontract prices, and audit fields.
 */
using System;

namespace Selnotec.Services.Logistics.Subcontract.DTO
{
    /// <summary>
    /// 委托加工返厂明细
    /// </summary>
    public class SubcontractBackToFactoryDetailDTO
    {
        public string Id { get; set; }
        public string SubcontractBackToFactoryFormId { get; set; }
        public string SubcontractInStoreFormId { get; set; }
        public string SubcontractInStorePlanId { get; set; }
        public string ContractId { get; set; }
        public string ProductId { get; set; }
        public string ProductName { get; set; }
        public string Size { get; set; }
        public string Unit { get; set; }
        public string LocationId { get; set; }
        public string ColorType { get; set; }
        public int Quantity { get; set; }
        public int Broken { get; set; }
        public decimal SingleSubcontractPrice { get; set; }
        /// <summary>
        /// Stored beside SingleSubcontractPrice and not derived from it here.
        /// </summary>
        public decimal TotalSubcontractPrice { get; set; }
        public string CreateBy { get; set; }
        public DateTime CreateTime { get; set; }
        public string UpdateBy { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}
