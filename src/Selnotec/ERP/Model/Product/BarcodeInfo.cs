namespace Selnotec.ERP.Model.Product
{
    /// <summary>
    /// The barcode of a SKU, with its code, product name and size.
    /// </summary>
    public class BarcodeInfo
    {
        public BarcodeInfo()
        {
        }

        public BarcodeInfo(string clothesCode, string productName, string size, string barcode)
        {
            ClothesCode = clothesCode;
            ProductName = productName;
            Size = size;
            Barcode = barcode;
        }

        public string ClothesCode { get; set; }

        public string ProductName { get; set; }

        public string Size { get; set; }

        public string Barcode { get; set; }
    }
}
