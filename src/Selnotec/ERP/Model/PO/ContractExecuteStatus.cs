/*
 * Names ExecuteStatus values 0 and 1; ContractInfo stores them as int.
 */
namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 合同执行状态（Contract.ExecuteStatus）
    /// </summary>
    public enum ContractExecuteStatus
    {
        Unexecuted = 0,
        Executing = 1
    }
}
