/*
 * Carries a product with its list and selling prices, its property values and its SKUs.
 */
using System.Collections.Generic;

namespace Selnotec.Services.Products.DTO
{
    /// <summary>
    /// A product with its property values and SKUs.
    /// </summary>
    public class ProductDTO
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public int SerialId { get; set; }

        public string CategoryId { get; set; }

        public int BrandId { get; set; }

        public string Unit { get; set; }

        public string Color { get; set; }

        public decimal ListPrice { get; set; }

        public decimal Price { get; set; }

        /// <summary>
        /// Properties and SkuList stay null until assigned. Each SKUDTO in SkuList also carries its
        /// own ProductId and Properties.
        /// </summary>
        public IList<ProductPropertyValueDTO> Properties { get; set; }

        public IList<SKUDTO> SkuList { get; set; }
    }
}
