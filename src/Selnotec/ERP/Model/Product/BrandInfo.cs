using System;

namespace Selnotec.ERP.Model.Product
{
    /// <summary>
    /// A brand with its point, deduction and VIP discount rates.
    /// </summary>
    public class BrandInfo
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public decimal DeductionRate { get; set; }

        public decimal PointRate { get; set; }

        public decimal VipDiscount { get; set; }

        public decimal SVipDiscount { get; set; }

        public DateTime RecordTime { get; set; }
    }
}
