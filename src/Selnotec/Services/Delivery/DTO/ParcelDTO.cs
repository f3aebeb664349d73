namespace Selnotec.Services.Delivery.DTO
{
    /// <summary>
    /// A returned parcel and the bill made for it.
    /// </summary>
    public class ParcelDTO
    {
        public string BatchNo { get; set; }

        public string ParcelNo { get; set; }

        public string MakeBillBy { get; set; }

        public string UpdateBy { get; set; }

        public string Phone { get; set; }

        public string MobilePhone { get; set; }

        public string ServiceRemark { get; set; }

        public decimal TransferFee { get; set; }

        public bool IsUnClear { get; set; }
    }
}
