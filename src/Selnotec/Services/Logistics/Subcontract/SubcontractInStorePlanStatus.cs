/*
 * Only 4 is named; casting any other int, such as 1, still gives a valid but unnamed value.
 */
namespace Selnotec.Services.Logistics.Subcontract
{
    /// <summary>
    /// 委托加工入库计划状态
    /// </summary>
    public enum SubcontractInStorePlanStatus
    {
        InStoreDetailConfirmed = 4
    }
}
