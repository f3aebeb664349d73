namespace Selnotec.Services.Common.DTO
{
    /// <summary>
    /// The staff member who performs an operation.
    /// </summary>
    public class OperatorDTO
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string IP { get; set; }
    }
}
