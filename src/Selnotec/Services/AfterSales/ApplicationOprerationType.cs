namespace Selnotec.Services.AfterSales
{
    /// <summary>
    /// Operation type written to AcceptLog.OperateType.
    /// </summary>
    public enum ApplicationOprerationType
    {
        ModificationPrice
    }
}
