namespace Selnotec.Domain.Model.AfterSales
{
    /// <summary>
    /// Pretreatment status of a returns form (PretreatmentForm.PreStatus).
    /// </summary>
    public enum ReturnsOption
    {
        NotProcessed = 0,
        Processing = 1,
        WaitingForProcess = 2,
        Drawn = 3,
        Completed = 4,
        Finished = 5,
        ReCustomerAssigned = 6,
        ReEmployeeAssigned = 7,
        ReEmployeeReceived = 8,
        OrderCancle = 9
    }
}
