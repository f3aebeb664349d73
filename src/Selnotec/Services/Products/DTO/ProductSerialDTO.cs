/*
 * Carries a product serial with its brand, category, visibility, recorder and property values.
 */
using System;
using System.Collections.Generic;

namespace Selnotec.Services.Products.DTO
{
    /// <summary>
    /// A product serial with its brand, category and property values.
    /// </summary>
    public class ProductSerialDTO
    {
        public int SerialId { get; set; }

        public string SerialName { get; set; }

        public string CategoryId { get; set; }

        public int BrandId { get; set; }

        public string Brand { get; set; }

        public string DevelopId { get; set; }

        public bool Visible { get; set; }

        public string Recorder { get; set; }

        public DateTime RecordTime { get; set; }

        /// <summary>
        /// Properties starts as an empty List, so a new serial can take Add calls at once and reads
        /// as empty, not null, until the list is replaced.
        /// </summary>
        public IList<SerialPropertyDTO> Properties { get; set; } = new List<SerialPropertyDTO>();
    }
}
