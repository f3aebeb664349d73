/*
 * Holds the delivery details of one order: addressee, address, contact, courier and delivery
 * wishes. OrderInfo creates an empty instance in its constructor, so a new order always has one
 * ready to fill.
 */
namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// The delivery part of an order: addressee, address, contact and courier.
    /// </summary>
    public class OrderShipInfo
    {
        public string Addressee { get; set; }

        public string Province { get; set; }

        public string City { get; set; }

        public string Area { get; set; }

        public string AreaId { get; set; }

        public string Address { get; set; }

        public string Postalcode { get; set; }

        public string Phone { get; set; }

        public string MobilePhone { get; set; }

        public string Email { get; set; }

        public string TransferId { get; set; }

        public string TransferWay { get; set; }

        /// <summary>
        /// ExpressCompanyId is an int, while TransferId and AreaId are strings; keep these types
        /// when mapping to storage.
        /// </summary>
        public int ExpressCompanyId { get; set; }

        public bool CallBefore { get; set; }

        public string ReceiveTime { get; set; }

        public string Comment { get; set; }

        public bool IsCasing { get; set; }

        public string Words { get; set; }

        /// <summary>
        /// SendHouseSign is an int, of the same type as the property with this name on
        /// OrderBatchHead.
        /// </summary>
        public int SendHouseSign { get; set; }
    }
}
