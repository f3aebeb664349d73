namespace Selnotec.ERP.Model.Report
{
    /// <summary>
    /// A count and its share, the share already formatted as a percentage.
    /// </summary>
    public class NumberPercentum
    {
        public int Number { get; set; }

        public string Percentage { get; set; }
    }
}
