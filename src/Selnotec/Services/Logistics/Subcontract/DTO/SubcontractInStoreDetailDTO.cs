/*
 * Holds one line of a subcontract in-store form: links to the form, plan and contract, the source
 * and stored product, location, colour type, good, broken and rejected quantities, a quality flag,
 * the unit price and audit fields.
 */
using System;

namespace Selnotec.Services.Logistics.Subcontract.DTO
{
    /// <summary>
    /// 委托加工入库明细
    /// </summary>
    public class SubcontractInStoreDetailDTO
    {
        public string Id { get; set; }
        public string SubcontractInFormId { get; set; }
        public string SubcontractInStorePlanId { get; set; }
        public string ContractId { get; set; }
        public string OutProductId { get; set; }
        public string ProductId { get; set; }
        public string ProductName { get; set; }
        public string Size { get; set; }
        public string Unit { get; set; }
        public string LocationId { get; set; }
        public string ColorType { get; set; }
        public int Quantity { get; set; }
        public int Broken { get; set; }
        /// <summary>
        /// RejectQuantity and RejectBroken sit apart from Quantity and Broken, and nothing here
        /// checks one against the other.
        /// </summary>
        public int RejectQuantity { get; set; }
        public int RejectBroken { get; set; }
        public bool IsQuanlity { get; set; }
        public decimal SingleSubcontractPrice { get; set; }
        public string CreateBy { get; set; }
        public DateTime CreateTime { get; set; }
        public string UpdateBy { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}
