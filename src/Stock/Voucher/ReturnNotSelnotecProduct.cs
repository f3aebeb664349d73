/*
 * Reads and maintains the non-Selnotec products recorded against returns. It offers a lookup of
 * product codes, one insert, two listing queries and three soft deletes. Reads go through
 * connString and writes through CurrentConnection. The deletes only set status to -1, so the
 * listing queries, which keep status=1, stop showing those rows.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    public class ReturnNotSelnotecProduct:DalBase
    {
        /// <summary>
        /// 获取所有二方商品类型
        /// </summary>
        public DataTable GetProductCodes()
        {
            // Returns all rows of the code table with no filter. The listing queries below
            // inner-join this same table, so a product whose code is missing here never appears in
            // them.
            sql = "select code,description from NotSelnotecProductCode";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql).Tables[0];

        }
        /// <summary>
        /// 增加二方产品
        /// </summary>
        public bool AddProducts( string returnsId,long orderId, int returnType, string productCode, string productName, int qty,string oper,string acceptCode,string houseCode )
        {
             
            // With a null or empty returnsId, the ReturnsCode column name and its @ReturnsCode
            // placeholder are both dropped, which keeps the column and value lists aligned. The
            // row is then tied only to orderId.
            string returnCode=string.IsNullOrEmpty(returnsId)?"":"ReturnsCode,";
            string returnsCode=string.IsNullOrEmpty(returnsId)?"":"@ReturnsCode,";
            // New rows start at status 1, which the listing queries and deletes treat as active,
            // and oper fills both CreateBy and UpdateBy. orderId and qty are written into the text
            // as numbers and returnType as a quoted literal, so a returnType of 2 becomes '2'.
            sql = "insert into ReturnNotSelnotecProduct(" + returnCode+ "OrderCode,ReturnType,Status,ProductCode,ProductName,Qty,CreateBy,UpdateBy,acceptCode,houseCode) values(" + returnsCode+ orderId + ",'"+returnType+"',1,@ProductCode,@ProductName," + qty + ",@Oper,@Oper,@AcceptCode,@HouseCode)";
            int result = SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sql,
                new SqlParameter("@ReturnsCode", returnsId ?? string.Empty),
                new SqlParameter("@ProductCode", productCode ?? string.Empty),
                new SqlParameter("@ProductName", productName ?? string.Empty),
                new SqlParameter("@Oper", oper ?? string.Empty),
                new SqlParameter("@AcceptCode", acceptCode ?? string.Empty),
                new SqlParameter("@HouseCode", houseCode ?? string.Empty));
            // True when the insert affected at least one row.
            return result>0;
        }
        /// <summary>
        /// 根据退货单获取二方商品列表
        /// </summary>
        public DataTable GetProductsByReturnsId(string returnsId)
        {
            // Only active rows whose code exists in NotSelnotecProductCode are listed; Qty comes
            // back as amount.
            sql = "SELECT rnvp.autoId,rnvp.ProductCode,nvpc.Description,\r\n"
+"rnvp.ProductName,rnvp.Qty AS amount\r\n  FROM ReturnNotSelnotecProduct rnvp JOIN NotSelnotecProductCode nvpc\r\nON rnvp.ProductCode=nvpc.Code where rnvp.ReturnsCode=@ReturnsCode and rnvp.status=1";
            // A null returnsId is sent as an empty string, so it matches only rows stored with an
            // empty ReturnsCode.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql,
                new SqlParameter("@ReturnsCode", returnsId ?? string.Empty)).Tables[0];
        }
        /// <summary>
        /// 根据订单获取二方商品列表
        /// </summary>
        public DataTable GetProductsByFormCode(long formCode)
        {
            // formCode is compared numerically with OrderCode and, as quoted text, with
            // acceptCode; a formCode of 1001 yields OrderCode=1001 or acceptCode='1001'.
            sql = "SELECT rnvp.autoId,rnvp.ProductCode,nvpc.Description,\r\n"
+"rnvp.ProductName,rnvp.Qty AS amount\r\n  FROM ReturnNotSelnotecProduct rnvp JOIN NotSelnotecProductCode nvpc\r\nON rnvp.ProductCode=nvpc.Code where (rnvp.OrderCode=" + formCode + " or rnvp.acceptCode='" + formCode + "' ) and rnvp.status=1";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql).Tables[0];
        }
        /// <summary>
        /// 根据退货单和商品删除
        /// </summary>
        public bool DelByReturnAndProduct(string returnsId,string productCode)
        {
            // Soft delete of the active rows for this return and product. Rows already at -1 are
            // not matched, so a second call returns false.
            sql = "update ReturnNotSelnotecProduct set status=-1 where ReturnsCode=@ReturnsCode and status=1 and productCode=@ProductCode";
            return SqlHelper.ExecuteNonQuery(CurrentConnection,CommandType.Text,sql,
                new SqlParameter("@ReturnsCode", returnsId ?? string.Empty),
                new SqlParameter("@ProductCode", productCode ?? string.Empty))>0;
        }
        /// <summary>
        /// 根据快递单和商品删除
        /// </summary>
        public bool DelByFormCodeAndProduct(long formCode, string productCode)
        {
            // Same soft delete, keyed by OrderCode instead of ReturnsCode; unlike
            // GetProductsByFormCode, acceptCode is not checked here.
            sql = "update ReturnNotSelnotecProduct set status=-1 where OrderCode=" + formCode + " and status=1 and productCode=@ProductCode";
            return SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sql,
                new SqlParameter("@ProductCode", productCode ?? string.Empty)) > 0;
        }
       /// <summary>
       /// 根据ID删除
       /// </summary>
        public bool DelById(Int64 id)
        {
            // There is no status condition, so calling this again on an already deleted id still
            // affects the row and returns true. Only an AutoId with no row yields false.
            sql = "update ReturnNotSelnotecProduct set status=-1 where AutoId=" + id;
            return SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sql) > 0;
        }

    }
}
