/*
 * The states start at 1, so default(SubcontractBackToFactoryStatus), which is 0, matches no named
 * member.
 */
namespace Selnotec.Services.Logistics.Subcontract
{
    /// <summary>
    /// 委托加工返厂单状态
    /// </summary>
    public enum SubcontractBackToFactoryStatus
    {
        create = 1,
        auditing = 2,
        reject = 3
    }
}
