/*
 * Numbered 1 to 5 with Chinese member names; 0, the enum's default, has no name.
 */
namespace Selnotec.Services.Logistics.Subcontract
{
    /// <summary>
    /// 委托加工出库单状态
    /// </summary>
    public enum SubcontractOutFormStatus
    {
        已制单 = 1,
        已审批 = 2,
        已驳回 = 3,
        已出库 = 4,
        已确认 = 5
    }
}
