/*
 * Reads and writes product and SKU ("clothes") rows through SqlHelper, using the SQL member and
 * connections inherited from DalBase. The batch insert path first reserves a block of product and
 * SKU numbers through a stored procedure. For each product it then formats one multi-statement
 * batch whose parameter names carry product, SKU and property index suffixes, and runs every batch
 * inside one unit of work. Most other members set SQL, bind parameters either by hand or by
 * position from SqlHelperParameterCache, and run one command; a few wrap a loop of commands in an
 * explicit SqlTransaction. The report section builds PIVOT queries whose day columns are generated
 * from a list of dates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;
using System.Data;
using Selnotec.ERP.Model;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;
using System.Data;
using Selnotec.ERP.Model;
using Selnotec.ERP.Common.Data;
using Selnotec.Services.Products;
using Selnotec.Services.Products.DTO;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.Services;

namespace Selnotec.ERP.DAL.Product
{
    /// <summary>
    /// Every method overwrites the inherited SQL member before it executes, so after a call SQL
    /// holds that call's statement or procedure name.
    /// </summary>
    public class Product : DalBase
    {  
        #region Insert
        private const string CreateProductInfoSql = @" INSERT INTO New_Product_Info(ProductSerialCode,ProductCode,PropertyID,PropertyValueID,InputValue)
    VALUES(@ProductSerialCode{0},@ProductCode{0},@PropertyID{0}_{1},@PropertyValueID{0}_{1},@InputValue{0}_{1});
    ";
        private const string InsertProductSql = @"INSERT INTO Product(ProductCode,ProductSerialCode,CategoryCode,ProductName,
BrandID,Unit,VPrice,Price,SPrice,IsOff,StatusID,Recorder,RecordTime,DirCode,Redundancy5) 
VALUES(@ProductCode{0},@ProductSerialCode{0},@categoryCode,@ProductName{0},
@BrandID{0},@Unit{0},@VPrice{0},@Price{0},@Price{0},1,6,@Recorder,getdate(),@categoryCode,@Color{0});";

        private const string InsertClothesSql = @"INSERT INTO Clothes(ClothesCode,ProductCode,Color,Size,XPrice,BarCode,StatusID,IsOff,ClothesName,
CategoryCode,Recorder,RecordTime,Productserialcode)
SELECT @ClothesCode{0}_{1},ProductCode,@Color{0}_{1},@Size{0}_{1},@XPrice{0}_{1},dbo.BarCode(@ClothesCode{0}_{1}),6,1,@ClothesName{0}_{1},
CategoryCode,@Recorder,
getdate(), ProductSerialCode
FROM Product WHERE ProductCode=@ProductCode{0};";

        private const string CreateClothesInfoSql = @"INSERT INTO New_Clothes_Info(ClothesCode,PropertyID,PropertyValueID,InputValue)
VALUES(@ClothesCode{0}_{1},@PropertyID{0}_{1}_{2},@PropertyValueID{0}_{1}_{2},@InputValue{0}_{1}_{2});";

        /// <summary>
        /// Width of generated product codes. GetCostPrice also treats any seven-character code as a
        /// product code.
        /// </summary>
        private const int ProductCodeLength = 7;
        /// <summary>
        /// Width of generated SKU codes, one digit wider than product codes.
        /// </summary>
        private const int ProductItemCodeLength = 8;

        /// <summary>
        /// Left-pads with zeros to seven characters, so 1001 becomes "0001001". PadLeft never
        /// truncates, so a number of eight or more digits comes out longer than seven characters.
        /// </summary>
        private static string BuildProductCode(int num)
        {
            string str = num.ToString();
            return str.PadLeft(ProductCodeLength,'0');
        }

        /// <summary>
        /// Same as BuildProductCode but eight characters wide, so 52 becomes "00000052".
        /// </summary>
        private static string BuildClothesCode(int num)
        {
            string str = num.ToString();
            return str.PadLeft(ProductItemCodeLength, '0');
        }

        /// <summary>
        /// 获得产品ID
        /// </summary>
        private void GetProductAndSkuId(int products,int skus,int siteId,out int baseProductId, out int baseSkuId)
        {          
            #region 标准SQL
            // Asks the stored procedure for the starting numbers of a block sized for the given
            // product and SKU counts. Add then numbers new products base+1 onward and SKUs base+1
            // onward from these two values.
            SQL = "ProcProductsGetSerial";
            List<SqlParameter> sqlParamList = new List<SqlParameter>();

            var param1 = new SqlParameter("@products", SqlDbType.Int);
            param1.Value = products;
            sqlParamList.Add(param1);

            var param2 = new SqlParameter("@skus", SqlDbType.Int);
            param2.Value = skus;
            sqlParamList.Add(param2);

            var siteParam = new SqlParameter("@siteId", SqlDbType.Int);
            siteParam.Value = siteId;
            sqlParamList.Add(siteParam);

            // Both base values come back through InputOutput parameters that are sent without an
            // input value. They are read only after ExecuteNonQuery returns.
            var param3 = new SqlParameter("@baseProductId", SqlDbType.Int);
            param3.Direction = ParameterDirection.InputOutput;
            sqlParamList.Add(param3);

            var param4 = new SqlParameter("@baseSku", SqlDbType.Int);
            param4.Direction = ParameterDirection.InputOutput;
            sqlParamList.Add(param4);

            // Runs on CurrentConnection, the same connection Add uses for its insert batches.
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, SQL, sqlParamList.ToArray());          
            #endregion
            // Convert.ToInt32 raises an exception on a DBNull result rather than returning zero.
            baseProductId = Convert.ToInt32(param3.Value);
            baseSkuId = Convert.ToInt32(param4.Value);            
        }

        /// <summary>
        /// Inserts a list of products with their SKUs and properties, writing the generated codes
        /// back into each DTO's Id. The list must be non-empty, since the category of products[0]
        /// is applied to every product in the call. A product that already has an Id keeps it and
        /// only gets its SKUs inserted; such a product with no SKUs is skipped entirely.
        /// </summary>
        public void Add(System.Collections.Generic.IList<ProductDTO> products, int siteId, string recorder)
        {  
            int productListCount = products.Count;
            //款型总数
            int totalSkus = 0;
            // The reservation counts every product and every SKU, including products that are
            // later skipped, so the numbers consumed below never exceed the reserved block.
            foreach (ProductDTO product in products)
            {
                totalSkus += product.SkuList.Count;            	
            }

            int baseProductId;
            int baseSkuId;
            GetProductAndSkuId(productListCount, totalSkus, siteId, out baseProductId, out baseSkuId);

            //遍历产品并插入
            int currentCycle = 0;
            // Both counters start at 1, so the first new product gets base+1, and
            // GetInsertParameters advances them by reference across products. Example: base
            // product 1000 and base SKU 5000, with two products of 2 and 3 SKUs, give products
            // 1001 and 1002. The first product's SKUs get 5001–5002 and the second's get
            // 5003–5005.
            int currentProductCounter = 1;
            int currentClothesCounter = 1;
            // The same two parameter objects are added to every product's batch. This is why the
            // SQL templates use @categoryCode and @Recorder without a suffix.
            SqlParameter catePar = new SqlParameter("@categoryCode",SqlDbType.Int,4) { Value = products[0].CategoryId };
            SqlParameter recorderPar = new SqlParameter("@Recorder", SqlDbType.NVarChar, 20) { Value = recorder };

            // All batches run inside one unit of work obtained from the service locator. Complete
            // is reached only if every batch executed without throwing.
            using (var unitOfWork = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").
                GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                foreach (ProductDTO product in products)
                {
                    // A skipped product leaves currentCycle and both counters unchanged.
                    if (!string.IsNullOrEmpty(product.Id) && product.SkuList.Count == 0)
                        continue;
                    StringBuilder sqlBuilder;
                    #region 批量插入语句
                    // Builds the batch text and its parameters for this product. It advances
                    // currentProductCounter by one and currentClothesCounter by the product's SKU
                    // count.
                    var sqlParams = GetInsertParameters(product, currentCycle, baseProductId, ref currentProductCounter,
                        baseSkuId, ref currentClothesCounter, out sqlBuilder);
                    sqlParams.Add(catePar);  
                    sqlParams.Add(recorderPar);                  
                    #endregion
                    // One round trip per product: the product row and its property rows, then each
                    // SKU and its property rows, all in a single text command.
                    SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sqlBuilder.ToString(), sqlParams.ToArray());
                    // currentCycle advances only for products actually sent, giving each batch its
                    // own suffix index.
                    currentCycle++;
                }
                unitOfWork.Complete();
            }
        }

        /// <summary>
        /// 创建Sql语句,不包括分类Id
        /// </summary>
        /// <param name="product"></param>
        /// <param name="currentCycle"></param>
        /// <param name="maxProductCode"></param>
        /// <param name="maxClothesCode"></param>
        /// <param name="productCounter">产品编码计数器</param>
        /// <param name="clothesCounter"></param>
        /// <returns></returns>
        private static List<SqlParameter> GetInsertParameters(ProductDTO product,int currentCycle,int maxProductCode,ref int productCounter, int maxClothesCode,ref int clothesCounter, out StringBuilder sqlBuilder)
        {
            // The SQL is built by appending the templates in order through string.Format, which
            // fills the suffix placeholders, while parameters with matching names are added to one
            // list. Every placeholder appended must get a parameter of the same name, or the batch
            // fails when it executes.
            sqlBuilder = new StringBuilder();
            List<SqlParameter> parameters = new List<SqlParameter>();

            int productPropertiesCount;
            // A product without an Id is new. It gets the next reserved code, maxProductCode plus
            // productCounter, and its product and property inserts are appended. The code is
            // written back to product.Id so the caller sees it after Add returns.
            if (string.IsNullOrEmpty(product.Id))
            {
                //如果产品代码为空，则产品需要入库
                product.Id = BuildProductCode(maxProductCode + productCounter);
                sqlBuilder.AppendFormat(InsertProductSql, currentCycle);
                GetProductInsertParameters(product, currentCycle, parameters);
                productPropertiesCount = 0;
                foreach (var property in product.Properties)
                {
                    // Properties are numbered from 0 in enumeration order, so cycle 2 with three
                    // properties yields the suffixes 2_0, 2_1 and 2_2.
                    sqlBuilder.AppendFormat(CreateProductInfoSql, currentCycle, productPropertiesCount);
                    GetProductInfoInsertParameters(currentCycle, parameters, productPropertiesCount, property);
                    productPropertiesCount++;
                }
            }

            //产品代码ID
            var productCode = new SqlParameter("@ProductCode" + currentCycle, SqlDbType.VarChar, 20)
            {
                Value = product.Id
            };
            // @ProductCode{cycle} is bound for new and existing products alike, because every SKU
            // insert selects its product by this code.
            parameters.Add(productCode);

            int skuCounter = 0;
            // Each SKU takes the code maxClothesCode + clothesCounter. skuCounter restarts at 0
            // for each product because it only serves parameter names, while clothesCounter keeps
            // growing across the whole call.
            foreach (var sku in product.SkuList)
            {
                sqlBuilder.AppendFormat(InsertClothesSql, currentCycle, skuCounter);
                GetClothesInsertParameters(product, sku, currentCycle, skuCounter, parameters, maxClothesCode + clothesCounter);
                var skuPropertyCounter = 0;
                foreach (var property in sku.Properties)
                {
                    // The placeholders {0}, {1} and {2} become the cycle, the SKU index and the
                    // property index.
                    sqlBuilder.AppendFormat(CreateClothesInfoSql, currentCycle, skuCounter, skuPropertyCounter);
                    GetClothesInfoInsertParameters(property, currentCycle, skuCounter, skuPropertyCounter, parameters);
                    skuPropertyCounter++;
                }
                skuCounter++;
                clothesCounter++;
            }

            // Advanced for every product passed in, including ones that already had an Id, so
            // product numbering stays within the reservation, which counted all products.
            productCounter++;
            return parameters;
        }

        /// <summary>
        /// Binds the three values of one SKU property row: the property id, the chosen value id and
        /// the free-text input (up to 200 characters). Names carry the product, SKU and property
        /// indexes.
        /// </summary>
        private static void GetClothesInfoInsertParameters(ProductPropertyValueDTO value, int i, int j, int k, List<SqlParameter> parameters)
        {
            SqlParameter[] list = {
                new SqlParameter(string.Format("@PropertyID{0}_{1}_{2}",i,j,k), SqlDbType.Int, 4),
                new SqlParameter(string.Format("@PropertyValueID{0}_{1}_{2}",i,j,k), SqlDbType.Int, 4),
                new SqlParameter(string.Format("@InputValue{0}_{1}_{2}",i,j,k),SqlDbType.NVarChar,200)
                                   
                                   };
            list[0].Value = value.PropertyId;
            list[1].Value = value.Id;
            list[2].Value = value.Value;  
            foreach (var par in list)
                parameters.Add(par);
        }

        /// <summary>
        /// Product-level counterpart of GetClothesInfoInsertParameters. The argument order differs:
        /// the property index j comes after the parameter list.
        /// </summary>
        private static void GetProductInfoInsertParameters(int i, List<SqlParameter> parameters, int j, ProductPropertyValueDTO value)
        {
            SqlParameter[] list = {
                new SqlParameter(string.Format("@PropertyID{0}_{1}",i,j), SqlDbType.Int, 4),
                new SqlParameter(string.Format("@PropertyValueID{0}_{1}",i,j), SqlDbType.Int, 4),
                new SqlParameter(string.Format("@InputValue{0}_{1}",i,j),SqlDbType.NVarChar,200)
                                   
                                   };
            list[0].Value = value.PropertyId;
            list[1].Value = value.Id;
            list[2].Value = value.Value;  
            foreach (var par in list)
                parameters.Add(par);
        }

        /// <summary>
        /// Assigns the SKU its generated eight-digit code and writes it back to item.Id before
        /// binding. Color and XPrice come from the parent product, while Size and ClothesName come
        /// from the SKU itself.
        /// </summary>
        private static void GetClothesInsertParameters(ProductDTO product, SKUDTO item, int i, int j, List<SqlParameter> parameters, int codeNumber)
        {
            SqlParameter[] list = {
                                       new SqlParameter(string.Format("@ClothesCode{0}_{1}",i,j), SqlDbType.VarChar,20),
                                       new SqlParameter(string.Format("@Color{0}_{1}",i,j), SqlDbType.NVarChar,50),
                                       new SqlParameter(string.Format("@Size{0}_{1}",i,j), SqlDbType.NVarChar,50),
                                       new SqlParameter(string.Format("@ClothesName{0}_{1}",i,j), SqlDbType.NVarChar,100),
                                       new SqlParameter(string.Format("@XPrice{0}_{1}", i, j), SqlDbType.Decimal)
                                       
                                   };
            item.Id = BuildClothesCode(codeNumber);
            list[0].Value = item.Id;
            list[1].Value = product.Color;
            list[2].Value = item.Size;
            list[3].Value = item.Name;
            list[4].Value = product.Price;
            foreach (var par in list)
                parameters.Add(par);
        }

        private static void GetProductInsertParameters(ProductDTO product, int i, List<SqlParameter> parameters)
        {
            SqlParameter[] list = {                                       
                                       new SqlParameter("@ProductSerialCode" + i, SqlDbType.Int,4),
                                       new SqlParameter("@ProductName"+i, SqlDbType.VarChar,50),
                                       new SqlParameter("@BrandID"+i, SqlDbType.Int,4),
                                       new SqlParameter("@Unit"+i, SqlDbType.NChar,2),
                                       new SqlParameter("@VPrice" + i, SqlDbType.Decimal),
                                       new SqlParameter("@Price" + i, SqlDbType.Decimal),
                                       new SqlParameter("@Color" + i, SqlDbType.NVarChar,20)
                                   };
            list[0].Value = product.SerialId;
            list[1].Value = product.Name;
            list[2].Value = product.BrandId;
            list[3].Value = product.Unit;
            list[4].Value = product.ListPrice;
            list[5].Value = product.Price;
            list[6].Value = product.Color;
            foreach (var par in list)
                parameters.Add(par);
        }


        #endregion

        /// <summary>
        /// Asks the procedure whether a code exists. The answer is read from its second parameter,
        /// which is populated only once ExecuteNonQuery has run.
        /// </summary>
        public bool IsExists(string code)
        {
            #region 标准SQL
            SQL = "ProcProductCheckExists";
            // SqlHelperParameterCache derives parameters from the stored procedure's declaration.
            // The indexes used here therefore follow the procedure's parameter order: slot 0 takes
            // the code and slot 1 is read back as the result.
            SqlParameter[] spParams = SqlHelperParameterCache.GetSpParameterSet(connString, SQL);
            spParams[0].Value = code;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, SQL, spParams);
            #endregion
            return Convert.ToBoolean(spParams[1].Value);
        }

        /// <summary>
        /// Syncs a product's IsOff flag with its SKUs. When no SKU has IsOff=0, the product is set
        /// to 1 if it was 0, and the batch returns once that changed a row. Otherwise, when at
        /// least one SKU has IsOff=0, the product is set to 0 if it was 1. Filtering on the current
        /// flag makes each update a no-op when nothing needs to change, so the affected-row count
        /// shows whether the flag flipped.
        /// </summary>
        private const string UpdateIsOffSql = @"if not exists(select 0 from Clothes where ProductCode=@ProductCode and IsOff=0) 
begin
    update Product Set IsOff=1 where ProductCode=@ProductCode and IsOff=0
    if(@@ROWCOUNT > 0) return 
end
 if   exists(select 0 from Clothes where ProductCode=@ProductCode and IsOff=0) 
    update Product Set IsOff=0 where ProductCode=@ProductCode and IsOff=1
";

        /// <summary>
        /// 更新产品下架状态,有可售款型产品自动上架，所有款型都不可售则产品自动下架
        /// </summary>
        /// <param name="productCode"></param>
        /// <returns></returns>
        public bool UpdateIsOff(string productCode)
        {
            SqlParameter[] param = new SqlParameter[]
                                       {
                                           new SqlParameter("ProductCode", SqlDbType.VarChar, 20),
                                       };
            param[0].Value = productCode;
            // ExecuteNonQuery returns the rows changed by the batch. True means the product's
            // IsOff flipped in one direction or the other; false means it already matched its
            // SKUs.
            var isOverAutoChange = SqlHelper.ExecuteNonQuery(connString, CommandType.Text, UpdateIsOffSql, param);
            return isOverAutoChange > 0;
        }

        /// <summary>
        /// Sets IsOff directly through the procedure, without looking at SKU states. The code goes
        /// in slot 0 and the flag in slot 1.
        /// </summary>
        public void UpdateIsOff(string produceCode, bool isOff)
        {
            #region 标准SQL
            SQL = "ProcProductUpdateIsOff";
            SqlParameter[] spParams = SqlHelperParameterCache.GetSpParameterSet(connString, SQL);
            spParams[0].Value = produceCode;
            spParams[1].Value = isOff;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, SQL, spParams);
            #endregion
        }

        /// <summary>
        /// Same positional pattern as UpdateIsOff(string, bool), for the show flag.
        /// </summary>
        public void UpdateIsShow(string productCode, bool isShow)
        {
            #region 标准SQL
            SQL = "ProcProductUpdateIsShow";
            SqlParameter[] spParams = SqlHelperParameterCache.GetSpParameterSet(connString, SQL);
            spParams[0].Value = productCode;
            spParams[1].Value = isShow;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, SQL, spParams);
            #endregion
        }

        /// <summary>
        /// Same positional pattern, storing the alarm number for the product.
        /// </summary>
        public void UpdateAlarmNum(string produceCode, int alarmNum)
        {
            #region 标准SQL
            SQL = "ProcProductUpdateAlarmNum";
            SqlParameter[] spParams = SqlHelperParameterCache.GetSpParameterSet(connString, SQL);
            spParams[0].Value = produceCode;
            spParams[1].Value = alarmNum;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, SQL, spParams);
            #endregion
        }

        /// <summary>
        /// Reads through readOnlyConnString. The returned reader keeps its connection open, and
        /// closing the reader is what releases it, so callers must dispose it.
        /// </summary>
        public SqlDataReader View(string pProductCode)
        {
            #region 标准SQL
            SQL = "ProcProductView";
            SqlParameter[] spParams = SqlHelperParameterCache.GetSpParameterSet(connString, SQL);
            spParams[0].Value = pProductCode;
            #endregion
            return SqlHelper.ExecuteReader(readOnlyConnString, CommandType.StoredProcedure, SQL, spParams);
        }

        /// <summary>
        /// Joins Product to ProductStatus on StatusID, so a product whose status id has no
        /// ProductStatus row is left out. A missing SPrice is returned as 0.
        /// </summary>
        private const string ListByDirSql = @"SELECT ProductCode,ProductName,ForOrder,Storage,
MoneyType,VPrice,Price,AddTime,IsSuit,IsOff,IsShow,IsDuanMa,AlarmNum,Product.StatusID as StatusID,StatusName,
IsSpe,isnull(Sprice,0) as Sprice
  FROM Product,ProductStatus
  WHERE Product.StatusID=ProductStatus.StatusID  and  RootCode=@RootCode and  DirCode=@DirCode";
        /// <summary>
        /// 根据类别查询所有产品
        /// </summary>
        /// <param name="rootCode">根类型代码</param>
        /// <param name="dirCode">子分类代码</param>
        public DataTable ListByDirCode(string rootCode, string dirCode)
        {
            #region 标准SQL
            // Both codes are sent as single-character Char parameters.
            SQL = ListByDirSql;
            SqlParameter[] spParams = new SqlParameter[2];
            spParams[0] = new SqlParameter("RootCode", SqlDbType.Char, 1);
            spParams[0].Value = rootCode;
            spParams[1] = new SqlParameter("DirCode", SqlDbType.Char, 1);
            spParams[1].Value = dirCode;
            #endregion

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, SQL, spParams).Tables[0];
        }

        /// <summary>
        /// Matches the same pattern against both name and code, so one search term finds either.
        /// </summary>
        private const string SearchSql = @"SELECT ProductCode,ProductName,ForOrder,Storage,
MoneyType,VPrice,Price,AddTime,IsSuit,IsOff,IsShow,IsDuanMa,AlarmNum,Product.StatusID as StatusID,StatusName,
IsSpe,isnull(Sprice,0) as Sprice
  FROM Product,ProductStatus
  WHERE Product.StatusID=ProductStatus.StatusID and (ProductName like  @name  or productcode like @name)";

        /// <summary>
        /// 根据产品名称/产品代码查询产品
        /// </summary>
        /// <param name="name">产品名称/产品代码</param>
        public DataTable Search(string name)
        {
            #region 标准SQL
            SQL = SearchSql;
            SqlParameter[] spParams = new SqlParameter[1];
            SqlParameter param = new SqlParameter("name", DbType.String);
            // Wrapping the term in % makes this a contains match. An empty name becomes %% and
            // returns every product, and any % or _ typed by the user act as LIKE wildcards.
            param.Value = "%" + name + "%";
            spParams[0] = param;
            #endregion
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, SQL, spParams).Tables[0];
        }

        /// <summary>
        /// The condition is appended verbatim after the FROM clause, so it must carry its own
        /// leading keyword, such as "where IsOff=0" or "order by ProductCode". An empty string
        /// returns every product.
        /// </summary>
        public DataTable GetByCondition(string condition)
        {
            #region 标准SQL
            SQL = "select productCode,productName,Unit from Product " + condition;
            #endregion
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, SQL).Tables[0];
        }
        /// <summary>
        /// 获取平均进价,款型获取可能为空
        /// </summary>
        /// <param name="productCode">款型</param>
        public decimal GetCostPrice(string productCode)
        {
            // A seven-character code is a product code and is priced from supplier prices. Longer
            // codes are SKU codes and are priced from completed purchases (status 2) below.
            if (productCode.Length == 7)
            {
                return GetSupplyPrice(productCode);
            }
            decimal price = 0M;
            try
            {
                #region 标准SQL
                // Weighted average of purchase prices: 10 units at 20 and 30 units at 40 give (200
                // + 1200) / 40 = 35. With no matching purchases both sums are NULL, and the
                // ISNULLs turn the result into 0 / 1 = 0. A total quantity of 0 over existing rows
                // divides by zero, which raises an error and lands in the catch.
                SQL = @" select  isnull(sum(UnitPrice*Quality),0)/isnull(sum(Quality),1) from Purchase p,PurchaseDetail d
            where p.purchaseCode=d.purchaseCode and  p.status=2  and ProductCode=@ProductCode";
                SqlParameter[] spParams = new SqlParameter[] {
                    new SqlParameter("@ProductCode", SqlDbType.VarChar, 20)
                };
                spParams[0].Value = productCode;
                price = Convert.ToDecimal(SqlHelper.ExecuteScalar(connString, CommandType.Text, SQL, spParams));
                // Rounded to two places with Math.Round's default round-half-to-even rule, so
                // 12.345 becomes 12.34. The result is then clamped at zero.
                price = Math.Round(price, 2);
                if (price < 0) price = 0;
                #endregion
            }
            catch
            {
                //找不到便根据productSerialCode找（前7位）
                productCode = productCode.Substring(0, 7);
                // Any failure falls back to supplier pricing for the first seven characters of the
                // code.
                price = GetSupplyPrice(productCode);
            }
            return price;
        }

        /// <summary>
        /// 根据采购单价获取平均价格
        /// </summary>
        /// <param name="productCode"></param>
        /// <returns></returns>
        public decimal GetSupplyPrice(string productCode)
        {
            decimal price = 0M;
            #region 标准SQL
            // Plain average of supplier unit prices, so prices of 30 and 50 give 40. Because of
            // the GROUP BY, a code with no supplier rows returns no row at all; ExecuteScalar then
            // yields null, and Convert.ToDecimal turns that into 0.
            SQL = @"select (isnull(sum(UnitPrice),0)/isnull(count(productCode),1)) from SupplierProduct
	where productcode=@ProductCode
	group by ProductCode";
            SqlParameter[] spParams = new SqlParameter[] {
                new SqlParameter("@ProductCode", SqlDbType.VarChar, 20)
            };
            spParams[0].Value = productCode;
            price = Convert.ToDecimal(SqlHelper.ExecuteScalar(connString, CommandType.Text, SQL, spParams));
            price = Math.Round(price, 2);
            if (price < 0) price = 0;
            #endregion
            return price;
        }

        #region 状态字典操作
        /// <summary>
        /// 获取产品所有状态
        /// </summary>
        /// <returns></returns>
        public DataSet ListStatus()
        {
            #region 标准SQL
            // Returns the whole status dictionary as a DataSet with one table.
            SQL = "select * from ProductStatus";
            #endregion
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, SQL);
        }

        /// <summary>
        /// 产品状态添加
        /// </summary>
        public int AddStatus(string name)
        {
            #region 标准SQL
            // Slot 0 takes the name. The integer returned is read from the procedure's second
            // parameter after execution.
            SQL = "ProcProductStatusInsert";
            SqlParameter[] spParams = SqlHelperParameterCache.GetSpParameterSet(connString, SQL);
            spParams[0].Value = name;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, SQL, spParams);
            #endregion
            return Convert.ToInt32(spParams[1].Value);
        }

        /// <summary>
        /// 产品状态重命名,用于Ajax
        /// </summary>
        public void RenameStatus(int id, string name)
        {
            //为了安全起见转义字符
            name = name.Replace("'", "");
            // Single quotes are stripped first, so "Kid's" is stored as "Kids". A name made only
            // of quotes becomes empty, and the method returns without updating anything.
            if (name.Length == 0) return;
            #region 标准SQL
            SQL = @"Update ProductStatus set StatusName=@StatusName where StatusID={0}";
            // The integer id is formatted straight into the statement text, while the name goes
            // through a parameter.
            SQL = string.Format(SQL, id);
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, SQL, new SqlParameter("@StatusName", name));
            #endregion

        }
        #endregion

        /// <summary>
        /// 更新款型状态
        /// </summary>
        public void UpdateStatus(string productCode, int statusID)
        {
            #region 标准SQL
            // statusID is an int formatted into the text, and the product code is a VarChar(20)
            // parameter. A code matching no product updates nothing, without error.
            SQL = @"update Product set StatusID={0} where ProductCode=@ProductCode";
            SQL = string.Format(SQL, statusID);
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, SQL,
                new SqlParameter("@ProductCode", SqlDbType.VarChar, 20) { Value = productCode });
            #endregion
        }

        /// <summary>
        /// 删除产品
        /// </summary>
        public int Delete(string productCode)
        {
            #region 标准SQL
            // Returns the integer the procedure writes to its second parameter.
            SQL = "ProcProductDelete";
            SqlParameter[] spParams = SqlHelperParameterCache.GetSpParameterSet(connString, SQL);
            spParams[0].Value = productCode;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, SQL, spParams);
            #endregion
            return Convert.ToInt32(spParams[1].Value);

        }

        /// <summary>
        /// 产品设定更新
        /// </summary>
        /// <param name="productCode">产品代码</param>
        /// <param name="vprice">会员价</param>
        /// <param name="price">吊牌价</param>
        /// <param name="isDuanMa">是否可断码</param>
        /// <param name="isSpe">是否特价</param>
        /// <param name="sprice">促销价</param>
        /// <param name="oper">操作人</param>
        public void UpdateSetting(string productCode, decimal vprice, decimal price, bool isDuanMa, bool isSpe, decimal sprice, string oper)
        {
            #region 标准SQL
            SQL = "ProcProductUpdateSetting";
            // Slots follow the procedure's declaration, not this method's argument order. sprice
            // goes into slot 3, ahead of isDuanMa and isSpe, and the operator name goes last.
            SqlParameter[] spParams = SqlHelperParameterCache.GetSpParameterSet(connString, SQL);
            spParams[0].Value = productCode;
            spParams[1].Value = vprice;
            spParams[2].Value = price;
            spParams[3].Value = sprice;
            spParams[4].Value = isDuanMa;
            spParams[5].Value = isSpe;
            spParams[6].Value = oper;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, SQL, spParams);
            #endregion
        }

        /// <summary>
        /// 是否可断码
        /// </summary>
        /// <param name="productCode">产品代码</param>
        /// <returns>是否断码</returns>
        public bool IsDuanMa(string productCode)
        {
            #region 标准SQL
            // When no product matches, ExecuteScalar returns null and Convert.ToBoolean yields
            // false.
            SQL = @"select IsDuanMa from Product where ProductCode=@ProductCode";
            #endregion
            return Convert.ToBoolean(SqlHelper.ExecuteScalar(connString, CommandType.Text, SQL,
                new SqlParameter("@ProductCode", SqlDbType.VarChar, 20) { Value = productCode }));
        }

        #region 产品评论

        /// <summary>
        /// 根据条件查询评论
        /// </summary>
        /// <param name="pageSize"></param>
        /// <param name="pageNo"></param>
        /// <param name="condition"></param>
        /// <param name="records"></param>
        /// <param name="pages"></param>
        /// <returns></returns>
        public DataTable PagingForProductAppraise(string condition, int pageSize, int pageNo,
            out int records, out int pages)
        {
            #region 标准SQL
            // The condition, page size and page number fill slots 0–2. The total record count is
            // read from slot 3 after the dataset has been filled.
            SQL = "ProcProductAppraisePagingByCondition";
            SqlParameter[] spParams = SqlHelperParameterCache.GetSpParameterSet(connString, SQL);
            spParams[0].Value = condition;
            spParams[1].Value = pageSize;
            spParams[2].Value = pageNo;
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, SQL, spParams);
            records = Convert.ToInt32(spParams[3].Value);
            // The page count rounds up: 25 records at 10 per page give 2 full pages plus a
            // remainder of 5, so 3 pages. pageSize must be non-zero.
            pages = records / pageSize;
            if (records % pageSize > 0) pages++;
            #endregion
            return ds.Tables[0];
        }

        /// <summary>
        /// 导出评论
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public DataTable QueryForProductAppraise(string condition)
        {
            #region 标准SQL
            // Takes the same condition string as the paging query but runs the export procedure,
            // returning all matching rows in one table.
            SQL = "ProcProductAppraiseQueryByConditionEx";
            SqlParameter[] spParams = SqlHelperParameterCache.GetSpParameterSet(connString, SQL);
            spParams[0].Value = condition;
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, SQL, spParams);
            #endregion
            return ds.Tables[0];
        }

        /// <summary>
        /// 产品评论删除处理
        /// </summary>
        /// <param name="assessID">评论编号</param>
        /// <param name="operName">操作人</param>
        public void ProductAppraiseDeal(int assessID, string operName)
        {
            #region 标准SQL
            // Passes the review id, the operator and the constant 2 in the procedure's first three
            // slots.
            SQL = "w_Assess_Admin";
            SqlParameter[] spParams = SqlHelperParameterCache.GetSpParameterSet(connString, SQL);
            spParams[0].Value = assessID;
            spParams[1].Value = operName;
            spParams[2].Value = 2;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, SQL, spParams);
            #endregion
        }

        /// <summary>
        /// 新增产品评论
        /// </summary>
        /// <param name="productCode">产品代码</param>
        /// <param name="clothesCode">款型代码</param>
        /// <param name="aTitle">评论标题空</param>
        /// <param name="aText">评论文字</param>
        /// <param name="aOverall">总体印象</param>
        /// <param name="aAppearance">外观</param>
        /// <param name="aSnug">贴身程度</param>
        /// <param name="aSize">尺码标准</param>
        /// <param name="aPostTime">发表时间</param>
        /// <param name="aIsGood">是否推荐</param>
        /// <param name="email">会员Email</param>
        /// <returns></returns>
        public int PrdouctAppraiseAdd(string productCode, string clothesCode, string aTitle, string aText, int aOverall,
            int aAppearance, int aSnug, int aSize, DateTime aPostTime, int aIsGood, string email)
        {
            #region 标准SQL
            // The eleven inputs fill slots 0–10 in the procedure's order. The result is read from
            // slot 11 through its string form.
            SQL = "ProcW_AssessInsert";
            SqlParameter[] spParams = SqlHelperParameterCache.GetSpParameterSet(connString, SQL);
            spParams[0].Value = productCode;
            spParams[1].Value = clothesCode;
            spParams[2].Value = aTitle;
            spParams[3].Value = aText;
            spParams[4].Value = aOverall;
            spParams[5].Value = aAppearance;
            spParams[6].Value = aSnug;
            spParams[7].Value = aSize;
            spParams[8].Value = aPostTime;
            spParams[9].Value = aIsGood;
            spParams[10].Value = email;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, SQL, spParams);
            #endregion
            return int.Parse(spParams[11].Value.ToString());
        }

        #endregion

        /// <summary>
        /// 产品主图片
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        public string getProductPhotoPath(string productId)
        {
            #region 标准SQL
            // Takes one row flagged as main among photos of type 0; without such a row the method
            // returns an empty string. The NVarChar parameter has no explicit size, so SqlClient
            // sizes it from the value.
            SQL = @"select top 1 PhotoPath from w_ProductPhotos(nolock) where ProductCode=@ProductCode and PhotoType=0 and isMain=1";
            SqlParameter[] spParams = new SqlParameter[] {
                new SqlParameter("@ProductCode",SqlDbType.NVarChar)
            };
            spParams[0].Value = productId;
            // Runs on CurrentConnection, unlike the methods here that pass connString.
            DataSet dsPhoto = SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, SQL, spParams);
            #endregion
            if (dsPhoto.Tables[0].Rows.Count > 0)
            {
                return dsPhoto.Tables[0].Rows[0]["PhotoPath"].ToString();
            }
            else return "";
        }

        /// <summary>
        /// The argument is matched against Clothes.ClothesCode, so it expects a SKU code. Each
        /// property of type 10 in the SKU's category is left-joined to the series values, so a
        /// property with no stored value still yields a row holding an empty string. Only the first
        /// row is returned, and no row at all also gives an empty string.
        /// </summary>
        public string GetProductAcc(string prdouctCode)
        {
            #region 标准SQL
            SQL =@"SELECT  ISNULL(psi.inputvalue,'') AS inputvalue
						FROM    Clothes c(nolock)
						JOIN New_Property np(nolock) ON c.CategoryCode =np.CategoryCode
						AND np.PropertyType = 10
						LEFT OUTER JOIN Product_Serial_Info psi(nolock)  
						ON c.Productserialcode = psi.ProductSerialCode
						AND np.PropertyID = psi.PropertyID
						WHERE c.ClothesCode=@ClothesCode";
           SqlParameter[] spParams = new SqlParameter[] {
                new SqlParameter("@ClothesCode",SqlDbType.NVarChar)
            };
            spParams[0].Value=prdouctCode;
            DataSet dsPhoto = SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, SQL, spParams);
            #endregion
            if (dsPhoto.Tables[0].Rows.Count > 0)
            {
                return dsPhoto.Tables[0].Rows[0]["inputvalue"].ToString();
            }
            else
                return "";
        }
        /// <summary>
        /// Applies every status change in one transaction on a fresh connection. Each SKU's IsOff
        /// and StatusId are set, and a log row is written only when the requested IsOff differs
        /// from CurOff. Any exception rolls back all changes and is rethrown; an empty list commits
        /// an empty transaction.
        /// </summary>
        public void UpdateProductStatus(IList<ProductUpdateDto> updateDtos,string recorder)
        {
            using (SqlConnection con = new SqlConnection(connString))
            {
                con.Open();
                SqlTransaction tran = con.BeginTransaction();
                try
                {
                    foreach (var item in updateDtos)
                    {
                        UpdateClothesStatus(item.Sku, item.IsOff, item.StatusId, tran);
                        if (item.CurOff != item.IsOff)
                        {
                            // OperType is 0 when taking the SKU off sale and 1 when putting it on
                            // sale. The log row uses the same transaction, so it rolls back
                            // together with the update.
                            InsertProductOperLog(item.ProductId, item.Sku, item.IsOff ? 0 : 1, recorder, item.Remark,
                                                 tran);
                        }
                    }
                }
                catch (Exception)
                {
                    tran.Rollback();
                    throw;
                }
                tran.Commit();
                con.Close();
            }
        }

        /// <summary>
        /// isOff is formatted into the text as 0 or 1, and statusId as an integer. OnlineTime is
        /// stamped with the current time only when it is NULL or holds 1900-01-01, the value a SQL
        /// Server datetime takes for zero or an empty string, so the first stamp is kept on later
        /// updates.
        /// </summary>
        public void UpdateClothesStatus(string clothesCode, bool isOff, int statusId, SqlTransaction tran)
        {
            #region 标准SQL
            SQL = @"update Clothes set IsOff={0}, StatusId={1}, OnlineTime=
                (case when Onlinetime is null or OnlineTime='1900-01-01 00:00:00.000' then getdate() 
                else OnlineTime end)
                where ClothesCode=@ClothesCode";
            SQL = string.Format(SQL, Convert.ToInt32(isOff), statusId);
            SqlHelper.ExecuteNonQuery(tran, CommandType.Text, SQL,
                new SqlParameter("@ClothesCode", SqlDbType.VarChar, 20) { Value = clothesCode });
            #endregion
        }
        /// <summary>
        /// Shared by InsertProductOperLog, which runs inside a caller's transaction, and
        /// InsertProductOperationLog, which runs on CurrentConnection.
        /// </summary>
        const string InsertSql = @"INSERT INTO ProductOperationLog(ProductCode,ClothesCode,OperType,Recorder,Desp)
                                           VALUES(@ProductCode,@ClothesCode,@OperType,@Recorder,@Desp)";

        public void InsertProductOperLog(string productCode, string clothesCode, int operType, string recorder, string desp,SqlTransaction tran)
        {
            SqlParameter[] param = new SqlParameter[]
                                       {
                                           new SqlParameter("@ProductCode", SqlDbType.VarChar, 20),
                                           new SqlParameter("@ClothesCode", SqlDbType.VarChar, 20),
                                           new SqlParameter("@OperType", SqlDbType.Int, 4),
                                           new SqlParameter("@Recorder", SqlDbType.VarChar, 20),
                                           new SqlParameter("@Desp", SqlDbType.VarChar, 200)
                                       };
            param[0].Value = productCode;
            param[1].Value = clothesCode;
            param[2].Value = operType;
            param[3].Value = recorder;
            param[4].Value = desp;
            SqlHelper.ExecuteNonQuery(tran, CommandType.Text, InsertSql, param);
        }

        /// <summary>
        /// Runs UpdateIsOffSql for each code inside one transaction, so either every product's flag
        /// is synced or, on any exception, none are. Row counts are not reported back.
        /// </summary>
        public void UpdateProductIsOff(IList<string> productCodes)
        {
            using (SqlConnection con = new SqlConnection(connString))
            {
                con.Open();
                SqlTransaction tran = con.BeginTransaction();
                try
                {
                    foreach (var item in productCodes)
                    {
                        SqlParameter[] param = new SqlParameter[]
                                       {
                                           new SqlParameter("ProductCode", SqlDbType.VarChar, 20),
                                       };
                        param[0].Value = item;
                        SqlHelper.ExecuteNonQuery(tran,CommandType.Text,UpdateIsOffSql, param);
                    }                   
                }
                catch (Exception)
                {
                    tran.Rollback();
                    throw;
                }
                tran.Commit();
                con.Close();
            }
        }

        public string UpdateProductName(string id, string name)
        {
            SQL = "ProcProductUpdateName";
            SqlParameter paramNameOrg = new SqlParameter("@ProductName", SqlDbType.NVarChar, 100);
            paramNameOrg.Direction = ParameterDirection.Output;
            SqlParameter[] param = new SqlParameter[]
                                       {
                                           new SqlParameter("@id", id),
                                           new SqlParameter("@name", name),
                                           paramNameOrg
                                       };
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, SQL, param);
            return paramNameOrg.Value.ToString();
        }
        public string UpdateProductColor(string id, string color,string recorder)
        {
            SQL = "ProcProductUpdateColor";
            SqlParameter paramColorOrg = new SqlParameter("@colorOrg", SqlDbType.NVarChar, 100);
            paramColorOrg.Direction = ParameterDirection.Output;
            SqlParameter[] param = new SqlParameter[]
                                       {
                                           new SqlParameter("@id", id),
                                           new SqlParameter("@color", color),
                                           new SqlParameter("@Recorder", recorder),
                                           paramColorOrg
                                       };
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, SQL, param);
            return paramColorOrg.Value.ToString();
        }

        public string UpdateProductSize(string id, string size,string recorder)
        {
            SQL = "ProcClothesUpdateSize";
            SqlParameter sizeOrg = new SqlParameter("@sizeOrg", SqlDbType.NVarChar, 100);
            sizeOrg.Direction = ParameterDirection.Output;
            SqlParameter[] param = new SqlParameter[]
                                       {
                                           new SqlParameter("@id", id),
                                           new SqlParameter("@size", size),
                                           new SqlParameter("@Recorder", recorder),
                                           sizeOrg
                                       };
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, SQL, param);
            return sizeOrg.Value.ToString();
        }

        /// <summary>
        /// Writes the same log row as InsertProductOperLog, but on CurrentConnection and outside
        /// any explicit SqlTransaction.
        /// </summary>
        public void InsertProductOperationLog(string productCode, string clothesCode, int operType, string recorder, string desp)
        {
            SqlParameter[] param = new SqlParameter[]
                                       {
                                           new SqlParameter("@ProductCode", SqlDbType.VarChar, 20),
                                           new SqlParameter("@ClothesCode", SqlDbType.VarChar, 20),
                                           new SqlParameter("@OperType", SqlDbType.Int, 4),
                                           new SqlParameter("@Recorder", SqlDbType.VarChar, 20),
                                           new SqlParameter("@Desp", SqlDbType.VarChar, 200)
                                       };
            param[0].Value = productCode;
            param[1].Value = clothesCode;
            param[2].Value = operType;
            param[3].Value = recorder;
            param[4].Value = desp;
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, InsertSql, param);           
        }

        /// <summary>
        /// Runs a procedure with no parameters on CurrentConnection.
        /// </summary>
        public void CreateTablesForImport()
        {
            SQL = "ProcTablesCreateForImport";
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, SQL);
        }
        /// <summary>
        /// Every column, prices included, is passed as a string, so any parsing of vprice and price
        /// happens inside the procedure. Each call sends one spreadsheet row.
        /// </summary>
        public void AddProductsFromExcel(string brand, string categoryCode,
            string serialName, string productCode, string sku, string developId,
            string color, string barCode, string size, string unit, string vprice, string price)
        {
            SQL = "ProcDataInsertForImportProducts";
            SqlParameter[] param = new SqlParameter[]
                                       {
                                           new SqlParameter("@BrandName",brand),
                                           new SqlParameter("@CategoryCode",categoryCode),
                                           new SqlParameter("@SerialName",serialName),
                                           new SqlParameter("@ProductCode",productCode),
                                           new SqlParameter("@SKU",sku),
                                           new SqlParameter("@DevelopId",developId),
                                           new SqlParameter("@Color",color),
                                           new SqlParameter("@BarCode",barCode),
                                           new SqlParameter("@Size",size),
                                           new SqlParameter("@Unit",unit),
                                           new SqlParameter("@VPrice",vprice),
                                           new SqlParameter("@Price",price)
                                       };
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, SQL, param); 
        }

        public string ImportProducts(string creater)
        {
            SQL = "ProcImportProducts";
            SqlParameter rtn = new SqlParameter("@Rtn", SqlDbType.NVarChar, 20);
            rtn.Direction = ParameterDirection.Output;
            SqlParameter[] param = new SqlParameter[]
                                       {
                                           new SqlParameter("@Creater",creater),
                                           rtn
                                       };
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, SQL, param);
            return rtn.Value.ToString();
        }

        /// <summary>
        /// Upsert keyed by the pair of ProductCode and ClothesCode. When the pair is absent it
        /// inserts the percentage; otherwise it overwrites percentage, recorder and time.
        /// </summary>
        private string sizeProportionUpdateSql = @"IF NOT EXISTS(SELECT 0 FROM ProductSizeProportion WHERE ProductCode=@ProductCode AND ClothesCode=@ClothesCode)
                        BEGIN 
                             INSERT INTO ProductSizeProportion(ProductCode,
			                        ClothesCode,Percentage,Recorder,RecordTime)
	                         VALUES(@ProductCode, @ClothesCode,@Percentage,@Recorder,getdate())
                        END
                    ELSE
                        BEGIN 
                            UPDATE ProductSizeProportion 
                            SET Percentage=@Percentage,Recorder=@Recorder,RecordTime=getdate()
                            WHERE ClothesCode=@ClothesCode AND ProductCode=@ProductCode
                        END";
        public void UpdateSizeProportion(string skuId,string productCode,decimal sizeProportion,string recorder)
        {
            SQL = sizeProportionUpdateSql;
            SqlParameter[] param = new SqlParameter[]
                                       {
                                           new SqlParameter("@ClothesCode",SqlDbType.VarChar,20),
                                           new SqlParameter("@ProductCode",SqlDbType.VarChar,20),
                                           new SqlParameter("@Percentage",SqlDbType.Decimal),
                                           new SqlParameter("@Recorder",SqlDbType.NVarChar,10)
                                      };
            param[0].Value = skuId;
            param[1].Value = productCode;
            param[2].Value = sizeProportion;
            param[3].Value = recorder;
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, SQL, param); 
        }
        public DataSet GetClothesInfoBySerialId(int serialId)
        {
            // Returns one row per property value of each SKU in the series, with the SKU's product
            // and SKU codes. The inner join leaves out SKUs that have no property rows.
            SQL = @"select c.ProductCode,c.ClothesCode, nci.PropertyValueID from new_clothes_info nci 
                        join Clothes c on c.ClothesCode=nci.ClothesCode
                        where  c.productserialcode=@SerialId";
            SqlParameter[] param = new SqlParameter[]
                                       {
                                           new SqlParameter("@SerialId",SqlDbType.Int)                                           
                                      };
            param[0].Value = serialId;
            return SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, SQL,param);
        }

        /// <summary>
        /// {0} takes the series id. Rows cover all SKUs of the series' products, restricted to
        /// properties of type 3, and are grouped per property value and input text. Each group
        /// carries its highest recorded percentage, and groups are ordered by max(npv.redundancy1).
        /// </summary>
        private string sqlProportion = @"select nci.PropertyValueID,nci.InputValue,max(psp.Percentage)Percentage
                from ProductSizeProportion psp(nolock)
                join new_clothes_info nci(nolock) on psp.ClothesCode=nci.ClothesCode
                join new_property_Value npv(nolock) on npv.PropertyValueID=nci.PropertyValueID
                join new_property np(nolock) on npv.PropertyID=np.PropertyID
                where psp.productcode in
                (select productcode FROM product(nolock) where productserialcode={0})
                and np.PropertyType=3
                group by nci.PropertyValueID,nci.InputValue
                order by max(npv.redundancy1)";
        public DataSet GetSizeProportionBySerialId(int serialId)
        {
            // serialId is formatted into the statement text rather than bound as a parameter.
            SQL = string.Format(sqlProportion, serialId);     
            return SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, SQL);
        }

        /// <summary>
        /// {0} sits inside IN ( ), so the caller passes a ready list such as '0001001','0001002'
        /// with its own quotes and commas. The inner join drops SKUs without a row in the stock
        /// view, and results are sorted by product, then SKU.
        /// </summary>
        private string sqlGet = @"SELECT c.ProductCode,c.ClothesCode,c.ClothesName,c.[Size],北京库存,上海库存,
                                广州库存,北京可分配,上海可分配,广州可分配,总库存量,总可分配量
                                FROM Clothes c(nolock)
                                inner join View_zxjStorageResult v(nolock) on c.ClothesCode=v.编码 
                                WHERE productCode in ({0}) order by c.ProductCode,c.ClothesCode ";

        /// <summary>
        /// productCodes is inserted into sqlGet's IN list unchanged, so it must already be in the
        /// form that list expects.
        /// </summary>
        public DataSet GetProductInfoByProductCodes(string productCodes)
        {
            SQL = string.Format(sqlGet,productCodes);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, SQL);
        }

        #region 报表使用
        /// <summary>
        /// Works in three steps. First, #t sums order amounts per product, day, user and IsNew
        /// within the window, for order type 1 with status above 0 or equal to -4. Next, #t2
        /// re-sums them per product and day. Finally, the last query pivots days into columns, with
        /// {1} listing the bracketed days and {0} the matching max(isnull(...)) select items, and
        /// joins a per-product total over the window.
        /// </summary>
        private string sqlSaleAmount = @"select  c.productcode productcode,max(c.ClothesName) as productname 
                ,convert(varchar(10),postTime,120) as postTime
                ,((f.userid)) as Userscnt
                ,sum(orderAmount) amount 
                ,IsNew into #t
                from orderdetail d(nolock),clothes c(nolock),OrderForm f(nolock)
                where d.productcode=c.clothescode 
                and  PostTime>=cast(convert(varchar(10),@beginTime ,120)+' 00:00:00'  as datetime)
                and postTime<=cast(convert(varchar(10),@endTime,120)+' 23:59:59'  as datetime)
                and OrderType=1 and (status>0 or status=-4)
                and d.formcode=f.formcode  
                and c.productcode like @productCode
                and c.ClothesName like @productName
                group by c.productcode,convert(varchar(10),postTime,120) ,f.userid,IsNew
                order by amount desc

                select productcode,max(productname)productname,postTime
                ,sum(amount) as amountAll into #t2
                from #t 
                where productcode like @productCode
                and productname like @productName
                group by productcode,postTime

                SELECT v1.*, v2.amountTotal 总销量 FROM 
                   (SELECT pvt.productcode 产品编码,max(pvt.productname) 产品名称{0} 
                    FROM #t2 PIVOT(SUM (amountAll) FOR postTime IN
                   ({1})) AS pvt group by productcode )v1 join
                   (select productcode,sum(amountAll) amountTotal from #t2 group by productcode
                   ) v2 on v1.产品编码=v2.productcode
                ";
        /// <summary>
        /// Flag 1 selects the sales amount report.
        /// </summary>
        public DataTable GetProductSalesAmountUsersInfo(string productCode, string productName, IList<DateTime> queryDate)
        {
            return GetInfo(productCode, productName, queryDate, 1);
        }

        /// <summary>
        /// Same window and filters as sqlSaleAmount, plus {2} for an extra filter. #t2 counts
        /// distinct buyers per product and day, and the final query adds two different totals. One
        /// sums the daily counts; the other counts distinct users over the whole window. Example:
        /// user A buys on days D1 and D2 and user B on D1; the daily counts are 2 and 1, so the
        /// first total is 3 and the second is 2.
        /// </summary>
        private string sqlSaleUsers = @"select  c.productcode productcode,max(c.ClothesName) as productname 
                ,convert(varchar(10),postTime,120) as postTime
                ,f.userid
                ,sum(orderAmount) amount 
                ,IsNew into #t
                from orderdetail d(nolock),clothes c(nolock),OrderForm f(nolock)
                where d.productcode=c.clothescode 
                and  PostTime>=cast(convert(varchar(10),@beginTime ,120)+' 00:00:00'  as datetime)
                and postTime<=cast(convert(varchar(10),@endTime,120)+' 23:59:59'  as datetime)
                and OrderType=1 and (status>0 or status=-4)
                and d.formcode=f.formcode  
                and c.productcode like @productCode
                and c.ClothesName like @productName
                {2}
                group by c.productcode,convert(varchar(10),postTime,120) ,f.userid,IsNew
                order by amount desc

                select productcode,max(productname)productname,postTime
                ,count(distinct(userid)) as userCnt into #t2
                from #t 
                where productcode like @productCode
                and productname like @productName
                group by productcode,postTime

                SELECT v1.*, v2.userCntAll 汇总,v3.userCntSum  总用户数 FROM
                (SELECT pvt.productcode 产品编码,max(pvt.productname) 产品名称{0} 
                FROM #t2 PIVOT(max (userCnt) FOR postTime IN ({1}))AS pvt group by productcode)v1 join 
                (SELECT productcode,sum(userCnt) userCntAll FROM  #t2 GROUP BY productcode)v2 on v1.产品编码=v2.productcode
                join
                (SELECT productcode,count(distinct(userid)) userCntSum 
                FROM  #t GROUP BY productcode)v3 on v1.产品编码=v3.productcode ";

        /// <summary>
        /// Flag 2 gives buyer counts with no extra filter.
        /// </summary>
        public DataTable GetProductUsersInfo(string productCode, string productName, IList<DateTime> queryDate)
        {
            return GetInfo(productCode, productName, queryDate, 2);
        }
        /// <summary>
        /// Flag 3 gives buyer counts limited to rows with IsNew=1.
        /// </summary>
        public DataTable GetProductNewUsersInfo(string productCode, string productName, IList<DateTime> queryDate)
        {
            return GetInfo(productCode, productName, queryDate, 3);
        }

        /// <summary>
        /// Builds the pivot columns from queryDate, picks the template by flag and runs it with
        /// TimeOut on readOnlyConnString. queryDate must hold at least one date, since the first
        /// and last elements are indexed and a leading comma is removed from the column list.
        /// </summary>
        public DataTable GetInfo(string productCode, string productName, IList<DateTime> queryDate,int flag)
        {
            string datestr = "";
            string dateSearch = "";
            // For a non-empty list, lastDateIndex ends as Count - 1, the index of the last date.
            int lastDateIndex = queryDate.Count;
            if (lastDateIndex > 0)
            {
                lastDateIndex = queryDate.Count - 1;
            }
            foreach (DateTime time in queryDate)
            {
                // Each date becomes a bracketed yyyy-MM-dd column name. For two days D1 and D2,
                // datestr becomes ",[D1],[D2]" and dateSearch becomes ",max(isnull([D1],0)) as
                // [D1],max(isnull([D2],0)) as [D2]". The leading comma of dateSearch follows the
                // product name column in the template.
                string dateChar = "[" + time.ToString("yyyy-MM-dd") + "]";
                datestr += "," + dateChar;
                string search = string.Format("max(isnull({0},0)) as {1}", dateChar, dateChar);
                dateSearch += "," + search;
            }
            // The window runs from the first element's day at 00:00:00 to the last element's day
            // at 23:59:59, so the list should be in ascending order. Days inside the window but
            // missing from the list still count toward the totals, but get no column of their own.
            DateTime beginTime = queryDate[0];
            DateTime endTime = queryDate[lastDateIndex];
            // Drops the leading comma so the PIVOT IN list reads "[D1],[D2]".
            string result = datestr.Remove(0, 1);
            switch(flag)
            {
                case 1:
                    SQL = string.Format(sqlSaleAmount, dateSearch, result);                    
                    break;
                case 2:
                    // string.Format renders the null argument for {2} as empty text, so no extra
                    // filter is added.
                    SQL = string.Format(sqlSaleUsers, dateSearch, result, null); 
                    break;
                case 3:
                    string strWhere = @"and IsNew=1";
                    SQL = string.Format(sqlSaleUsers, dateSearch, result, strWhere);
                    break;
            }            
            SqlParameter[] spParams = new SqlParameter[] { 
                    new SqlParameter("@beginTime", SqlDbType.DateTime),
                    new SqlParameter("@endTime",SqlDbType.DateTime),
                    new SqlParameter("@productCode",DbType.String),
                    new SqlParameter("@productName",DbType.String)
            };
            spParams[0].Value = beginTime;
            spParams[1].Value = endTime;
            // An empty product code becomes %% and matches every code. A given code is used
            // without added wildcards, so it matches exactly unless it carries its own. The
            // product name is always wrapped in % and is compared with ClothesName.
            spParams[2].Value = string.IsNullOrEmpty(productCode) ? "%%" : productCode;
            spParams[3].Value = string.IsNullOrEmpty(productName) ? "%%" : "%" + productName + "%";

            // The shared helper receives TimeOut (600) for these report queries.
            return Selnotec.ERP.Common.Data.Common.LongTimeExecuteDataSet(readOnlyConnString, SQL, CommandType.Text, spParams, TimeOut).Tables[0];
        }

        const int TimeOut = 600;

        #endregion

        /// <summary>
        /// 按照款型查销售价格
        /// </summary>
        /// <param name="productCodes"></param>
        /// <returns></returns>
        public DataSet GetProductsByProductCodes(IList<string> productCodes)
        {
            //1、构造参数
            string productCodeArrays = Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(productCodes);

            //2、获取结果集
            SQL = string.Format(GetProductsByProductCodesSql, productCodeArrays);
            // The list comes from Common.ValueArrayToQueryString and is placed inside the IN ( )
            // of GetProductsByProductCodesSql.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, SQL);
        }

        /// <summary>
        /// 根据ProductCode更新产品的价格，销售标记，特价，断码
        /// </summary>
        /// <param name="productCode"></param>
        /// <param name="vPrice"></param>
        /// <param name="price"></param>
        /// <param name="sPrice"></param>
        /// <param name="salesFlag"></param>
        /// <param name="isDuanMa"></param>
        /// <param name="isSpe"></param>
        /// <param name="isShow"></param>
        /// <param name="recorder"></param>
        public void UpdateProductSalesRelated(string productCode, decimal vPrice, decimal price, decimal sPrice, string salesFlag,
            bool isDuanMa, bool isSpe, bool isShow, string recorder)
        {
            // These parameters are built by hand, so their names, not their positions, must match
            // the procedure. salesFlag arrives as a string but is sent as SmallInt, so it has to
            // hold a number in the smallint range or sending fails.
            SQL = "ProcProductBasicInfoUpdate";
            SqlParameter[] spParams = new SqlParameter[] { 
                    new SqlParameter("@ProductCode",SqlDbType.VarChar,20),                    
                    new SqlParameter("@VPrice",SqlDbType.Decimal),                    
                    new SqlParameter("@Price",SqlDbType.Decimal),                    
                    new SqlParameter("@SPrice",SqlDbType.Decimal),                    
                    new SqlParameter("@SalesFlag",SqlDbType.SmallInt),                    
                    new SqlParameter("@IsDuanMa",SqlDbType.Bit),                    
                    new SqlParameter("@IsSpe",SqlDbType.Bit),                    
                    new SqlParameter("@IsShow",SqlDbType.Bit),                    
                    new SqlParameter("@Recorder",SqlDbType.VarChar,20)                    
            };
            spParams[0].Value = productCode;
            spParams[1].Value = vPrice;
            spParams[2].Value = price;
            spParams[3].Value = sPrice;
            spParams[4].Value = salesFlag;
            spParams[5].Value = isDuanMa;
            spParams[6].Value = isSpe;
            spParams[7].Value = isShow;
            spParams[8].Value = recorder;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, SQL, spParams);
        }

        #region SQL
        /// <summary>
        /// Products without a series row still appear, with ProductSerialCode 0 through ISNULL. The
        /// inner join to Brand drops products whose BrandId has no Brand row. SalesFlag is returned
        /// twice: once as stored and once cast to text as SalesFlagValue.
        /// </summary>
        private const string GetProductsByProductCodesSql = @"SELECT p.ProductCode,p.ProductName,p.VPrice,p.Price,p.IsOff,p.IsDuanMa,p.IsSpe,p.SPrice
                ,p.IsShow,p.SalesFlag,n.DevelopId,p.BrandId ,b.Brand
                ,isnull(p.CategoryCode,0) AS CategoryCode
                ,isnull(n.ProductSerialCode,0) AS ProductSerialCode,cast(SalesFlag as nvarchar) as SalesFlagValue
                FROM Product p(nolock)
                LEFT JOIN New_ProductSerial n(nolock) ON p.ProductSerialCode=n.ProductSerialCode
                JOIN Brand b(nolock) ON p.BrandId=b.BrandId 
                WHERE p.ProductCode IN ({0})";
        #endregion
    }
}
