/*
 * Holds one factory record: a string id, name, return address, contact, phone, an integer status
 * and creation and update times.
 */
using System;

namespace Selnotec.ERP.Model.Supplier
{
    /// <summary>
    /// 工厂档案
    /// </summary>
    public class Factory
    {
        public string FactoryId { get; set; }

        public string FactoryName { get; set; }

        public string BackAddress { get; set; }

        public string LinkMan { get; set; }

        public string Phone { get; set; }

        public int Status { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime UpdateTime { get; set; }
    }
}
