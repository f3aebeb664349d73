/*
 * Carries one stock row held at a subcontract supplier for a product and size. Quality, Broken,
 * ForOrder and Unrepaired are separate int counts, and this type does not relate them to one
 * another.
 */
namespace Selnotec.Services.Logistics.Subcontract.DTO
{
    /// <summary>
    /// 委托加工供应商商品库存
    /// </summary>
    public class SubcontractStorageDTO
    {
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public string ClothesCode { get; set; }
        public string Size { get; set; }
        public string HouseCode { get; set; }
        public string QualityPos { get; set; }
        public int Quality { get; set; }
        public int Broken { get; set; }
        public int ForOrder { get; set; }
        public int Unrepaired { get; set; }
    }
}
