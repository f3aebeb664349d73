namespace Selnotec.Services.Products.DTO
{
    /// <summary>
    /// The unit and prices shared by the products of a serial.
    /// </summary>
    public class SerialCommonInfoDTO
    {
        public string Unit { get; set; }

        public decimal ListPrice { get; set; }

        public decimal SellPrice { get; set; }
    }
}
