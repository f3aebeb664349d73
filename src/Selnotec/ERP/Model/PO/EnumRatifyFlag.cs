namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 审核状态（RatifyFlag）
    /// </summary>
    public enum EnumRatifyFlag
    {
        UnRatify = 0
    }
}
