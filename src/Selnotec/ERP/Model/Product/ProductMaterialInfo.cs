namespace Selnotec.ERP.Model.Product
{
    /// <summary>
    /// One material of a product, keyed by the product code prefix.
    /// </summary>
    public class ProductMaterialInfo
    {
        public string ProductCodePrefix { get; set; }

        public string MaterialCode { get; set; }

        public int Amount { get; set; }

        public decimal Scale { get; set; }
    }
}
