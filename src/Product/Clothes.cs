/*
 * Reads and updates SKU-level clothing records in SQL Server through the Data Application Block's
 * SqlHelper. The records are joined to products, brands, categories and stock data for lookups,
 * paging, exports and DTO building. Every method first writes its procedure name or SQL text into
 * the inherited sqlProcName member and then runs it, so that member only ever holds the statement
 * of the latest call. Stored-procedure calls fill cached parameter sets by position and read
 * output values back after execution. Text queries mostly bind the clothes code as a parameter,
 * though some format flags, numbers or code lists straight into the SQL. Most queries use
 * connString; exports use readOnlyConnString, and the own-brand lookups and redeploy locks use a
 * separate Belvenix connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Common.Data;
using Selnotec.PMethod;
using Selnotec.Services.Products.DTO;

namespace Selnotec.ERP.DAL.Product
{
    public class Clothes : DalBase
    {
        #region SQL

        /// <summary>
        /// SKU export template: {0} takes an optional WHERE clause, and the right('000000'+...)
        /// expression pads the serial code to six digits (42 becomes 000042). CategoryCode must
        /// stay the last column, because GetExportingData drops it by position after filtering.
        /// </summary>
        private const string ExportSKUSql =
            @"select c.ClothesCode 编码,p.ProductName 品名,b.Brand 品牌,np.DevelopId 开发款号,c.Size 尺寸,
c.BarCode 条形码,right('000000'+cast(np.ProductSerialCode as varchar(6)),6) 款式ID,p.VPrice 原价,
p.CategoryCode  CategoryCode 
from Clothes c (nolock) 
JOIN Product p (nolock) ON c.ProductCode=p.ProductCode 
JOin Brand b (nolock) on p.BrandId=b.BrandId 
JOIN New_Category n (nolock) ON c.CategoryCode=n.CategoryCode 
JOIN New_ProductSerial np (nolock) ON p.ProductSerialCode=np.ProductSerialCode 
                         {0}";

        /// <summary>
        /// Product-level counterpart of ExportSKUSql with no Clothes join, so the optional filter
        /// must name p rather than c. It also ends with CategoryCode for the same positional
        /// removal.
        /// </summary>
        private const string ExportProductSql =
            @"select p.Productcode 编码,p.ProductName 品名,b.Brand 品牌,np.DevelopId 开发款号,
right('000000'+cast(np.ProductSerialCode as varchar(6)),6) 款式ID,p.VPrice 原价,p.CategoryCode  CategoryCode 
from  Product p (nolock) 
JOin Brand b (nolock) on p.BrandId=b.BrandId 
JOIN New_Category n (nolock) ON p.CategoryCode=n.CategoryCode 
JOIN New_ProductSerial np (nolock) ON p.ProductSerialCode=np.ProductSerialCode 
                         {0}";

        /// <summary>
        /// Column names here are the ones ConvertDataReaderToSkuDto reads by name. The left join to
        /// PointChangeProduct leaves MoneyWithPointExchange null when the product has no
        /// point-exchange price.
        /// </summary>
        private const string GetSkuByIdSql =
            @"select ClothesCode,ClothesName,c.ProductCode as ProductCode,Unit,Color,
Size,Sex,c.ForOrder as ForOrder,XPrice, BarCode, c.IsOff as IsOff,OnlineTime,c.sprice,IsDuanma ,
IsSpe,Unit,Points,pcp.Price as MoneyWithPointExchange,SalesFlag,p.BrandId BrandId
from Clothes c join Product p on c.ProductCode=p.Productcode 
left outer join PointChangeProduct pcp on pcp.ProductCode=p.Productcode 
where ClothesCode=@ClothesCode";

        /// <summary>
        /// Lists sales categories through the product-to-category link table, so every SKU of a
        /// product shares the same categories.
        /// </summary>
        private const string GetSalesCategoryOfSkuSql =
            @"select pc.PCID,pc.CategoryName 
from W_ProductCategorys pc,W_ProductsAndCategorys pac ,Clothes c 
where pc.PCID=pac.PCID and  c.ProductCode=pac.ProductCode and c.ClothesCode=@ClothesCode";

        /// <summary>
        /// {0} receives an already-quoted IN list of product codes. Rows are ordered by product and
        /// then SKU, and CategoryCode is kept for the in-memory filtering in GetExportData.
        /// </summary>
        private const string ExportSearchResultSql = @"SELECT p.ProductCode '产品编码', c.ClothesCode 'SKU编码',p.ProductName 品名,b.Brand 品牌,np.DevelopId 开发款号,c.Size 尺寸,
            c.BarCode 条形码,
            right('000000'+cast(np.ProductSerialCode as varchar(6)),6) 款式ID,p.VPrice 原价
            ,p.CategoryCode   
            from Clothes c (nolock) 
            JOIN Product p (nolock) ON c.ProductCode=p.ProductCode 
            JOin Brand b (nolock) on p.BrandId=b.BrandId 
            JOIN New_Category n (nolock) ON c.CategoryCode=n.CategoryCode 
            JOIN New_ProductSerial np (nolock) ON p.ProductSerialCode=np.ProductSerialCode 
            WHERE p.ProductCode IN ({0}) ORDER BY p.ProductCode,c.ClothesCode";

        /// <summary>
        /// Style 120 in a varchar(10) keeps only the yyyy-mm-dd part of PurchaseTime. The inner
        /// join to the storage view drops any requested SKU that has no stock row there.
        /// </summary>
        private const string GetClothesBySkuListSql =
            @"SELECT  c.ProductCode,[Size],ClothesCode,c.StatusID as StatusID,StatusName,PurchaseNum,BarCode,
            convert(varchar(10),PurchaseTime,120) as PurchaseTime,IsOff,IsShow,总库存量,总可分配量,调拨在途,
            北京可分配,北京库存,北京调拨在途,
            上海可分配,上海库存,上海调拨在途,
            广州可分配,广州库存,广州调拨在途 
            FROM Clothes c 
            inner join View_zxjStorageResult v on c.ClothesCode=v.编码 
            left outer join ProductStatus s on  c.StatusID=s.StatusID 
            WHERE ClothesCode in ({0})";
        #endregion
        /// <summary>
        /// Parameters are assigned by index, so this order must match the declaration order of
        /// ProcClothesInsert; adding or reordering procedure parameters silently misassigns values.
        /// </summary>
        public void Add(string pClothesCode, string pProductCode, string pMaterail, string pColor, string pSize,
                        string pSex, string pTech, string pStyle, string pSpec, decimal pXPrice, int statusID,
                        bool isOff)
        {
            sqlProcName = "ProcClothesInsert";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, sqlProcName);
            parms[0].Value = pClothesCode;
            parms[1].Value = pProductCode;
            parms[2].Value = pMaterail;
            parms[3].Value = pColor;
            parms[4].Value = pSize;
            parms[5].Value = pSex;
            parms[6].Value = pTech;
            parms[7].Value = pStyle;
            parms[8].Value = pSpec;
            parms[9].Value = pXPrice;
            parms[10].Value = statusID;
            parms[11].Value = isOff;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlProcName, parms);
        }


        /// <summary>
        /// Index 1 is read after execution as the procedure's output value, which is converted to
        /// bool: a nonzero count of matching codes means the code already exists.
        /// </summary>
        public bool IsExists(string code)
        {
            sqlProcName = "ProcClothesCheckExists";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, sqlProcName);
            parms[0].Value = code;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlProcName, parms);
            //相同编码个数大于0表示已存在
            return Convert.ToBoolean(parms[1].Value);
        }

        /// <summary>
        /// 衣服查询
        /// </summary>
        /// <param name="pClothesCode">衣服编码</param>
        /// <returns>Clothes SqlDataReader</returns>
        public SqlDataReader View(string pClothesCode, bool IsInc)
        {
            // The returned reader holds an open connection, so the caller must close or dispose
            // it.
            sqlProcName = "ProcClothesView";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, sqlProcName);
            parms[0].Value = pClothesCode;
            parms[1].Value = IsInc;
            return SqlHelper.ExecuteReader(connString, CommandType.StoredProcedure, sqlProcName, parms);
        }

        public SqlDataReader ViewByBarCode(string barCode)
        {
            // A null barcode is sent as an empty string, so a value is always bound and only rows
            // with an empty barcode could match.
            sqlProcName =
                "Select c.ClothesCode,c.ProductCode,p.productName,c.size from Clothes as c(nolock),Product as p(nolock) where c.productCode=p.productCode and c.barcode=@BarCode";
            return SqlHelper.ExecuteReader(connString, CommandType.Text, sqlProcName,
                                           new SqlParameter("@BarCode", barCode ?? string.Empty));
        }

        public SqlDataReader SimpleView(string clothesCode)
        {
            // Returns a live reader joined to Product; with no matching code it is simply empty.
            sqlProcName =
                "select ProductName,Unit,Size from  Clothes c,Product p where p.Productcode=c.Productcode and c.ClothesCode=@ClothesCode";
            return SqlHelper.ExecuteReader(connString, CommandType.Text, sqlProcName,
                                           new SqlParameter("@ClothesCode", clothesCode ?? string.Empty));
        }

        /// <summary>
        /// Select the clothes info by product id
        /// </summary>
        /// <param name="pProductCode">the product id</param>
        /// <returns>Clothes info DataSet</returns>
        public DataSet GetAllSize(string pProductCode)
        {
            sqlProcName = "ProcClothesSelectSizeByProductCode";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, sqlProcName);
            parms[0].Value = pProductCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sqlProcName, parms);
        }

        /// <summary>
        /// Select the clothes info by product id
        /// </summary>
        /// <param name="pProductCode">the product id</param>
        /// <returns>Clothes info with stock number DataSet</returns>
        public DataSet GetAllSizeWithStock(string pProductCode)
        {
            sqlProcName = "ProcClothesSelectByProductCodeWithStock";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, sqlProcName);
            parms[0].Value = pProductCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sqlProcName, parms);
        }

        /// <summary>
        /// Indices 3 and 4 are output parameters, the total record count and the page count. They
        /// are valid only after ExecuteDataset has returned.
        /// </summary>
        public DataSet PagingAllByDirCode(string pDirCode, int pageSize, int pageNo, out int records, out int pages)
        {
            sqlProcName = "ProcClothesPagingAllByDirCode";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, sqlProcName);
            parms[0].Value = pDirCode;
            parms[1].Value = pageSize;
            parms[2].Value = pageNo;
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sqlProcName, parms);
            records = Convert.ToInt32(parms[3].Value);
            pages = Convert.ToInt32(parms[4].Value);
            return ds;
        }

        /// <summary>
        /// 预警查询
        /// </summary>
        /// <returns>Clothes alarm DataSet</returns>
        public DataSet ListAlarm()
        {
            // Takes no parameters, so no cached parameter set is fetched.
            sqlProcName = "ProcClothesListAlarm";
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sqlProcName);
        }

        /// <summary>
        /// The condition string is passed through unchanged to the procedure, which builds the
        /// filter from it; the record and page totals come back in the same output slots as
        /// PagingAllByDirCode.
        /// </summary>
        public DataSet PagingByCondition(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            sqlProcName = "ProcClothesPagingByCondition";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, sqlProcName);
            parms[0].Value = condition;
            parms[1].Value = pageSize;
            parms[2].Value = pageNo;
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sqlProcName, parms);
            records = Convert.ToInt32(parms[3].Value);
            pages = Convert.ToInt32(parms[4].Value);
            return ds;
        }

        public void UpdateStatus(string clothesCode, int status)
        {
            // The integer status is formatted into the SQL text, while the code stays a bound
            // parameter.
            sqlProcName = "update Clothes set StatusID={0} where ClothesCode=@ClothesCode";
            sqlProcName = string.Format(sqlProcName, status);
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sqlProcName,
                                      new SqlParameter("@ClothesCode", clothesCode ?? string.Empty));
        }


        public void UpdatePurchasePlan(string clothesCode, int planNum, DateTime planTime)
        {
            // ToString("s") yields the sortable yyyy-MM-ddTHH:mm:ss form, which SQL Server reads
            // the same way under any language or date-format setting.
            sqlProcName = "Update Clothes set PurchaseNum={0},PurchaseTime='{1}' where ClothesCode=@ClothesCode";
            sqlProcName = string.Format(sqlProcName, planNum, planTime.ToString("s"));
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sqlProcName,
                                      new SqlParameter("@ClothesCode", clothesCode ?? string.Empty));
        }

        /// <summary>
        /// 补货计划更新
        /// </summary>
        /// <param name="dt"></param>
        public void UpdatePurchasePlanDataTable(DataTable dt)
        {
            // SqlDataAdapter.Update runs only UpdateCommand here, one execution per Modified row.
            // Because no InsertCommand or DeleteCommand is set, a table containing added or
            // deleted rows makes Update throw. The adapter opens and closes the connection itself.
            SqlDataAdapter updateda = new SqlDataAdapter();
            SqlCommand updatecmd = new SqlCommand();
            SqlConnection conn = new SqlConnection(connString);
            updatecmd.Connection = conn;
            updatecmd.CommandText =
                "Update Clothes set PurchaseNum=@PurchaseNum,PurchaseTime=@PurchaseTime where ClothesCode=@ClothesCode";
            updatecmd.CommandType = CommandType.Text;
            SqlParameter parm = new SqlParameter("@ClothesCode", SqlDbType.VarChar, 20);
            parm.SourceColumn = "ClothesCode";
            // Binding the key to the Original row version means a row whose ClothesCode was edited
            // in the table still updates the record it was loaded from.
            parm.SourceVersion = DataRowVersion.Original;
            updatecmd.Parameters.Add(parm);
            updatecmd.Parameters.Add(new SqlParameter("@PurchaseNum", SqlDbType.Int, 4, "PurchaseNum"));
            // PurchaseTime is sent as text of up to 10 characters, so the column values should be
            // in a form SQL Server can convert, such as yyyy-mm-dd.
            updatecmd.Parameters.Add(new SqlParameter("@PurchaseTime", SqlDbType.VarChar, 10, "PurchaseTime"));
            updateda.UpdateCommand = updatecmd;
            updateda.Update(dt);

            return;
        }

        public void UpdateIsOff(string clothesCode, bool isOff)
        {
            // Two statements run in one batch: the first sets IsOff, and the second stamps
            // OnlineTime only when the item is now on (IsOff=0) and has never been stamped. Going
            // off and then on again keeps the first online time.
            sqlProcName =
                "UPDATE Clothes SET IsOff={0} WHERE ClothesCode=@ClothesCode  update Clothes set OnlineTime=getdate() where ClothesCode=@ClothesCode and IsOff=0 and OnlineTime is null";
            // The bool becomes 1 or 0 so it formats as a valid bit literal.
            sqlProcName = string.Format(sqlProcName, Convert.ToInt32(isOff));
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sqlProcName,
                                      new SqlParameter("@ClothesCode", clothesCode ?? string.Empty));
            return;
        }

        public void UpdateIsShow(string clothesCode, bool isShow)
        {
            // Same pattern as UpdateIsOff without any timestamp; isShow is written as 1 or 0.
            sqlProcName = "UPDATE Clothes SET isShow={0} WHERE ClothesCode=@ClothesCode";
            sqlProcName = string.Format(sqlProcName, Convert.ToInt32(isShow));
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sqlProcName,
                                      new SqlParameter("@ClothesCode", clothesCode ?? string.Empty));
            return;
        }


        public DataTable GetExportingData(bool includeSKU, bool onlineOnly, IList<string> productCategories)
        {
            // The filter is chosen by both flags: onlineOnly with includeSKU gives " where
            // c.IsOff=0", onlineOnly alone gives " where p.IsOff=0", and without onlineOnly
            // nothing is added and every row is exported.
            sqlProcName = string.Format(includeSKU ? ExportSKUSql : ExportProductSql,
                                        onlineOnly ? includeSKU ? " where c.IsOff=0" : " where p.IsOff=0" : "");
            DataTable dt = SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, sqlProcName).Tables[0];
            // A null category list skips filtering, so all categories are exported.
            if (productCategories != null)
            {
                // Select returns a snapshot array, which lets rows be removed afterwards without
                // changing the collection being enumerated.
                DataRow[] toRemoves = dt.Select(string.Format("CategoryCode not in ({0})",
                                                              Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(
                                                                  productCategories)));
                foreach (DataRow row in toRemoves)
                {
                    dt.Rows.Remove(row);
                }
            }
            // This must run after the category filter, which still needs CategoryCode; it removes
            // that trailing column so it is not exported.
            dt.Columns.RemoveAt(dt.Columns.Count - 1);
            return dt;
        }

        /// <summary>
        /// Returns true when at least one of the listed codes is flagged IsSpe=1 in View_Clothes.
        /// </summary>
        public bool HadSpec(string codes)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            List<string> names = new List<string>();
            // Each comma-separated part becomes its own parameter, @Code0, @Code1 and so on. For
            // example "'A1', 'B''2'" binds A1 and B'2. A null input yields one empty-string
            // parameter.
            foreach (string part in (codes ?? string.Empty).Split(','))
            {
                string name = "@Code" + parms.Count;
                names.Add(name);
                parms.Add(new SqlParameter(name, SqlDbType.VarChar) { Value = UnquoteCode(part) });
            }
            sqlProcName = "select count(0) from View_Clothes where IsSpe=1 and clothescode in (" +
                          string.Join(",", names.ToArray()) + ")";
            object result = SqlHelper.ExecuteScalar(connString, CommandType.Text, sqlProcName, parms.ToArray());
            // The count is converted to bool, so any nonzero count gives true and zero gives
            // false.
            return result != null && Convert.ToBoolean(result);
        }

        /// <summary>
        /// Trims the part and, only when it is wrapped in single quotes, strips them and turns
        /// doubled quotes into single ones: " 'O''K' " becomes O'K. Unquoted text comes back
        /// trimmed, and a lone quote character is left as is.
        /// </summary>
        private static string UnquoteCode(string part)
        {
            string code = part.Trim();
            if (code.Length >= 2 && code[0] == '\'' && code[code.Length - 1] == '\'')
            {
                code = code.Substring(1, code.Length - 2).Replace("''", "'");
            }
            return code;
        }

        public decimal GetFinalPrice(string clothesCode)
        {
            // When sPrice is NULL the comparison is unknown, so the CASE falls through to XPrice.
            // Otherwise the lower of the two prices is returned.
            sqlProcName =
                "Select Case when sPrice<XPrice then sPrice else XPrice end as finalPrice from Clothes Where ClothesCode=@ClothesCode";
            object o = SqlHelper.ExecuteScalar(connString, CommandType.Text, sqlProcName,
                                               new SqlParameter("@ClothesCode", clothesCode ?? string.Empty));
            // No matching row gives a null scalar, which is returned as 0.
            return o == null ? 0 : Convert.ToDecimal(o);
        }

        public DataTable GetMaterial()
        {
            sqlProcName =
                "select ClothesCode,ProductName,Size from Product p,Clothes c where p.ProductCode=c.ProductCode and RootCode='9'";
            // Returns only the first table of the result set.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sqlProcName).Tables[0];
        }


        /// <summary>
        /// Sets IsOff and StatusId together. Unlike UpdateIsOff, it stamps OnlineTime whenever the
        /// stored value is null or equals the 1900-01-01 default, even when setting the item off.
        /// </summary>
        public void UpdateStatus(string clothesCode, bool isOff, int statusId)
        {
            sqlProcName = @"update Clothes set IsOff={0},StatusId={1},OnlineTime=
                (case when Onlinetime is null or OnlineTime='1900-01-01 00:00:00.000' then getdate() 
                else OnlineTime end)
                where ClothesCode=@ClothesCode ";
            sqlProcName = string.Format(sqlProcName, Convert.ToInt32(isOff), statusId);
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sqlProcName,
                                      new SqlParameter("@ClothesCode", clothesCode ?? string.Empty));
        }

        /// <summary>
        /// 更新商品是否上架/下架的时间
        /// </summary>
        /// <param name="clothesCode">商品编码</param>
        /// <param name="isOff">商品上架[0]/下架[1]</param>
        public void UpdateLatestIsOnOffTime(string clothesCode, bool isOff)
        {
            // isOff true stamps LatestIsOffTime and false stamps LatestIsOnTime; the other column
            // is left untouched.
            sqlProcName = isOff
                              ? " UPDATE Clothes SET LatestIsOffTime = GETDATE() WHERE  ClothesCode =@ClothesCode "
                              : " UPDATE Clothes SET LatestIsOnTime = GETDATE() WHERE  ClothesCode =@ClothesCode ";
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sqlProcName,
                                      new SqlParameter("@ClothesCode", clothesCode ?? string.Empty));
        }

        public DataTable GetOrderAllowedSize(string clothesCode)
        {
            // Returns every SKU of the same product as the given code, including that code itself.
            // An unknown code makes the subquery yield NULL, so the table is empty.
            sqlProcName =
                @"select ClothesCode,Size from Clothes where ( ProductCode=(select ProductCode from Clothes where ClothesCode=@ClothesCode) 
) order by ClothesCode";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sqlProcName,
                                            new SqlParameter("@ClothesCode", clothesCode ?? string.Empty)).Tables[0];
        }

        /// <summary>
        /// Same positional and output-parameter layout as PagingByCondition, run against
        /// ProcClothesSelfPagingByCondition.
        /// </summary>
        public DataSet PagingSelfSuitByCondition(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            sqlProcName = "ProcClothesSelfPagingByCondition";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, sqlProcName);
            parms[0].Value = condition;
            parms[1].Value = pageSize;
            parms[2].Value = pageNo;
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sqlProcName, parms);
            records = Convert.ToInt32(parms[3].Value);
            pages = Convert.ToInt32(parms[4].Value);
            return ds;
        }
        /// <summary>
        /// Identical in shape to PagingSelfSuitByCondition; only the procedure name differs.
        /// </summary>
        public DataSet PagingSelfSuitByWebCondition(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            sqlProcName = "ProcClothesSelfPagingByWebCondition";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, sqlProcName);
            parms[0].Value = condition;
            parms[1].Value = pageSize;
            parms[2].Value = pageNo;
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sqlProcName, parms);
            records = Convert.ToInt32(parms[3].Value);
            pages = Convert.ToInt32(parms[4].Value);
            return ds;
        }
        public decimal GetXPrice(string clothesCode)
        {
            sqlProcName = "Select XPrice from Clothes Where ClothesCode=@ClothesCode";
            object o = SqlHelper.ExecuteScalar(connString, CommandType.Text, sqlProcName,
                                               new SqlParameter("@ClothesCode", clothesCode ?? string.Empty));
            // Returns 0 when the code does not exist. Unlike GetFinalPrice, sPrice is ignored.
            return o == null ? 0 : Convert.ToDecimal(o);
        }

        public DataSet GetSizeBySerialId(int serialId)
        {
            // The serial id is bound to the first parameter of the cached parameter set.
            sqlProcName = "ProcSizeSelectBySerialId";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, sqlProcName);
            parms[0].Value = serialId;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sqlProcName, parms);
        }

        public DataSet GetSizeByProductId(string productId)
        {
            sqlProcName = "ProcSizeSelectByProductId";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, sqlProcName);
            parms[0].Value = productId;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sqlProcName, parms);
        }

        /// <summary>
        /// 获取商品的属性
        /// </summary>
        /// <param name="clothesId">商品编码</param>
        /// <param name="propertyName">属性名</param>
        /// <returns>属性值</returns>
        public string GetPropertyValue(string clothesId, string propertyName)
        {
            // Both joins are left joins, so any existing SKU yields a row: InputValue is NULL when
            // the category has no such property or the serial has no value for it.
            sqlProcName = @"SELECT psi.InputValue
					FROM Clothes c(NOLOCK) 
					  LEFT JOIN New_Property np(NOLOCK) ON np.CategoryCode=c.CategoryCode AND np.PropertyName=@PropertyName
					  LEFT JOIN Product_Serial_Info psi(NOLOCK) ON psi.ProductSerialCode=c.productserialcode AND psi.PropertyID=np.PropertyID
					WHERE c.ClothesCode=@ClothesCode";
            // Convert.ToString turns both a missing row (null) and a NULL value (DBNull) into an
            // empty string, so callers cannot tell them apart.
            return Convert.ToString(SqlHelper.ExecuteScalar(connString, CommandType.Text, sqlProcName,
                                           new SqlParameter("@PropertyName", propertyName ?? string.Empty),
                                           new SqlParameter("@ClothesCode", clothesId ?? string.Empty)));
        }

        /// <summary>
        /// 是否自有品牌商品
        /// </summary>
        /// <param name="clothesId">商品编码标码</param>
        /// <returns>是否</returns>
        public bool IsSelnotecBrandInBelveNix(string clothesId)
        {
            sqlProcName = @"SELECT 1
					FROM Clothes c(nolock)
						JOIN Product p(nolock) ON c.ProductCode=p.ProductCode
					WHERE p.BrandID=1 AND c.ClothesCode=@ClothesCode";
            // Runs against belvenixConnString rather than connString; any returned row means true.
            object result = SqlHelper.ExecuteScalar(belvenixConnString, CommandType.Text, sqlProcName,
                                                    new SqlParameter("@ClothesCode", clothesId ?? string.Empty));

            return result != null;
        }

        /// <summary>
        /// 获取自有品牌商品,商品调拨用
        /// </summary>
        /// <returns></returns>
        public DataSet GetSelnotecBrandInBelvenix()
        {
            sqlProcName = @"SELECT c.ClothesCode,p.ProductName,c.Size,p.Unit,c.IsOff,
					crl.IsLocked,crl.LockedBy,crl.LockedTime
				FROM Clothes c(NOLOCK)
					JOIN Product p(NOLOCK) ON c.ProductCode=p.ProductCode
					LEFT JOIN ClothesRedeployLocked crl(NOLOCK) ON c.ClothesCode=crl.ClothesCode
				WHERE p.BrandID=1";
            // The left join keeps own-brand SKUs that have no lock record, and those rows carry
            // null lock columns.
            return SqlHelper.ExecuteDataset(belvenixConnString, CommandType.Text, sqlProcName);
        }

        /// <summary>
        /// 自有品牌商品自动锁定调拨,
        /// </summary>
        /// <param name="clothesCode"></param>
        /// <param name="lockedBy"></param>
        public void AutoRedeployLocked(string clothesCode, string lockedBy)
        {
            sqlProcName = "ProcSelnotecBelvenixAutoRedeployClothesLock";
            // @Rs is an output status: 1 means success, and -1, -2 and -3 map to the exceptions
            // below.
            SqlParameter rs = new SqlParameter("@Rs", SqlDbType.Int) { Direction = ParameterDirection.Output };
            SqlParameter[] parms = new SqlParameter[]
			{
				new SqlParameter("@ClothesCode",SqlDbType.NVarChar,20),
				new SqlParameter("@LockedBy",SqlDbType.NVarChar,50),
				rs
			};
            parms[0].Value = clothesCode;
            parms[1].Value = lockedBy;
            // Executes on DBConn.CurrentBelveNixConnection, not on the connection strings used by
            // the other methods.
            SqlHelper.ExecuteNonQuery(DBConn.CurrentBelveNixConnection, CommandType.StoredProcedure, sqlProcName, parms);
            int rsi = int.Parse(rs.Value.ToString());
            // Only the three known failure codes throw; any other non-1 value returns without
            // error.
            if (rsi != 1)
            {
                switch (rsi)
                {
                    case -1:
                        throw new Exception("商品已是锁定状态，不能重复锁定");
                    case -2:
                        throw new Exception("商品锁定失败");
                    case -3:
                        throw new Exception("锁定日志插入失败");
                }
            }
        }

        /// <summary>
        /// 自有品牌商品自动解锁调拨,
        /// </summary>
        /// <param name="clothesCode"></param>
        /// <param name="unLockedBy"></param>
        public void AutoRedeployUnLocked(string clothesCode, string unLockedBy)
        {
            sqlProcName = "ProcSelnotecBelvenixAutoRedeployClothesUnLock";
            // Mirrors AutoRedeployLocked: the same output status protocol, now for unlocking.
            SqlParameter rs = new SqlParameter("@Rs", SqlDbType.Int) { Direction = ParameterDirection.Output };
            SqlParameter[] parms = new SqlParameter[]
			{
				new SqlParameter("@ClothesCode",SqlDbType.NVarChar,20),
				new SqlParameter("@UnLockedBy",SqlDbType.NVarChar,50),
				rs
			};
            parms[0].Value = clothesCode;
            parms[1].Value = unLockedBy;
            SqlHelper.ExecuteNonQuery(DBConn.CurrentBelveNixConnection, CommandType.StoredProcedure, sqlProcName, parms);
            int rsi = int.Parse(rs.Value.ToString());
            // As with locking, unlisted status values pass silently.
            if (rsi != 1)
            {
                switch (rsi)
                {
                    case -1:
                        throw new Exception("商品不是锁定状态，不能进行解锁");
                    case -2:
                        throw new Exception("商品解锁失败");
                    case -3:
                        throw new Exception("解锁日志插入失败");
                }
            }
        }

        #region 根据商品编码集合获取库存信息GetClothesBySkus
        /// <summary>
        /// 根据商品编码集合获取库存信息
        /// </summary>
        /// <param name="skus"></param>
        /// <returns></returns>
        public DataSet GetClothesBySkus(IList<string> skus)
        {
            // The codes are inlined as an already-quoted list into the IN clause instead of being
            // bound as parameters.
            string query = Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(skus);
            sqlProcName = string.Format(GetClothesBySkuListSql, query);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sqlProcName);
        }
        #endregion

        #region GetSKUById

        /// <summary>
        /// Maps one row from GetSkuByIdSql. FinalPrice is SPrice when it is present and XPrice
        /// otherwise; unlike GetFinalPrice, it is not the lower of the two.
        /// </summary>
        private static SKUDTO ConvertDataReaderToSkuDto(IDataReader dr)
        {
            SKUDTO skuDto = new SKUDTO
            {
                Id = dr["ClothesCode"].ToString(),
                Name = dr["ClothesName"].ToString(),
                Unit = dr["Unit"].ToString(),
                Size = dr["Size"].ToString(),
                ProductId = dr["ProductCode"].ToString(),
                FinalPrice = dr["SPrice"] == DBNull.Value ? Convert.ToDecimal(dr["XPrice"]) : Convert.ToDecimal(dr["SPrice"]),
                IsShortInSize = Convert.ToBoolean(dr["IsDuanma"]),
                IsSpecialOffer = Convert.ToBoolean(dr["IsSpe"]),
                SalesFlag = dr["SalesFlag"].ToString(),
                Points = dr["Points"] != DBNull.Value ? Convert.ToInt32(dr["Points"]) : 0,
                BrandId = dr["BrandId"].ToString(),
            };
            // Assigned after the initializer because it falls back to FinalPrice. Convert.ToInt32
            // rounds the exchange price to a whole number, for example 12.5 becomes 12 under
            // banker's rounding.
            skuDto.MoneyWithPointExchange = dr["MoneyWithPointExchange"] != DBNull.Value ? Convert.ToInt32(dr["MoneyWithPointExchange"]) : skuDto.FinalPrice;
            return skuDto;
        }

        /// <summary>
        /// Returns null when no SKU matches. Otherwise it fills the DTO and its sales categories in
        /// two separate queries.
        /// </summary>
        public SKUDTO GetSKUById(string skuId)
        {
            SKUDTO sku = null;
            sqlProcName = GetSkuByIdSql;
            using (SqlDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, sqlProcName,
                                                              new SqlParameter("@ClothesCode", skuId ?? string.Empty)))
            {
                if (dr.Read())
                {
                    sku = ConvertDataReaderToSkuDto(dr);
                    // Runs while the first reader is still open; each SqlHelper call with a
                    // connection string opens its own connection. The category lookup uses the
                    // requested skuId, not the DTO's Id.
                    sku.SalesCategories = GetSalesCategoriesOfSku(skuId);
                }
            }
            return sku;
        }

        /// <summary>
        /// Always returns a list, which is empty when the SKU has no categories.
        /// </summary>
        private IList<SalesCategoryDTO> GetSalesCategoriesOfSku(string skuId)
        {
            List<SalesCategoryDTO> result = new List<SalesCategoryDTO>();
            sqlProcName = GetSalesCategoryOfSkuSql;
            using (SqlDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, sqlProcName,
                                                              new SqlParameter("@ClothesCode", skuId ?? string.Empty)))
            {
                while (dr.Read())
                {
                    // Reads by ordinal, so it depends on PCID and CategoryName staying the first
                    // two columns of GetSalesCategoryOfSkuSql.
                    result.Add(new SalesCategoryDTO { Id = dr[0].ToString(), Name = dr[1].ToString() });
                }
            }
            return result;
        }

        #endregion

        public DataTable GetExportData(IList<string> productIds, IList<string> productCategories, bool canViewAllCategories)
        {
            // Product codes are inlined into the IN list, and the query runs on the read-only
            // connection.
            sqlProcName = string.Format(ExportSearchResultSql, Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(productIds));
            DataTable dt = SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, sqlProcName).Tables[0];
            // Clone copies only the schema, so result starts empty with the same columns,
            // CategoryCode included.
            DataTable result = dt.Clone();
            if (productCategories != null)
            {
                // Filtering applies only when categories are given and the caller may not view all
                // of them; in every other case the full table is returned.
                if (!canViewAllCategories)
                {
                    DataRow[] toAdds = dt.Select(string.Format("CategoryCode in ({0})",
                                                               Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(
                                                                   productCategories)));
                    foreach (DataRow row in toAdds)
                    {
                        result.ImportRow(row);
                    }
                    // Returns just the rows whose CategoryCode is in the allowed list, imported
                    // into the schema copy.
                    return result;
                }
            }
            return dt;
        }

    }
}
