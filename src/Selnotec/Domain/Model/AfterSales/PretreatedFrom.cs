namespace Selnotec.Domain.Model.AfterSales
{
    /// <summary>
    /// Where a pretreatment came from (PretreatmentForm.PreFrom).
    /// </summary>
    public enum PretreatedFrom
    {
        NotProcess,
        Frontend
    }
}
