namespace Selnotec.Services.Manufacture.Purchase
{
    /// <summary>
    /// 采购单（入库批次）状态
    /// </summary>
    public enum PurchaseBatchStatus
    {
    }
}
