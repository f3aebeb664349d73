namespace Selnotec.Services.Order.DTO
{
    /// <summary>
    /// A suit of a replacement order, by suit code and serial number.
    /// </summary>
    public class CustomSuitDTO
    {
        public string Id { get; set; }

        public int SerialNumber { get; set; }
    }
}
