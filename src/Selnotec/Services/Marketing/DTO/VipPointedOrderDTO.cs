using System;

namespace Selnotec.Services.Marketing.DTO
{
    /// <summary>
    /// An order's record in the VIP member area (w_vip_order).
    /// </summary>
    public class VipPointedOrderDTO
    {
        public int Id { get; set; }

        public long OrderId { get; set; }

        public bool State { get; set; }

        public int IsPoint { get; set; }

        public DateTime Addtime { get; set; }

        public int Status { get; set; }

        public bool History { get; set; }
    }
}
