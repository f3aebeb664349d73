/*
 * A data holder for one customer service task, with its nested status values and its product
 * suggestions; it has no behaviour. ProductSuggests is null and OffTime is DateTime.MinValue until
 * they are set.
 */
using System;
using System.Collections.Generic;

namespace Selnotec.ERP.Model.CS
{
    /// <summary>
    /// A customer service task (OrderTask) with its product suggestions.
    /// </summary>
    public class CSWorkInfo
    {
        /// <summary>
        /// Status of a task (OrderTask.TaskStatus).
        /// </summary>
        public enum TaskStatus
        {
            /// <summary>
            /// The explicit numbers are what the task status column stores. Any other number can
            /// still be cast to TaskStatus but has no name.
            /// </summary>
            Handling = 2,
            Resolved = 10
        }

        public long ID { get; set; }

        public string CategoryID { get; set; }

        public string Title { get; set; }

        public long FormCode { get; set; }

        public string Problem { get; set; }

        public int Level { get; set; }

        public string Advice { get; set; }

        public string ToDept { get; set; }

        public string CurrentExecutor { get; set; }

        public DateTime OffTime { get; set; }

        public string Creator { get; set; }

        public string ContactWay { get; set; }

        public int OrderType { get; set; }

        public string Phone { get; set; }

        public int SalesType { get; set; }

        public string UserName { get; set; }

        public string TrueName { get; set; }

        public string Address { get; set; }

        public string UpwardType { get; set; }

        public string Sex { get; set; }

        public string CallPhone { get; set; }

        public List<CsWorkProductSuggest> ProductSuggests { get; set; }
    }
}
