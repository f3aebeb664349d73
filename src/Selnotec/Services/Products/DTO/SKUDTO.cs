/*
 * Carries one SKU of a product: unit and size, final price, a point-exchange money amount with its
 * Points, flags, sales categories and property values.
 */
using System.Collections.Generic;

namespace Selnotec.Services.Products.DTO
{
    /// <summary>
    /// A SKU of a product with its prices and sales categories.
    /// </summary>
    public class SKUDTO
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string ProductId { get; set; }

        /// <summary>
        /// BrandId is a string here but an int on ProductDTO and ProductSerialDTO, so moving a
        /// value between them needs a conversion.
        /// </summary>
        public string BrandId { get; set; }

        public string Unit { get; set; }

        public string Size { get; set; }

        public decimal FinalPrice { get; set; }

        public decimal MoneyWithPointExchange { get; set; }

        public int Points { get; set; }

        public bool IsShortInSize { get; set; }

        public bool IsSpecialOffer { get; set; }

        public string SalesFlag { get; set; }

        /// <summary>
        /// SalesCategories and Properties have no initializer and stay null until assigned.
        /// </summary>
        public IList<SalesCategoryDTO> SalesCategories { get; set; }

        public IList<ProductPropertyValueDTO> Properties { get; set; }
    }
}
