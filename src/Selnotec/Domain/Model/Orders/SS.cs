namespace Selnotec.Domain.Model.Orders
{
    /// <summary>
    /// Content of an order snapshot, read back from its XML.
    /// </summary>
    public class SS
    {
    }
}
