/*
 * Holds one other stock-in or stock-out voucher as plain settable properties with no logic: a code
 * and type, three staff steps (input, audit, execute) each kept as an id, a name and a time, a
 * target party with contact details, a price, source and target warehouse codes, a validity flag,
 * reason, related code, supplier and the detail lines.
 */
using System;
using System.Collections.Generic;

namespace Selnotec.ERP.Model.Stock.Voucher
{
    /// <summary>
    /// 其他出入库单
    /// </summary>
    public class OtherVoucher
    {
        public string Code { get; set; }
        public int TypeID { get; set; }
        public string TypeName { get; set; }
        public string Inputer { get; set; }
        public string InputerName { get; set; }
        public DateTime InputTime { get; set; }
        public string Aduiter { get; set; }
        public string AduiterName { get; set; }
        /// <summary>
        /// AduitTime and ExecutTime are non-nullable, so they read DateTime.MinValue until
        /// assigned.
        /// </summary>
        public DateTime AduitTime { get; set; }
        public string Executer { get; set; }
        public string ExecuterName { get; set; }
        public DateTime ExecutTime { get; set; }
        public string TargetName { get; set; }
        public string TargetPhone { get; set; }
        public string TargetAddress { get; set; }
        public string TargetPostalCode { get; set; }
        public decimal Price { get; set; }
        public string HouseCode { get; set; }
        public string TargetHouseCode { get; set; }
        public bool IsValid { get; set; }
        public string Remark { get; set; }
        public int ReasonID { get; set; }
        public string RelateCode { get; set; }
        public int SupplierID { get; set; }
        /// <summary>
        /// Starts null; nothing here creates the list, so a caller must assign it before adding
        /// lines.
        /// </summary>
        public List<OtherDetail> DetailList { get; set; }
    }
}
