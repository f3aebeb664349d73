/*
 * Keeps the materials that make up a product, keyed by product code prefix. Rows are added one at
 * a time, removed per prefix, and listed with data joined from the product and clothes tables.
 * Null strings are sent to the database as empty strings rather than as nulls.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DBHelper=Microsoft.ApplicationBlocks.Data.SqlHelper;
using Selnotec.ERP.Model.Product;

namespace Selnotec.ERP.DAL.Product
{
    public class ProductMaterial : DalBase
    {
        public void Insert(ProductMaterialInfo info)
        {
            sql = @"INSERT INTO ProductMaterial(ProductCodePrefix,MaterialCode,Amount,Scale)
VALUES(@ProductCodePrefix,@MaterialCode,@Amount,@Scale)";
            // Amount and Scale are cast to object so the (name, value) constructor is chosen.
            // Without the cast, a literal or constant 0 would bind to the SqlDbType overload
            // instead.
            DBHelper.ExecuteNonQuery(connString, CommandType.Text, sql,
                                     new SqlParameter("@ProductCodePrefix", (object)info.ProductCodePrefix ?? string.Empty),
                                     new SqlParameter("@MaterialCode", (object)info.MaterialCode ?? string.Empty),
                                     new SqlParameter("@Amount", (object)info.Amount),
                                     new SqlParameter("@Scale", (object)info.Scale));
        }
        /// <summary>
        /// 清空原材料
        /// </summary>
        /// <param name="codePrefix"></param>
        public void Clear(string codePrefix)
        {
            sql = @"delete from ProductMaterial where ProductCodePrefix=@ProductCodePrefix";
            DBHelper.ExecuteNonQuery(connString, CommandType.Text, sql,
                                     new SqlParameter("@ProductCodePrefix", (object)codePrefix ?? string.Empty));
        }
        /// <summary>
        /// 产品组成
        /// </summary>
        /// <param name="codePrefix"></param>
        /// <returns></returns>
        public List<ProductMaterialInfo> ListByProduct(string codePrefix)
        {
            // Inner joins mean a material is left out of the list when its code has no Clothes
            // row, or when its clothes row has no Product row.
            sql = @"select MaterialCode,ProductName,Amount,Scale  from ProductMaterial m,Product p,Clothes c where m.MaterialCode=
c.ClothesCode and c.ProductCode=p.ProductCode and ProductCodePrefix=@ProductCodePrefix";
            List<ProductMaterialInfo> lst = new List<ProductMaterialInfo>();
            using (IDataReader dr = DBHelper.ExecuteReader(connString, CommandType.Text, sql,
                                                           new SqlParameter("@ProductCodePrefix", (object)codePrefix ?? string.Empty)))
            {
                while (dr.Read())
                {
                    ProductMaterialInfo info = new ProductMaterialInfo();
                    // The prefix comes from the argument, not the row. A null argument therefore
                    // yields items with a null prefix, even though the query ran with an empty
                    // string.
                    info.ProductCodePrefix = codePrefix;
                    info.MaterialCode = dr["MaterialCode"].ToString();
                    // Direct casts require Amount to be an int column and Scale to be a decimal
                    // column; a null in either throws.
                    info.Amount = (int)dr["Amount"];
                    info.Scale = (decimal)dr["Scale"];
                    lst.Add(info);
                }
            }
            return lst;
        }
    }
}
