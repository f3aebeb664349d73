/*
 * Records one process-log step of an inbound batch: its type, time and operator, tied to the batch
 * by BatchId.
 */
using System;

namespace Selnotec.Services.Manufacture.Purchase.DTO
{
    /// <summary>
    /// 入库批次流程日志
    /// </summary>
    public class PurchaseBatchProcessLogDTO
    {
        public string ProcessId { get; set; }

        public string BatchId { get; set; }

        public string ProcessType { get; set; }

        public DateTime ProcessTime { get; set; }

        public string ProcessOperator { get; set; }
    }
}
