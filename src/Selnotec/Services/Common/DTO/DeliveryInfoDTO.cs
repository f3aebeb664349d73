/*
 * Holds a delivery address with contact numbers and the options for one shipment: receive time,
 * whether to call first, a comment, delivery type, warehouse and courier company.
 */
namespace Selnotec.Services.Common.DTO
{
    /// <summary>
    /// Delivery address and options of an application or a swap order.
    /// </summary>
    public class DeliveryInfoDTO
    {
        public string Province { get; set; }

        public string City { get; set; }

        public string Area { get; set; }

        /// <summary>
        /// Stored apart from Province, City and Area and not derived from them.
        /// </summary>
        public string AreaId { get; set; }

        public string Address { get; set; }

        public string Addressee { get; set; }

        public string Phone { get; set; }

        public string MobilePhone { get; set; }

        public string Postalcode { get; set; }

        public string ReceiveTime { get; set; }

        public bool CallBefore { get; set; }

        public string Comment { get; set; }

        public string DeliveryTypeId { get; set; }

        public string WareHouseId { get; set; }

        public string WareHouseFlag { get; set; }

        public int ExpressCompanyId { get; set; }
    }
}
