/*
 * Holds the head of a return or exchange voucher: its code and type, the notice, order and
 * warehouse it relates to, money totals, points, parcel data and its detail lines. The type is
 * kept twice, as the nested enum and as a raw int, and nothing in the class keeps the two in step.
 */
using System.Collections.Generic;

namespace Selnotec.ERP.Model.Stock.Voucher
{
    /// <summary>
    /// 退换货单
    /// </summary>
    public class ReturnInVoucher
    {
        /// <summary>
        /// 退换货单类型
        /// </summary>
        public enum ReturnInVoucherType
        {
            TypeExchange = 1,
            TypeReject = 2
        }

        public string Code { get; set; }
        /// <summary>
        /// Defaults to 0, which is neither TypeExchange nor TypeReject, until assigned.
        /// </summary>
        public ReturnInVoucherType VoucherType { get; set; }
        public int VoucherTypeValue { get; set; }
        public string NoticeCode { get; set; }
        public long OrderCode { get; set; }
        public string HouseCode { get; set; }
        public string Remark { get; set; }
        public string Inputer { get; set; }
        public decimal Freight { get; set; }
        public decimal TotalSum { get; set; }
        public decimal ReturnMoney { get; set; }
        public int ExpressCompanyID { get; set; }
        public string ReasonID { get; set; }
        public decimal ProductSum { get; set; }
        public decimal PackageSum { get; set; }
        public decimal CiXiu { get; set; }
        public decimal ZhiBan { get; set; }
        public int ReplacementType { get; set; }
        public int ReturnPoits { get; set; }
        public string ParcelNo { get; set; }
        public string AcceptCode { get; set; }
        public string RelHouseCode { get; set; }
        public int IsException { get; set; }
        public bool IsReturnVirtualAccount { get; set; }
        /// <summary>
        /// Null until a caller assigns a list.
        /// </summary>
        public List<ReturnInDetail> DetailList { get; set; }
    }
}
