/*
 * Holds one deduction period of a contract, with its rate.
 */
using System;

namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 合同返点
    /// </summary>
    public class ContractPromotionInfo
    {
        /// <summary>
        /// The private setter means only SetId changes Id, so it reads 0 until SetId is called.
        /// </summary>
        public int Id { get; private set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public decimal DeductionRate { get; set; }

        /// <summary>
        /// 设置保存后得到的返点编号
        /// </summary>
        public void SetId(int id)
        {
            Id = id;
        }
    }
}
