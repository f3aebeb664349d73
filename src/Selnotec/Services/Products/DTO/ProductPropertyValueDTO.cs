namespace Selnotec.Services.Products.DTO
{
    /// <summary>
    /// A value of a product property.
    /// </summary>
    public class ProductPropertyValueDTO
    {
        public string Id { get; set; }

        public string PropertyId { get; set; }

        public string Value { get; set; }
    }
}
