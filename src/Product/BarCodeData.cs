/*
 * Looks up a clothes code's product name, size and barcode with a parameterised text query and
 * wraps them in a BarcodeInfo.
 */
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Model.Product;

namespace Selnotec.ERP.DAL.Product
{
    public class BarCodeData : DalBase
    {
        public BarcodeInfo GetBarcode(string clothesCode)
        {
            // isnull turns a missing Size or Barcode into empty text, so GetString on columns 2
            // and 3 does not throw. nolock reads without taking shared locks.
            string sql = @"select T1.ClothesCode,T2.ProductName,isnull(T1.Size,'') Size,isnull(T1.Barcode,'') from Clothes (nolock) T1 
                                 inner join Product (nolock) T2 on T1.ProductCode=T2.ProductCode
                                 where T1.ClothesCode=@ClothesCode";
            BarcodeInfo temp = null;
            SqlParameter p = new SqlParameter("@ClothesCode", clothesCode);
            
            using (SqlDataReader reader = SqlHelper.ExecuteReader(connString, 
                CommandType.Text,sql,p))
            {
                // Only the first row is used. An unknown code returns a default BarcodeInfo
                // instead of null.
                if (reader.Read())
                    temp = new BarcodeInfo(reader.GetString(0), reader.GetString(1), reader.GetString(2), reader.GetString(3));
                else
                    temp = new BarcodeInfo();
            }
            return temp;
        }
    }
}
