namespace Selnotec.Services.AfterSales
{
    /// <summary>
    /// Status of an after-sales application (AcceptForm.Status).
    /// </summary>
    public enum AcceptStatus : short
    {
        Completed = 90
    }
}
