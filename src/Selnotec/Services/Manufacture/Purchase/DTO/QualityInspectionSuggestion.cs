/*
 * Only Concessionnaire, valued 1, is named; an int value of 0 maps to no member.
 */
namespace Selnotec.Services.Manufacture.Purchase.DTO
{
    /// <summary>
    /// 质检处理意见
    /// </summary>
    public enum QualityInspectionSuggestion
    {
        Concessionnaire = 1
    }
}
