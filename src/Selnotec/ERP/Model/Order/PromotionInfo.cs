namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// A promotion applied to an order or to one of its lines.
    /// </summary>
    public class PromotionInfo
    {
        public PromotionInfo(string id, string name, bool isConditionItem)
        {
            Id = id;
            Name = name;
            IsConditionItem = isConditionItem;
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public bool IsConditionItem { get; set; }
    }
}
