namespace Selnotec.Domain.Model.AfterSales
{
    /// <summary>
    /// Operation type written to PretreatmentLog.OperateType.
    /// </summary>
    public enum PreStatusFlag
    {
        ModifyPreTreatment
    }
}
