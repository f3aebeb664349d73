using System.Collections.Generic;

namespace Selnotec.Services.Products.DTO
{
    /// <summary>
    /// A property of a product category with its options.
    /// </summary>
    public class ProductPropertyDTO
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string CategoryId { get; set; }

        public string InputMode { get; set; }

        public bool Required { get; set; }

        public int PropertyType { get; set; }

        public string Comment { get; set; }

        public IList<ProductPropertyValueDTO> Options { get; set; }
    }
}
