namespace Selnotec.Services.Order.AfterSales
{
    /// <summary>
    /// Kind of application looked up by ExistsApplication; home pickup is AcceptType 2.
    /// </summary>
    public enum AcceptReturnType
    {
        HomeReturnAndReexchange = 2
    }
}
