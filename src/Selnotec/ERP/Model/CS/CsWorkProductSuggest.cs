namespace Selnotec.ERP.Model.CS
{
    /// <summary>
    /// A product suggested in a customer service task (OrderTaskProductSuggest).
    /// </summary>
    public class CsWorkProductSuggest
    {
        public string ProductCode { get; set; }

        public string ProductName { get; set; }

        public string SuitId { get; set; }

        public string SuitName { get; set; }

        public string Size { get; set; }

        public string Remark { get; set; }
    }
}
