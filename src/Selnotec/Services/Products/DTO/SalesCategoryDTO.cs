namespace Selnotec.Services.Products.DTO
{
    /// <summary>
    /// A sales category a SKU belongs to.
    /// </summary>
    public class SalesCategoryDTO
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
