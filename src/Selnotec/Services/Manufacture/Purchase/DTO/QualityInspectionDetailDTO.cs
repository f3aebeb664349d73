/*
 * Holds one product's spot-check and broken counts, both as strings rather than numbers.
 */
namespace Selnotec.Services.Manufacture.Purchase.DTO
{
    /// <summary>
    /// 质检报告单明细
    /// </summary>
    public class QualityInspectionDetailDTO
    {
        public string ProductId { get; set; }

        public string SpotCheckNumber { get; set; }

        public string BrokenNumber { get; set; }
    }
}
