namespace Selnotec.Services.Products.DTO
{
    /// <summary>
    /// A property value of a product serial.
    /// </summary>
    public class SerialPropertyDTO
    {
        public string PropertyId { get; set; }

        public string PropertyName { get; set; }

        public string PropertyValueId { get; set; }

        public string PropertyValue { get; set; }
    }
}
