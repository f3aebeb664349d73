namespace Selnotec.Services.Delivery.DTO
{
    /// <summary>
    /// One product line of a returned parcel.
    /// </summary>
    public class ParcelDetailDTO
    {
        public string ParcelNo { get; set; }

        public string ProductId { get; set; }

        public string ProductName { get; set; }

        public string Size { get; set; }

        public string Unit { get; set; }

        public int Amount { get; set; }

        public decimal UnitPrice { get; set; }
    }
}
