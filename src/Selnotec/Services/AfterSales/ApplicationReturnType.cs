namespace Selnotec.Services.AfterSales
{
    /// <summary>
    /// Return type of an application (AcceptForm.ReturnType): 1 return, 2 exchange.
    /// </summary>
    public enum ApplicationReturnType
    {
        Exchange = 2
    }
}
