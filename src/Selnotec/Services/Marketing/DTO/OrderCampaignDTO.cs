namespace Selnotec.Services.Marketing.DTO
{
    /// <summary>
    /// The campaign an order takes part in.
    /// </summary>
    public class OrderCampaignDTO
    {
        public long OrderId { get; set; }

        public int CampaignId { get; set; }

        public string CreateBy { get; set; }
    }
}
