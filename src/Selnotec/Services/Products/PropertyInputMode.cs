namespace Selnotec.Services.Products
{
    /// <summary>
    /// How the value of a product property is entered.
    /// </summary>
    public enum PropertyInputMode
    {
    }
}
