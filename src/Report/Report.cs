/*
 * Data access for the ERP's reports: each public method builds a stored-procedure call or a SQL
 * text, runs it on the read-only connection string and returns a reader, a DataSet, a DataTable or
 * a plain object. Dates become eight-digit yyyyMMdd strings, because the report tables and
 * procedures compare DateNo as text. Every method first writes its procedure name or SQL text into
 * the inherited storeProcedure field and then executes it, so that field holds whichever command
 * ran last. The product-sales queries share one path: BuildConditionOfProductSalesQuery builds a
 * WHERE clause, QueryProductSalesSQL wraps it, and the result is run either paged or whole.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Common;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.Model;
using Selnotec.Services;
using NET = Selnotec.PMethod;
using System.Transactions;
using Selnotec.ERP.DAL.Product;

namespace Selnotec.ERP.DAL.Report
{
    /// <summary>
    /// 报表
    /// </summary>
    public class Report : DalBase
    {
        /// <summary>
        /// 查询商品销售信息SQL
        /// </summary>
        const string QueryProductSalesSQL = @"select  a.ProductCode 商品编码, min(a.ProductName)  品名,
min(a.Size)  尺码,min(bd.Brand) 品牌,
sum(a.Orders) as 订购数,sum(a.OrdersIncome) as 金额,
sum(a.NetOrders) as 网站订购数,sum(a.CallOrders) as 电话订购数,
sum(a.Sent) as 发货数,sum(a.SentIncome) as 发货金额,
sum(a.Reject) as 退货数,sum(a.RejectPrice) as 退货金额,
 sum(a.Change) as 换出数,sum(a.ChangePrice) as 换出金额
FROM ReportSales a 
 JOIN dbo.Clothes b ON a.ProductCode=b.ClothesCode 
join product p on b.productcode=p.productcode
left outer join Brand bd on p.brandid=bd.brandid
{0} group by a.ProductCode";

        /// <summary>
        /// 整体概要
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public SqlDataReader GetSummary(DateTime beginTime, DateTime endTime)
        {
            // Procedure parameters come from SqlHelperParameterCache, which discovers them from
            // the database by name. Every positional index below must match the order in which the
            // procedure declares its parameters.
            storeProcedure = "ProcReportSummaryStat";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, storeProcedure);
            // Both bounds become yyyyMMdd strings, so the procedure receives text, not a datetime.
            parms[0].Value = beginTime.ToString("yyyyMMdd");
            parms[1].Value = endTime.ToString("yyyyMMdd");
            // The returned reader still holds its connection, so the caller must close or dispose
            // the reader to release it.
            return SqlHelper.ExecuteReader(readOnlyConnString, CommandType.StoredProcedure, storeProcedure, parms);
        }

        /// <summary>
        /// Returns one page of stock rows for a single day, and fills the out values from the
        /// procedure's output parameters. pageSize and pageNo are passed through unchanged, so
        /// their meaning, and whether counting starts at one, is set by the procedure.
        /// </summary>
        public DataSet PagingByDateNo(DateTime pDateNo, string productId, string warehouseId, int pageSize, int pageNo, out int records, out int pages, out decimal sumType, out decimal sumStorage)
        {
            storeProcedure = "ProcReportStoragePagingByDateNo";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, storeProcedure);
            // Slots 0 to 4 are inputs. Slots 5 to 8 must be output parameters in the procedure,
            // because they are read back after the call.
            parms[0].Value = pDateNo.ToString("yyyyMMdd");
            parms[1].Value = productId;
            parms[2].Value = warehouseId;
            parms[3].Value = pageSize;
            parms[4].Value = pageNo;
            // Output values are only filled in once the procedure has finished, so they are read
            // after ExecuteDataset returns and never before.
            DataSet DataSetResult = SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, storeProcedure, parms);
            // If the procedure leaves an output as NULL, Convert throws here, because DBNull does
            // not convert to a number.
            records = Convert.ToInt32(parms[5].Value);
            pages = Convert.ToInt32(parms[6].Value);
            // The two decimal totals are taken in the order the procedure declares them: the
            // seventh parameter is read as sumType and the eighth as sumStorage.
            sumType =Convert.ToDecimal( parms[7].Value);
            sumStorage = Convert.ToDecimal(parms[8].Value);
            return DataSetResult;
        }

        /// <summary>
        /// Runs two text queries on ReportStorage for one day. The first counts the distinct
        /// product codes that match and returns the count through sumType. The second returns the
        /// matching rows themselves.
        /// </summary>
        public DataSet GetStockByProductCode(DateTime dt, string productCode, string houseCode, out decimal sumType)
        {
            // The day is formatted straight into the text, while the product prefix stays a
            // parameter. "like @ProductCode + '%'" is a prefix match: an empty code becomes '%'
            // and matches every non-null code.
            storeProcedure = "select * from ReportStorage where DateNo='{0}' and Productcode like @ProductCode + '%'";
            string sqlSumType = "select count(distinct  ProductCode)  from ReportStorage   where DateNo='{0}' and  Productcode like @ProductCode + '%'";
            // A null houseCode is not equal to string.Empty, so it also takes this branch.
            // BuildStockParameters then turns it into an empty string, and the filter becomes
            // HouseCode = ''.
            if (houseCode != string.Empty)
            {
                // The house filter is appended before Format runs, so "{0}" is still present and
                // is replaced by the yyyyMMdd day in the same call.
                storeProcedure = string.Format(storeProcedure + " and HouseCode=@HouseCode", new object[] { dt.ToString("yyyyMMdd") }); 
                sqlSumType = string.Format(sqlSumType+"  and HouseCode=@HouseCode", new object[] { dt.ToString("yyyyMMdd") });
            }
            else
            { 
                // With no house filter, only the day is substituted. The @HouseCode parameter is
                // still supplied below, but this text never refers to it.
                storeProcedure = string.Format(storeProcedure, new object[] { dt.ToString("yyyyMMdd") });
                sqlSumType=string.Format(sqlSumType,new object[]{ dt.ToString("yyyyMMdd") });
            }

            // The count query runs first as its own round trip. Its scalar result is converted to
            // decimal, so a count of 12 comes back as 12m.
            sumType = Convert.ToDecimal(SqlHelper.ExecuteScalar(readOnlyConnString, CommandType.Text, sqlSumType, BuildStockParameters(productCode, houseCode)));
           
            // BuildStockParameters is called again instead of reusing the first array, so each
            // command gets its own SqlParameter objects.
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, storeProcedure, BuildStockParameters(productCode, houseCode));
        }

        /// <summary>
        /// 库存查询参数
        /// </summary>
        /// <param name="productCode">商品编号</param>
        /// <param name="houseCode">仓库编码</param>
        /// <returns></returns>
        private static SqlParameter[] BuildStockParameters(string productCode, string houseCode)
        {
            // Nulls are replaced by empty strings, so the parameters always carry a value. An
            // empty product code then matches any code through the prefix LIKE.
            return new SqlParameter[]
            {
                new SqlParameter("@ProductCode", productCode ?? string.Empty),
                new SqlParameter("@HouseCode", houseCode ?? string.Empty)
            };
        }

        /// <summary>
        /// 获取库存表结果集，用于EXCEL导出
        /// </summary>
        /// <param name="dt">库存查询日期</param>
        /// <param name="houseCode">仓库编码</param>
        /// <returns></returns>
        public DataSet GetStocksExcel(DateTime dt, string houseCode)
        {
            // The column list is fixed for the Excel export. The day is formatted into the text,
            // and only the house code is passed as a parameter.
            storeProcedure = "select ProductCode, ProductName,Size,HouseCode,Purchase, OutStorage,Sent, Reject, Borrow, ReturnBack, RedeployOut, RedeployIn, Backtrack, LastStorage, Storage ,Lastfororder,fororder,IsOff from ReportStorage where DateNo='{0}' ";
            // As in GetStockByProductCode, a null houseCode is not equal to string.Empty and so
            // adds the HouseCode filter, which then compares against an empty string.
            if (houseCode != string.Empty)
            {
                storeProcedure = string.Format(storeProcedure + " and HouseCode=@HouseCode ", new object[] { dt.ToString("yyyyMMdd") });
            }
            else
            {
                storeProcedure = string.Format(storeProcedure, new object[] { dt.ToString("yyyyMMdd") });
            }            

            // A single @HouseCode parameter is always passed, even when the text has no house
            // filter.
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, storeProcedure, new SqlParameter("@HouseCode", houseCode ?? string.Empty));
        }

        /// <summary>
        /// 按小时统计下单数
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public DataSet GetHourlyOrders(DateTime dt)
        {
            // Returns every ReportHourly row whose DateNo is the given day. The query has no
            // parameters, because the day is formatted into the text.
            storeProcedure = "select * from ReportHourly where DateNo='{0}'";

            storeProcedure = string.Format(storeProcedure, new object[] { dt.ToString("yyyyMMdd") });

            // No parameters are passed, so this overload of ExecuteDataset is called without a
            // parameter list.
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, storeProcedure);
        }

        /// <summary>
        /// 售后明细
        /// </summary>
        /// <param name="y"></param>
        /// <param name="m"></param>
        /// <returns></returns>
        public DataSet GetAfterSaleDetail(int y, int m)
        {
            // The year and month are passed as the ints given, with no range check here. Their
            // meaning is left to the procedure.
            storeProcedure = "ProcAfterSaleDetail";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, storeProcedure);
            parms[0].Value = y;
            parms[1].Value = m;
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, storeProcedure, parms);
        }

        /// <summary>
        /// 商品销量查询
        /// </summary>
        /// <param name="startDate">开始时间</param>
        /// <param name="endDate">结束时间</param>
        /// <param name="strHouseCode">仓库编码</param>
        /// <param name="strCondition">查询条件，根据条件生成不同的SQL</param>
        /// <param name="isCollect">是否为汇称计量单位</param>
        /// <param name="pageSize"></param>
        /// <param name="pageNo"></param>
        /// <param name="records"></param>
        /// <param name="pages"></param>
        /// <param name="sumForOrder"></param>
        /// <param name="sumOrderTotal"></param>
        /// <param name="SumPurchaseOnWay"></param>
        /// <param name="SumRedeployQuantity"></param>
        /// <param name="SumType"></param>
        /// <returns></returns>
        public DataSet GetSalesInfo(string startDate,
                                    string endDate,
                                    string strHouseCode,
                                    string strCondition,
                                    byte isCollect,
                                    int pageSize,
                                    int pageNo, 
                                    out int records,
                                    out int pages,
                                    out decimal sumForOrder,
                                    out decimal sumOrderTotal,
                                    out decimal SumPurchaseOnWay,
                                    out decimal SumRedeployQuantity,
                                    out decimal SumType)
        {
            // This overload builds its command by hand instead of using the parameter cache. It
            // needs a long timeout and typed output decimals with a fixed precision and scale.
            SqlConnection connection = new SqlConnection();
            SqlDataAdapter mySqlDataAdapt = new SqlDataAdapter();
            DataSet myDataSet = new DataSet();
            connection.ConnectionString = readOnlyConnString;

            SqlCommand command = connection.CreateCommand();
            command.Connection = connection;
            command.CommandType = CommandType.StoredProcedure;
            // 300 seconds replaces the default command timeout, for a procedure that may run a
            // long time.
            command.CommandTimeout = 300;
            command.CommandText = "ProcSalesAmountByCondition";

            // Parameters are bound by name here, so their order does not matter, unlike the cached
            // arrays used by the other methods.
            SqlParameter parm = new SqlParameter("@startDate", SqlDbType.VarChar, 30);
            parm.Value = startDate;
            command.Parameters.Add(parm);

            parm = new SqlParameter("@endDate", SqlDbType.VarChar, 30);
            parm.Direction = ParameterDirection.Input;
            parm.Value = endDate;
            command.Parameters.Add(parm);

            parm = new SqlParameter("@houseCode", SqlDbType.VarChar, 20);
            parm.Value = strHouseCode;
            command.Parameters.Add(parm);

            // The condition text is sent as-is, up to 3000 characters. Anything longer is cut to
            // the declared size when the command runs.
            parm = new SqlParameter("@condition", SqlDbType.NVarChar, 3000);
            parm.Value = strCondition;
            command.Parameters.Add(parm);

            // isCollect is a byte bound to a bit parameter, so the procedure only sees it as a
            // flag: any non-zero value becomes 1.
            parm = new SqlParameter("@iscollect", SqlDbType.Bit);
            parm.Value = isCollect;
            command.Parameters.Add(parm);
            
            parm = new SqlParameter("@pageSize", System.Data.SqlDbType.Int);
            parm.Value = pageSize;
            command.Parameters.Add(parm);

            parm = new SqlParameter("@pageNo", System.Data.SqlDbType.Int);
            parm.Value = pageNo;
            command.Parameters.Add(parm);
           
            // The next seven parameters are outputs. They carry no value in, and are only readable
            // after the result has been filled.
            parm = new SqlParameter("@records", System.Data.SqlDbType.Int);
            parm.Direction = ParameterDirection.Output;
            command.Parameters.Add(parm);

            parm = new SqlParameter("@pages", System.Data.SqlDbType.Int);
            parm.Direction = ParameterDirection.Output;
            command.Parameters.Add(parm);

            // Precision and scale are set on every output decimal. Without a scale, an output
            // decimal would come back with no fractional digits.
            parm = new SqlParameter("@SumForOrder", System.Data.SqlDbType.Decimal);
            parm.Direction = ParameterDirection.Output;
            parm.Precision = 18;
            parm.Scale = 2;
            command.Parameters.Add(parm);

            parm = new SqlParameter("@SumOrderTotal", System.Data.SqlDbType.Decimal);
            parm.Direction = ParameterDirection.Output;
            parm.Precision = 18;
            parm.Scale = 2;
            command.Parameters.Add(parm);

            parm = new SqlParameter("@SumPurchaseOnWay", System.Data.SqlDbType.Decimal);
            parm.Direction = ParameterDirection.Output;
            parm.Precision = 18;
            parm.Scale = 2;
            command.Parameters.Add(parm);

            parm = new SqlParameter("@SumRedeployQuantity", System.Data.SqlDbType.Decimal);
            parm.Direction = ParameterDirection.Output;
            parm.Precision = 18;
            parm.Scale = 2;
            command.Parameters.Add(parm);

            parm = new SqlParameter("@SumType", System.Data.SqlDbType.Decimal);
            parm.Direction = ParameterDirection.Output;
            parm.Precision = 18;
            parm.Scale = 2;
            command.Parameters.Add(parm);
                    
            // Fill runs the procedure and reads all its result sets into myDataSet. The output
            // parameters are only filled in once those results have been read to the end.
            try
            {
                connection.Open();
                // The adapter is given this command after the connection has been opened by hand.
                // Fill then leaves the connection open, and the finally block closes it.
                mySqlDataAdapt.SelectCommand = command;
                mySqlDataAdapt.Fill(myDataSet);
                // Outputs are looked up by name. A NULL output makes Convert throw, and the
                // finally block still disposes the connection.
                records = Convert.ToInt32(command.Parameters["@records"].Value);
                pages = Convert.ToInt32(command.Parameters["@pages"].Value);
                sumForOrder = Convert.ToDecimal(command.Parameters["@SumForOrder"].Value);
                sumOrderTotal = Convert.ToDecimal(command.Parameters["@SumOrderTotal"].Value);
                SumPurchaseOnWay = Convert.ToDecimal(command.Parameters["@SumPurchaseOnWay"].Value);
                SumRedeployQuantity = Convert.ToDecimal(command.Parameters["@SumRedeployQuantity"].Value);
                SumType = Convert.ToDecimal(command.Parameters["@SumType"].Value);
                return myDataSet;
            }
            finally
            {
                // The connection is disposed on both success and failure. The command and adapter
                // are not disposed, and hold no connection of their own.
                connection.Dispose();
            }
        }


        /// <summary>
        /// 带查询条件的商品销量查询
        /// </summary>
        /// <param name="strCondition">查询条件</param>
        /// <param name="isCollect">是否为汇称计量单位</param>
        /// <param name="startDate">开始时间</param>
        /// <param name="endDate">结束时间</param>
        /// <param name="houseCode">仓库编号</param>
        /// <returns>数据集</returns>
        public DataSet GetSalesInfo(string strCondition, byte isCollect, string startDate, string endDate, string houseCode)
        {
            // This overload returns the whole result with no paging and no totals, for export. Its
            // parameters are passed in a different order from the paged call, with the condition
            // first.
            storeProcedure = "ProcSalesAmountByConditionExcel";
            // The cached array is filled by position. The order condition, collect flag, start,
            // end and house must match the declaration of ProcSalesAmountByConditionExcel.
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, storeProcedure);
            parms[0].Value = strCondition; 
            parms[1].Value = isCollect;
            parms[2].Value = startDate;
            parms[3].Value = endDate;
            parms[4].Value = houseCode;
          

            DataSet DataSetResult = SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, storeProcedure, parms);
            return DataSetResult;
        }


        /// <summary>
        /// Returns either a DataTable or, if anything fails, the exception's message as a string,
        /// so callers must check the type of the result. The Hashtable must contain every key read
        /// below. A missing key yields null, its ToString() call throws, and the catch turns that
        /// into the message.
        /// </summary>
        public object mGetSaleQuery(Hashtable hsParam)
        {
            try
            {
                SqlParameter[] parms;
                // The only difference between the branches is the procedure name: "1" selects
                // ProcProductSealPointQueryStatx, and any other value selects
                // ProcProductSealQueryStatx. Both branches fill the same ten parameters in the
                // same order.
                if (hsParam["@productType"].ToString().Trim() == "1")
                {
                    storeProcedure = "ProcProductSealPointQueryStatx";
                    parms = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, storeProcedure);
                    // Every value is converted to a string and trimmed before binding, so the
                    // procedures receive text, even for dates.
                    parms[0].Value = hsParam["@begindate"].ToString().Trim();
                    parms[1].Value = hsParam["@enddate"].ToString().Trim();
                    parms[2].Value = hsParam["@housecode"].ToString().Trim();
                    parms[3].Value = hsParam["@condition"].ToString().Trim();
                    parms[4].Value = hsParam["@productcode"].ToString().Trim();
                    parms[5].Value = hsParam["@size"].ToString().Trim();
                    parms[6].Value = hsParam["@style"].ToString().Trim();
                    parms[7].Value = hsParam["@categoryTotal"].ToString().Trim();
                    parms[8].Value = hsParam["@categorycode"].ToString().Trim();
                    parms[9].Value = hsParam["@brandCode"].ToString().Trim();
                }
                else
                {
                    storeProcedure = "ProcProductSealQueryStatx";
                    parms = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, storeProcedure);
                    parms[0].Value = hsParam["@begindate"].ToString().Trim();
                    parms[1].Value = hsParam["@enddate"].ToString().Trim();
                    parms[2].Value = hsParam["@housecode"].ToString().Trim();
                    parms[3].Value = hsParam["@condition"].ToString().Trim();
                    parms[4].Value = hsParam["@productcode"].ToString().Trim();
                    parms[5].Value = hsParam["@size"].ToString().Trim();
                    parms[6].Value = hsParam["@style"].ToString().Trim();
                    parms[7].Value = hsParam["@categoryTotal"].ToString().Trim();
                    parms[8].Value = hsParam["@categorycode"].ToString().Trim();
                    parms[9].Value = hsParam["@brandCode"].ToString().Trim();
                }
                // Runs on the read-only connection with a 300-second timeout. Only the first table
                // of the result is returned.
                DataSet DataSetResult = Selnotec.ERP.Common.Data.Common.LongTimeExecuteDataSet(readOnlyConnString, storeProcedure, CommandType.StoredProcedure, parms, 300);
                return DataSetResult.Tables[0];
            }
            catch (Exception ex)
            {
                // Every failure ends here, including a missing key, an invalid cast and a timeout.
                // No exception leaves this method.
                return ex.Message;
            }
        }
        /// <summary>
        /// 构建查询销售信息的查询条件
        /// </summary>
        /// <param name="productId">商品编码或前缀</param>
        /// <param name="categoryId">分类编码</param>
        /// <param name="properties">属性编码和值</param>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="categoryIds">选分类</param>
        /// <param name="brandIds">选品牌,可能为空</param>
        /// <returns></returns>
        private static string BuildConditionOfProductSalesQuery(string productId, int categoryId, Dictionary<int, int> properties,
            DateTime beginTime, DateTime endTime,
            IList<string> categoryIds, IList<string> brandIds)
        {
            // The clause starts with " where", so it only fits the {0} slot in
            // QueryProductSalesSQL. It refers to the aliases a, b and bd defined there.
            StringBuilder strCondition = new StringBuilder();
            // The end bound is exclusive, one day after endTime. This keeps every row of the end
            // day, and at the last day of a month AddDays rolls over into the next month.
            // Comparing yyyyMMdd strings with >= and < gives the same order as comparing the
            // dates.
            strCondition.AppendFormat(" where a.DateNo>='{0}' and a.DateNo<'{1}'", beginTime.ToString("yyyyMMdd"), endTime.AddDays(1).ToString("yyyyMMdd"));
            // A product code takes priority. When it is present, the category, properties and
            // brand arguments are all ignored.
            if (!string.IsNullOrEmpty(productId) && productId.Trim().Length > 0)
            {
                // Quotes are doubled before the code is placed in the literal. For example, " AB'1
                // " is trimmed to AB'1 and becomes a.ProductCode like 'AB''1%', a prefix match.
                strCondition.AppendFormat(" and a.ProductCode like '{0}%'", productId.Trim().Replace("'", "''"));
            }
            else
            {
                // A positive categoryId selects the single-category path, which also applies the
                // property filters. Otherwise the categoryIds list is used. "b" is the alias of
                // the Clothes table in the outer SQL.
                if (categoryId > 0)//二级分类查询
                {
                    strCondition.Append(ProductQueryUtil.GetSqlByCategoryAndProperties(categoryId, properties, false,"b"));
                }
                else//多级分类查询
                {
                    // GetSqlByCategoryIds returns the category filter for the list of IDs. Its
                    // result is passed to AppendFormat as the format string, not as an argument.
                    strCondition.AppendFormat(ProductQueryUtil.GetSqlByCategoryIds(categoryIds, false,"b"));
                }

                //条件里加上品牌判断
                if (brandIds != null && brandIds.Count > 0)
                {
                    // The brand filter only applies when a list with at least one ID is given. A
                    // null or empty list leaves brands unfiltered. It compares bd.BrandId, the
                    // left-joined Brand table.
                    strCondition.AppendFormat(" and bd.BrandId in ({0})", Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(brandIds));
                }
            }
            // The final clause holds the date range plus either the product-prefix filter, or the
            // category filter and the optional brand filter.
            return strCondition.ToString();
        }

        /// <summary>
        /// 分页查询产品销售信息
        /// </summary>
        /// <param name="pager">分页信息，返回记录数</param>
        /// <param name="productId">商品编码，如果有则按商品编码查询，属性、分类无效</param>
        /// <param name="categoryId">分类编码，如果有则不再允许选择属性</param>
        /// <param name="properties">属性，商品属性ID，属性值ID</param>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <returns>产品销售信息</returns>
        public DataTable QueryProductSalesByPager(PagingInfo pager,
            string productId, int categoryId, Dictionary<int, int> properties,
            DateTime beginTime, DateTime endTime,
            IList<string> categoryIds, IList<string> brandIds)
        {
            // Builds the same condition as QueryProductSales, so the paged rows and the unpaged
            // rows cover the same data.
            string condition = BuildConditionOfProductSalesQuery(productId, categoryId, properties,
                beginTime, endTime, categoryIds, brandIds);

            // The condition replaces {0} before "group by a.ProductCode". The SQL then returns one
            // row per product code, with the sums and the min() of its name, size and brand.
            storeProcedure = string.Format(QueryProductSalesSQL, condition);

            // The total is only counted when pager.Records is 0. A caller that changes the filters
            // has to reset Records to 0 first, or the count from the earlier query is kept.
            if (pager.Records == 0)
            {
                // Counts the rows of the grouped query, which is the number of distinct product
                // codes. The result is written back into the caller's pager.
                pager.Records = Common.GetRowCount(storeProcedure, false);
            }
            // Pages are ordered by the 商品编码 alias, the product code. That alias is defined in
            // QueryProductSalesSQL and must not be renamed there alone. Only pager.PageSize and
            // pager.PageNo are read here.
            return Common.GetPagedData(
                 storeProcedure,
                 "ORDER BY 商品编码 asc",
                 pager.PageSize,
                 pager.PageNo,
                 false).Tables[0];
        }

        /// <summary>
        /// 产品销售统计，不分页
        /// </summary>
        /// <param name="productId">商品编码，如果有则按商品编码查询，属性、分类无效</param>
        /// <param name="categoryId">分类编码，如果有则不再允许选择属性</param>
        /// <param name="properties">属性，商品属性ID，属性值ID</param>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <returns>产品销售信息</returns>
        public DataTable QueryProductSales(string productId, int categoryId, Dictionary<int, int> properties,
            DateTime beginTime, DateTime endTime,
            IList<string> categoryIds, IList<string> brandIds)
        {
            // Uses the same condition builder as the paged method, so both return the same rows
            // for the same arguments.
            string condition = BuildConditionOfProductSalesQuery(productId, categoryId, properties,
                beginTime, endTime, categoryIds, brandIds);

            storeProcedure = string.Format(QueryProductSalesSQL, condition);
            // Runs the grouped query in one call, without paging, and returns the first table.
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, storeProcedure).Tables[0];


        }

        #region 查询预留接口
        /// <summary>
        /// 销售次数
        /// </summary>
        /// <param name="hsParam"></param>
        /// <returns></returns>
        public object mGetSaleQuery1(Hashtable hsParam)
        {
            // Has the same shape as mGetSaleQuery: a DataTable on success, or the exception
            // message as a string. This group also needs an @developId key, bound to an eleventh
            // parameter.
            try
            {
                SqlParameter[] parms;
                if (hsParam["@productType"].ToString().Trim() == "1")
                {
                    storeProcedure = "ProcProductSealQueryStatxByNoneAndSizeDayPoint";
                    // The parameter set is discovered through connString, but the call runs on
                    // readOnlyConnString. Both databases must therefore declare the procedure with
                    // the same parameters in the same order.
                    parms = SqlHelperParameterCache.GetSpParameterSet(connString, storeProcedure);
                    parms[0].Value = hsParam["@begindate"].ToString().Trim();
                    parms[1].Value = hsParam["@enddate"].ToString().Trim();
                    parms[2].Value = hsParam["@housecode"].ToString().Trim();
                    parms[3].Value = hsParam["@condition"].ToString().Trim();
                    parms[4].Value = hsParam["@productcode"].ToString().Trim();
                    parms[5].Value = hsParam["@size"].ToString().Trim();
                    parms[6].Value = hsParam["@style"].ToString().Trim();
                    parms[7].Value = hsParam["@categoryTotal"].ToString().Trim();
                    parms[8].Value = hsParam["@categorycode"].ToString().Trim();
                    parms[9].Value = hsParam["@brandCode"].ToString().Trim();
                    // Index 10 requires an eleventh parameter in the procedure. A procedure with
                    // only ten would make this index fall outside the cached array, and the catch
                    // would return the message.
                    parms[10].Value = hsParam["@developId"].ToString().Trim();
                }
                else
                {
                    storeProcedure = "ProcProductSealQueryStatxByNoneAndSizeDay";
                    parms = SqlHelperParameterCache.GetSpParameterSet(connString, storeProcedure);
                    parms[0].Value = hsParam["@begindate"].ToString().Trim();
                    parms[1].Value = hsParam["@enddate"].ToString().Trim();
                    parms[2].Value = hsParam["@housecode"].ToString().Trim();
                    parms[3].Value = hsParam["@condition"].ToString().Trim();
                    parms[4].Value = hsParam["@productcode"].ToString().Trim();
                    parms[5].Value = hsParam["@size"].ToString().Trim();
                    parms[6].Value = hsParam["@style"].ToString().Trim();
                    parms[7].Value = hsParam["@categoryTotal"].ToString().Trim();
                    parms[8].Value = hsParam["@categorycode"].ToString().Trim();
                    parms[9].Value = hsParam["@brandCode"].ToString().Trim();
                    parms[10].Value = hsParam["@developId"].ToString().Trim();
                }
                // This group uses a 120-second timeout, while mGetSaleQuery uses 300.
                DataSet DataSetResult = Selnotec.ERP.Common.Data.Common.LongTimeExecuteDataSet(readOnlyConnString, storeProcedure, CommandType.StoredProcedure, parms, 120);
                return DataSetResult.Tables[0];
            }
            catch (Exception ex)
            {
                // Any exception, including a missing key in hsParam, is returned as its message
                // text, not thrown.
                return ex.Message;
            }
        }
        /// <summary>
        /// 销售任务
        /// </summary>
        /// <param name="hsParam"></param>
        /// <returns></returns>
        public object mGetSaleQuery2(Hashtable hsParam)
        {
            try
            {
                SqlParameter[] parms;
                if (hsParam["@productType"].ToString().Trim() == "1")
                {
                    storeProcedure = "ProcProductSealQueryStatxByNoneAndSizeMonthPint";
                    // Same flow as mGetSaleQuery1. Only the procedure names differ, chosen by
                    // whether @productType is "1".
                    parms = SqlHelperParameterCache.GetSpParameterSet(connString, storeProcedure);
                    parms[0].Value = hsParam["@begindate"].ToString().Trim();
                    parms[1].Value = hsParam["@enddate"].ToString().Trim();
                    parms[2].Value = hsParam["@housecode"].ToString().Trim();
                    parms[3].Value = hsParam["@condition"].ToString().Trim();
                    parms[4].Value = hsParam["@productcode"].ToString().Trim();
                    parms[5].Value = hsParam["@size"].ToString().Trim();
                    parms[6].Value = hsParam["@style"].ToString().Trim();
                    parms[7].Value = hsParam["@categoryTotal"].ToString().Trim();
                    parms[8].Value = hsParam["@categorycode"].ToString().Trim();
                    parms[9].Value = hsParam["@brandCode"].ToString().Trim();
                    parms[10].Value = hsParam["@developId"].ToString().Trim();
                }
                else
                {
                    storeProcedure = "ProcProductSealQueryStatxByNoneAndSizeMonth";
                    parms = SqlHelperParameterCache.GetSpParameterSet(connString, storeProcedure);
                    parms[0].Value = hsParam["@begindate"].ToString().Trim();
                    parms[1].Value = hsParam["@enddate"].ToString().Trim();
                    parms[2].Value = hsParam["@housecode"].ToString().Trim();
                    parms[3].Value = hsParam["@condition"].ToString().Trim();
                    parms[4].Value = hsParam["@productcode"].ToString().Trim();
                    parms[5].Value = hsParam["@size"].ToString().Trim();
                    parms[6].Value = hsParam["@style"].ToString().Trim();
                    parms[7].Value = hsParam["@categoryTotal"].ToString().Trim();
                    parms[8].Value = hsParam["@categorycode"].ToString().Trim();
                    parms[9].Value = hsParam["@brandCode"].ToString().Trim();
                    parms[10].Value = hsParam["@developId"].ToString().Trim();
                }
                // Executes on the read-only connection and returns only the first table.
                DataSet DataSetResult = Selnotec.ERP.Common.Data.Common.LongTimeExecuteDataSet(readOnlyConnString, storeProcedure, CommandType.StoredProcedure, parms, 120);
                return DataSetResult.Tables[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 按品类销售次数
        /// </summary>
        /// <param name="hsParam"></param>
        /// <returns></returns>
        public object mGetSaleQuery3(Hashtable hsParam)
        {
            try
            {
                SqlParameter[] parms;
                if (hsParam["@productType"].ToString().Trim() == "1")
                {
                    // "1" for @productType selects the ...DayPoint procedure. Any other value,
                    // including one padded with spaces before Trim, selects ...Day.
                    storeProcedure = "ProcProductSealQueryStatxByCategoryDayPoint";
                    parms = SqlHelperParameterCache.GetSpParameterSet(connString, storeProcedure);
                    parms[0].Value = hsParam["@begindate"].ToString().Trim();
                    parms[1].Value = hsParam["@enddate"].ToString().Trim();
                    parms[2].Value = hsParam["@housecode"].ToString().Trim();
                    parms[3].Value = hsParam["@condition"].ToString().Trim();
                    parms[4].Value = hsParam["@productcode"].ToString().Trim();
                    parms[5].Value = hsParam["@size"].ToString().Trim();
                    parms[6].Value = hsParam["@style"].ToString().Trim();
                    parms[7].Value = hsParam["@categoryTotal"].ToString().Trim();
                    parms[8].Value = hsParam["@categorycode"].ToString().Trim();
                    parms[9].Value = hsParam["@brandCode"].ToString().Trim();
                    parms[10].Value = hsParam["@developId"].ToString().Trim();
                }
                else
                {
                    storeProcedure = "ProcProductSealQueryStatxByCategoryDay";
                    parms = SqlHelperParameterCache.GetSpParameterSet(connString, storeProcedure);
                    parms[0].Value = hsParam["@begindate"].ToString().Trim();
                    parms[1].Value = hsParam["@enddate"].ToString().Trim();
                    parms[2].Value = hsParam["@housecode"].ToString().Trim();
                    parms[3].Value = hsParam["@condition"].ToString().Trim();
                    parms[4].Value = hsParam["@productcode"].ToString().Trim();
                    parms[5].Value = hsParam["@size"].ToString().Trim();
                    parms[6].Value = hsParam["@style"].ToString().Trim();
                    parms[7].Value = hsParam["@categoryTotal"].ToString().Trim();
                    parms[8].Value = hsParam["@categorycode"].ToString().Trim();
                    parms[9].Value = hsParam["@brandCode"].ToString().Trim();
                    parms[10].Value = hsParam["@developId"].ToString().Trim();
                }
                // Executes with the same eleven positional parameters and the 120-second timeout
                // as the other grouped queries.
                DataSet DataSetResult = Selnotec.ERP.Common.Data.Common.LongTimeExecuteDataSet(readOnlyConnString, storeProcedure, CommandType.StoredProcedure, parms, 120);
                return DataSetResult.Tables[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 按品类销售任务
        /// </summary>
        /// <param name="hsParam"></param>
        /// <returns></returns>
        public object mGetSaleQuery4(Hashtable hsParam)
        {
            try
            {
                SqlParameter[] parms;
                if (hsParam["@productType"].ToString().Trim() == "1")
                {
                    // "1" selects ProcProductSealQueryStatxByCategoryMonthPoint, and any other
                    // value selects ProcProductSealQueryStatxByCategoryMonth. The parameters are
                    // the same.
                    storeProcedure = "ProcProductSealQueryStatxByCategoryMonthPoint";
                    parms = SqlHelperParameterCache.GetSpParameterSet(connString, storeProcedure);
                    parms[0].Value = hsParam["@begindate"].ToString().Trim();
                    parms[1].Value = hsParam["@enddate"].ToString().Trim();
                    parms[2].Value = hsParam["@housecode"].ToString().Trim();
                    parms[3].Value = hsParam["@condition"].ToString().Trim();
                    parms[4].Value = hsParam["@productcode"].ToString().Trim();
                    parms[5].Value = hsParam["@size"].ToString().Trim();
                    parms[6].Value = hsParam["@style"].ToString().Trim();
                    parms[7].Value = hsParam["@categoryTotal"].ToString().Trim();
                    parms[8].Value = hsParam["@categorycode"].ToString().Trim();
                    parms[9].Value = hsParam["@brandCode"].ToString().Trim();
                    parms[10].Value = hsParam["@developId"].ToString().Trim();
                }
                else
                {
                    storeProcedure = "ProcProductSealQueryStatxByCategoryMonth";
                    parms = SqlHelperParameterCache.GetSpParameterSet(connString, storeProcedure);
                    parms[0].Value = hsParam["@begindate"].ToString().Trim();
                    parms[1].Value = hsParam["@enddate"].ToString().Trim();
                    parms[2].Value = hsParam["@housecode"].ToString().Trim();
                    parms[3].Value = hsParam["@condition"].ToString().Trim();
                    parms[4].Value = hsParam["@productcode"].ToString().Trim();
                    parms[5].Value = hsParam["@size"].ToString().Trim();
                    parms[6].Value = hsParam["@style"].ToString().Trim();
                    parms[7].Value = hsParam["@categoryTotal"].ToString().Trim();
                    parms[8].Value = hsParam["@categorycode"].ToString().Trim();
                    parms[9].Value = hsParam["@brandCode"].ToString().Trim();
                    parms[10].Value = hsParam["@developId"].ToString().Trim();
                }
                // Only the first table of the DataSet is returned. Any further result sets from
                // the procedure are dropped.
                DataSet DataSetResult = Selnotec.ERP.Common.Data.Common.LongTimeExecuteDataSet(readOnlyConnString, storeProcedure, CommandType.StoredProcedure, parms, 120);
                return DataSetResult.Tables[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 按款销售次数
        /// </summary>
        /// <param name="hsParam"></param>
        /// <returns></returns>
        public object mGetSaleQuery5(Hashtable hsParam)
        {
            try
            {
                SqlParameter[] parms;
                if (hsParam["@productType"].ToString().Trim() == "1")
                {
                    // "1" selects ProcProductSealQueryStatxByStyleDayPoint, and any other value
                    // selects ProcProductSealQueryStatxByStyleDay. The parameters are bound in the
                    // same order as the other queries.
                    storeProcedure = "ProcProductSealQueryStatxByStyleDayPoint";
                    parms = SqlHelperParameterCache.GetSpParameterSet(connString, storeProcedure);
                    parms[0].Value = hsParam["@begindate"].ToString().Trim();
                    parms[1].Value = hsParam["@enddate"].ToString().Trim();
                    parms[2].Value = hsParam["@housecode"].ToString().Trim();
                    parms[3].Value = hsParam["@condition"].ToString().Trim();
                    parms[4].Value = hsParam["@productcode"].ToString().Trim();
                    parms[5].Value = hsParam["@size"].ToString().Trim();
                    parms[6].Value = hsParam["@style"].ToString().Trim();
                    parms[7].Value = hsParam["@categoryTotal"].ToString().Trim();
                    parms[8].Value = hsParam["@categorycode"].ToString().Trim();
                    parms[9].Value = hsParam["@brandCode"].ToString().Trim();
                    parms[10].Value = hsParam["@developId"].ToString().Trim();
                }
                else
                {
                    storeProcedure = "ProcProductSealQueryStatxByStyleDay";
                    parms = SqlHelperParameterCache.GetSpParameterSet(connString, storeProcedure);
                    parms[0].Value = hsParam["@begindate"].ToString().Trim();
                    parms[1].Value = hsParam["@enddate"].ToString().Trim();
                    parms[2].Value = hsParam["@housecode"].ToString().Trim();
                    parms[3].Value = hsParam["@condition"].ToString().Trim();
                    parms[4].Value = hsParam["@productcode"].ToString().Trim();
                    parms[5].Value = hsParam["@size"].ToString().Trim();
                    parms[6].Value = hsParam["@style"].ToString().Trim();
                    parms[7].Value = hsParam["@categoryTotal"].ToString().Trim();
                    parms[8].Value = hsParam["@categorycode"].ToString().Trim();
                    parms[9].Value = hsParam["@brandCode"].ToString().Trim();
                    parms[10].Value = hsParam["@developId"].ToString().Trim();
                }
                // Runs on readOnlyConnString with a 120-second timeout, like the other grouped
                // queries.
                DataSet DataSetResult = Selnotec.ERP.Common.Data.Common.LongTimeExecuteDataSet(readOnlyConnString, storeProcedure, CommandType.StoredProcedure, parms, 120);
                return DataSetResult.Tables[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// 按款销售任务
        /// </summary>
        /// <param name="hsParam"></param>
        /// <returns></returns>
        public object mGetSaleQuery6(Hashtable hsParam)
        {
            try
            {
                SqlParameter[] parms;
                if (hsParam["@productType"].ToString().Trim() == "1")
                {
                    // "1" selects ProcProductSealQueryStatxByStyleMonthPoint, and any other value
                    // selects ProcProductSealQueryStatxByStyleMonth. The eleven parameters are
                    // filled in the same order.
                    storeProcedure = "ProcProductSealQueryStatxByStyleMonthPoint";
                    parms = SqlHelperParameterCache.GetSpParameterSet(connString, storeProcedure);
                    parms[0].Value = hsParam["@begindate"].ToString().Trim();
                    parms[1].Value = hsParam["@enddate"].ToString().Trim();
                    parms[2].Value = hsParam["@housecode"].ToString().Trim();
                    parms[3].Value = hsParam["@condition"].ToString().Trim();
                    parms[4].Value = hsParam["@productcode"].ToString().Trim();
                    parms[5].Value = hsParam["@size"].ToString().Trim();
                    parms[6].Value = hsParam["@style"].ToString().Trim();
                    parms[7].Value = hsParam["@categoryTotal"].ToString().Trim();
                    parms[8].Value = hsParam["@categorycode"].ToString().Trim();
                    parms[9].Value = hsParam["@brandCode"].ToString().Trim();
                    parms[10].Value = hsParam["@developId"].ToString().Trim();
                }
                else
                {
                    storeProcedure = "ProcProductSealQueryStatxByStyleMonth";
                    parms = SqlHelperParameterCache.GetSpParameterSet(connString, storeProcedure);
                    parms[0].Value = hsParam["@begindate"].ToString().Trim();
                    parms[1].Value = hsParam["@enddate"].ToString().Trim();
                    parms[2].Value = hsParam["@housecode"].ToString().Trim();
                    parms[3].Value = hsParam["@condition"].ToString().Trim();
                    parms[4].Value = hsParam["@productcode"].ToString().Trim();
                    parms[5].Value = hsParam["@size"].ToString().Trim();
                    parms[6].Value = hsParam["@style"].ToString().Trim();
                    parms[7].Value = hsParam["@categoryTotal"].ToString().Trim();
                    parms[8].Value = hsParam["@categorycode"].ToString().Trim();
                    parms[9].Value = hsParam["@brandCode"].ToString().Trim();
                    parms[10].Value = hsParam["@developId"].ToString().Trim();
                }
                // The parameters were discovered through connString, but execution runs on
                // readOnlyConnString.
                DataSet DataSetResult = Selnotec.ERP.Common.Data.Common.LongTimeExecuteDataSet(readOnlyConnString, storeProcedure, CommandType.StoredProcedure, parms, 120);
                return DataSetResult.Tables[0];
            }
            catch (Exception ex)
            {
                // As in every query of this group, a failure comes back as the message string, so
                // callers must check for a string before treating the result as a DataTable.
                return ex.Message;
            }
        }
        #endregion
    }
}
