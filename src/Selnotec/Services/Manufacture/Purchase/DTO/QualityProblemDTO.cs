/*
 * Counts one kind of problem found in an inspection by its type id and number.
 */
namespace Selnotec.Services.Manufacture.Purchase.DTO
{
    /// <summary>
    /// 质检问题
    /// </summary>
    public class QualityProblemDTO
    {
        public int ProblemTypeId { get; set; }

        public int ProblemTypeNumber { get; set; }
    }
}
