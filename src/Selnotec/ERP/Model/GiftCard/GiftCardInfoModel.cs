/*
 * Holds one gift card as a flat record: face value, money used, expiry, status and use flags, with
 * no logic of its own.
 */
using System;

namespace Selnotec.ERP.Model.GiftCard
{
    /// <summary>
    /// A user's gift card with its balance and rules.
    /// </summary>
    public class GiftCardInfoModel
    {
        public string Id { get; set; }

        public string Type { get; set; }

        public decimal Denomination { get; set; }

        /// <summary>
        /// UsedMoney is stored beside Denomination; nothing here derives a remaining balance or
        /// keeps it within the face value.
        /// </summary>
        public decimal UsedMoney { get; set; }

        public DateTime ValiditUntil { get; set; }

        public string Status { get; set; }

        public string Remarks { get; set; }

        public bool IsMulti { get; set; }

        public bool AllowExp { get; set; }

        public bool AllowSpe { get; set; }

        public bool AllowTrans { get; set; }

        public decimal MoneyLimit { get; set; }
    }
}
