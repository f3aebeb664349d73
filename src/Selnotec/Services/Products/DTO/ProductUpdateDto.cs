namespace Selnotec.Services.Products.DTO
{
    /// <summary>
    /// A change to the on/off-shelf status of a SKU.
    /// </summary>
    public class ProductUpdateDto
    {
        public string ProductId { get; set; }

        public string Sku { get; set; }

        public bool IsOff { get; set; }

        public bool CurOff { get; set; }

        public int StatusId { get; set; }

        public string Remark { get; set; }
    }
}
