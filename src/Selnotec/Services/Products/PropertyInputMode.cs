namespace Selnotec.Services.Products
{
    /// <summary>
    /// How the value of a product property is entered (New_Property.ChoiceMothod).
    /// </summary>
    public enum PropertyInputMode
    {
        Input = 0,
        Single = 1,
        Multiple = 2
    }
}
