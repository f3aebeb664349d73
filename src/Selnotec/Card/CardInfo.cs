namespace Selnotec.Card
{
    /// <summary>
    /// A card a payment is made with.
    /// </summary>
    public class CardInfo
    {
        public string CardID { get; set; }
    }
}
