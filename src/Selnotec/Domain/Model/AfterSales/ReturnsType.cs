namespace Selnotec.Domain.Model.AfterSales
{
    /// <summary>
    /// Kind of a returns form (ReturnsForm.ReturnsType) that pretreatment refuses.
    /// </summary>
    public enum ReturnsType
    {
        Cancel,
        RefundOnly
    }
}
