/*
 * Lists purchases that were still open at a given moment, meaning arrival was confirmed before it
 * but storing had not happened or came after it, and fetches the PurchaseDetailPlus rows for one
 * purchase. Both methods build inline SQL in a per-instance field and run it through SqlHelper.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Common;
using Selnotec.ERP.DAL;

namespace  Selnotec.ERP.DAL.Supplier
{
    public class SpanMonthPurchase : DalBase
    {
        /// <summary>
        /// Holds the SQL of the latest call; each method overwrites it before running.
        /// </summary>
        private string queryText = string.Empty;

        public DataSet GetPurchaseInfo(string datetime)
        {
            // AND binds before OR, so a row qualifies when StoreTime is NULL with a status other
            // than -1 or 2, or when it was stored after the moment with status 2. The join to
            // PurchaseDetailPlus keeps only purchases that have detail rows, and GROUP BY folds
            // the repeats into one row per purchase.
            this.queryText = "SELECT p.PurchaseCode, \n       p.HouseCode, \n       p.SupplierID, \n       p.SupplierName, \n       p.HeTong, \n       p.PriceSum, \n       p.ArriveConfirmTime, \n       p.[Status], \n       p.StoreTime \nFROM   Purchase p, \n       PurchaseDetailPlus pdp \nWHERE  p.ArriveConfirmTime < @datetime \n       AND ( \n               ( \n                   p.StoreTime IS NULL \n                   AND p.[Status] NOT IN (-1, 2) \n                   OR (p.StoreTime > @datetime AND p.[Status] IN (2)) \n               ) \n           ) \n       AND p.PurchaseCode = pdp.PurchaseCode \nGROUP BY \n       p.PurchaseCode, \n       p.HouseCode, \n       p.SupplierID, \n       p.SupplierName, \n       p.HeTong, \n       p.PriceSum, \n       p.ArriveConfirmTime, \n       p.[Status], \n       p.StoreTime \nORDER BY \n       p.SupplierID, \n       p.HeTong, \n       p.ArriveConfirmTime";
            // The moment arrives as a string, and SQL Server converts it implicitly when comparing
            // it with the datetime columns.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, this.queryText, new SqlParameter("@datetime", datetime ?? string.Empty));

        }
        public DataSet GetPurchaseDetailPlusInfo(string purchaseCode)
        {
            // PurchaseCode is returned under the alias PurchaseCode1, and null becomes an empty
            // string.
            this.queryText = "SELECT pdp.PurchaseCode PurchaseCode1, \n       pdp.ProductCode, \n       pdp.Quality, \n       pdp.Broken, \n       pdp.CreateBy, \n       pdp.CreateTime \nFROM   PurchaseDetailPlus pdp \nWHERE  pdp.PurchaseCode = @purchaseCode";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, this.queryText, new SqlParameter("@purchaseCode", purchaseCode ?? string.Empty));
        }
    }
}
