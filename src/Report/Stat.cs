/*
 * Runs read-only statistics queries for orders, shipments, returns, after-sales work, gift cards
 * and stock, and turns a date range or filter text into DataSets, DataTables, parsed summary
 * strings or output values. Most plain date-range reports go through one private helper that sends
 * a begin time and an end time to a named stored procedure with the long timeout. The other
 * methods either get parameter arrays from SqlHelperParameterCache and fill them by position, or
 * build T-SQL text from flags and caller-supplied fragments. Each method first writes the
 * inherited spName field, sometimes with SQL text rather than a procedure name, and then uses it
 * for the call. Output parameters are read only after the command has run.
 */
namespace Selnotec.ERP.DAL.Report
{
    #region 系统命名空间

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Text;

    using Microsoft.ApplicationBlocks.Data;

    using Selnotec.ERP.Common.Data;

    #endregion

    /// <summary>
    /// Uses spName, readOnlyConnString and connString, which it inherits because this class does
    /// not declare them. Almost every query goes to readOnlyConnString. TimeOut only reaches the
    /// database through the Common LongTime helpers, so calls made straight through SqlHelper use
    /// the library's default command timeout.
    /// </summary>
    public class Stat : DalBase
    {
        /// <summary>
        /// 订单统计 超时时间
        /// </summary>
        private const int TimeOut = 600;

        /// <summary>
        /// Calls a summary procedure whose third parameter returns text, with rows separated by ';'
        /// and fields by ','. For example, "a,1;b,2" becomes the arrays {"a","1"} and {"b","2"}.
        /// Unlike GetReturnReplaceBaseStat, nothing is trimmed: an empty output yields one array
        /// holding a single empty field, and a trailing ';' adds one such array at the end.
        /// </summary>
        public List<string[]> GetSummary(DateTime beginTime,DateTime endTime)
        {
            spName = "[StatSummary200810]";
            // Indexes 0 to 2 follow the procedure's declared parameter order, so reordering the
            // procedure's parameters silently changes what each slot means here.
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, spName);
            parameters[0].Value = beginTime;
            parameters[1].Value = endTime;
            // Runs as a non-query with TimeOut; any result sets are discarded and only the output
            // parameter is used.
            Selnotec.ERP.Common.Data.Common.LongTimeExecuteNonQuery(readOnlyConnString, spName, CommandType.StoredProcedure, parameters, TimeOut);
            // Read only after the call, once the procedure has filled the output.
            string result = parameters[2].Value.ToString();

            string[] summaryArray = result.Split(';');
            List<string[]> summaryList = new List<string[]>();
            foreach (string s in summaryArray)
            {
                summaryList.Add(s.Split(','));
            }

            return summaryList;
        }

        #region 按日期范围查询
        /// <summary>
        /// Shared path for the simple date-range reports. It builds the BeginTime and EndTime
        /// parameters directly instead of asking the parameter cache, so the named procedure must
        /// accept these two parameters. It runs the procedure on the read-only connection with
        /// TimeOut and returns every result table it produces.
        /// </summary>
        private DataSet GetDataSetByTimeRange(string spName, DateTime beginTime, DateTime endTime)
        {
            SqlParameter[] parameters = new SqlParameter[2] { 
                new SqlParameter("BeginTime", SqlDbType.DateTime), 
                new SqlParameter("EndTime", SqlDbType.DateTime) 
            };
            parameters[0].Value = beginTime;
            parameters[1].Value = endTime;
            return Selnotec.ERP.Common.Data.Common.LongTimeExecuteDataSet(readOnlyConnString, spName, CommandType.StoredProcedure, parameters, TimeOut);
        }
        #endregion "按日期范围查询"

        #region 已发货订单地域分布

        /// <summary>
        /// 已发货订单地域分布统计
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataSet GetAreaOrderStat(DateTime beginTime, DateTime endTime)
        {
            // The area and city variants differ only in the procedure they name; both go through
            // the shared helper.
            return GetDataSetByTimeRange("StatOrderByArea", beginTime, endTime);
        }

        /// <summary>
        /// 已发货订单地域分布统计
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataSet GetCityOrderStat(DateTime beginTime, DateTime endTime)
        {
            return GetDataSetByTimeRange("StatOrderByCity", beginTime, endTime);
        }
        #endregion

        #region 已发货订单商品分类统计

        /// <summary>
        /// 已发货订单商品分类统计
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataSet GetProductCategoryStat(DateTime beginTime, DateTime endTime)
        {
            return GetDataSetByTimeRange("StatOrderByCategory", beginTime, endTime);
        }

        #endregion

        /// <summary>
        /// 已发货订单按来源媒体分布
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataSet GetOrderByMedia(DateTime beginTime, DateTime endTime)
        {
            return GetDataSetByTimeRange("StatOrderByMedia", beginTime, endTime);
        }

        #region 衬衫、西服、套装尺寸分布统计

        /// <summary>
        /// 已发货衬衫、西服尺寸分布统计。
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataSet GetShirtStat(DateTime beginTime, DateTime endTime)
        {
            return GetDataSetByTimeRange("StatShirt", beginTime, endTime);
        }

        /// <summary>
        /// 已发货裤子尺寸分布统计
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataSet GetPantsStat(DateTime beginTime, DateTime endTime)
        {
            return GetDataSetByTimeRange("StatPants", beginTime, endTime);
        }
        /// <summary>
        /// 裤子尺寸分布统计
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataSet GetPantsStatAllOrders(DateTime beginTime, DateTime endTime)
        {
            // The AllOrders variants use the same helper and differ only in the procedure name
            // they pass.
            return GetDataSetByTimeRange("StatPantsAllOrders", beginTime, endTime);
        }


        /// <summary>
        /// 已发货订单中套装分布统计
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataTable GetSuitStat(DateTime beginTime, DateTime endTime)
        {
            // Only the first result table is returned, so Tables[0] throws if the procedure
            // produces no result set.
            return GetDataSetByTimeRange("StatOrderBySuit", beginTime, endTime).Tables[0];
        }
        #endregion

        /// <summary>
        /// 按品牌统计已发货有效订单
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        public DataSet StatValidOrderByBrand(DateTime beginTime, DateTime endTime)
        {
            return GetDataSetByTimeRange("StatValidOrderByBrand", beginTime, endTime);
        }

        #region 所有订单统计
        /// <summary>
        /// 按品牌统计已发货订单
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        public DataSet StatAllOrderByBrand(DateTime beginTime, DateTime endTime)
        {
            return GetDataSetByTimeRange("StatAllOrderByBrand", beginTime, endTime);
        }

        /// <summary>
        /// 已发货订单地域分布统计
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataSet GetAreaAllOrderStat(DateTime beginTime, DateTime endTime)
        {
            return GetDataSetByTimeRange("StatAllOrderByArea", beginTime, endTime);
        }

        /// <summary>
        /// 已发货订单地域分布统计
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataSet GetCityAllOrderStat(DateTime beginTime, DateTime endTime)
        {
            return GetDataSetByTimeRange("StatAllOrderByCity", beginTime, endTime);
        }
        #endregion

        #region 已发货订单商品分类统计

        /// <summary>
        /// 已发货订单商品分类统计
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataSet GetProductCategoryAllStat(DateTime beginTime, DateTime endTime)
        {
            return GetDataSetByTimeRange("StatAllOrderByCategory", beginTime, endTime);
        }
        #endregion

        /// <summary>
        /// 已发货订单按来源媒体分布
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataSet GetAllOrderByMedia(DateTime beginTime, DateTime endTime)
        {
            return GetDataSetByTimeRange("StatAllOrderByMedia", beginTime, endTime);
        }

        #region 衬衫、西服尺寸分布统计、套装统计

        /// <summary>
        /// 已发货衬衫、西服尺寸分布统计。
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataSet GetShirtStatAllOrders(DateTime beginTime, DateTime endTime)
        {
            return GetDataSetByTimeRange("StatShirtAllOrders", beginTime, endTime);
        }

        /// <summary>
        /// 已发货订单中套装分布统计
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataTable GetSuitStatAllOrders(DateTime beginTime, DateTime endTime)
        {
            return GetDataSetByTimeRange("StatAllOrderBySuit", beginTime, endTime).Tables[0];
        }

        #endregion

        #region 品牌小时销售统计
        /// <summary>
        /// 品牌小时销售统计
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public DataTable GetBrandHourlySalesData(DateTime date)
        {
            // The field is assigned, but the helper takes the name as an argument, so the value
            // passed on the next line is what runs.
            spName = "StatBrandHourly";
            // Covers one whole calendar day: any time, for example 14:30, is cut to that day's
            // midnight, and the end becomes the next midnight.
            return GetDataSetByTimeRange(spName, date.Date, date.Date.AddDays(1)).Tables[0];
        }
        #endregion

        #region 畅销商品统计
        /// <summary>
        /// 畅销商品统计
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <param name="rows"></param>
        /// <returns></returns>
        public DataTable GetHotSales(DateTime beginTime, DateTime endTime, int rows)
        {
            // Same pattern as the date-range reports, with a third cached parameter that receives
            // rows unchanged.
            spName = "StatHot";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, spName);
            parameters[0].Value = beginTime;
            parameters[1].Value = endTime;
            parameters[2].Value = rows;
            return Selnotec.ERP.Common.Data.Common.LongTimeExecuteDataSet(readOnlyConnString, spName, CommandType.StoredProcedure,
                parameters, TimeOut).Tables[0];
        }

        /// <summary>
        /// 畅销商品统计(所有订单)
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <param name="rows"></param>
        /// <returns></returns>
        public DataTable GetValidHotSales(DateTime beginTime, DateTime endTime, int rows)
        {
            // Same three-slot layout as GetHotSales; only the procedure name differs.
            spName = "StatHotAllValid";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, spName);
            parameters[0].Value = beginTime;
            parameters[1].Value = endTime;
            parameters[2].Value = rows;
            return Selnotec.ERP.Common.Data.Common.LongTimeExecuteDataSet(readOnlyConnString, spName, CommandType.StoredProcedure,
                parameters, TimeOut).Tables[0];
        }
        #endregion

        #region 退货分析统计
        /// <summary>
        /// Unlike the helper-based reports, this overload runs with SqlHelper's default command
        /// timeout instead of TimeOut.
        /// </summary>
        public DataSet CSReport(DateTime beginTime, DateTime endTime)
        {
            spName = "StatCS";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, spName);
            parameters[0].Value = beginTime;
            parameters[1].Value = endTime;
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, spName,
                parameters); 
        }
        #endregion

        #region 退货分析报表(修改增加配送商和时间段条件)
        /// <summary>
        /// condition, groupBy and dept go to the procedure unchanged, while the two dates are sent
        /// as text instead of DateTime values.
        /// </summary>
        public DataSet CSReport(DateTime startDate, DateTime endDate, string condition, string groupBy, string dept)
        {
            spName = "StatCSEx2";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, spName);
            parameters[0].Value = condition;
            parameters[1].Value = groupBy;
            // The "s" format produces sortable yyyy-MM-ddTHH:mm:ss text with no fractional
            // seconds, so any milliseconds on startDate or endDate are dropped.
            parameters[2].Value = startDate.ToString("s");
            parameters[3].Value = endDate.ToString("s");
            parameters[4].Value = dept;
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, spName,
                parameters);
        }
        #endregion

        #region 售后情况报表
        /// <summary>
        /// 售后情况报表
        /// </summary>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <returns>数据集</returns>
        public DataSet AfterSalesView(DateTime beginTime, DateTime endTime, out int orders, out int ordersSum, out int changeOut)
        {
            spName = "ProcAfterSaleView2";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, spName);
            parameters[0].Value = beginTime;
            parameters[1].Value = endTime;

            // The DataSet has to be fetched before the output parameters are read on the lines
            // below, because only the executed command fills their values.
            DataSet ds= SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, spName,
                parameters);

            // Convert.ToInt32 accepts any numeric output, but a DBNull output throws
            // InvalidCastException, so the procedure must set all three counts.
            orders = Convert.ToInt32(parameters[2].Value);
            ordersSum = Convert.ToInt32(parameters[3].Value);
            changeOut = Convert.ToInt32(parameters[4].Value);

            return ds;
        }
        #endregion

        #region 多次换货情况报表
        /// <summary>
        /// 多次换货情况报表
        /// </summary>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <returns>数据集</returns>
        public DataSet RepetitiousChangeView(DateTime beginTime, DateTime endTime)
        {
            spName = "[ProcAfterSaleViewRepetitiousChanges]";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, spName);
            parameters[0].Value = beginTime;
            parameters[1].Value = endTime;

            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, spName,
                parameters);
        }
        #endregion

        #region 货到付款报表
        /// <summary>
        /// 货到付款统计
        /// </summary>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <returns>数据集</returns>
        public DataSet GetDAPStat(DateTime beginTime, DateTime endTime)
        {
            spName = "[StatDAPSum]";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, spName);
            parameters[0].Value = beginTime;
            parameters[1].Value = endTime;

            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, spName,
                parameters);
        }
        #endregion

        #region COD报表
        /// <summary>
        /// 货到付款统计
        /// </summary>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <returns>数据集</returns>
        public DataSet GetCODStat(DateTime beginTime, DateTime endTime)
        {
            spName = "[StatCODSum]";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, spName);
            parameters[0].Value = beginTime;
            parameters[1].Value = endTime;

            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, spName,
                parameters);
        }
        #endregion

        #region 商品追销报表
        /// <summary>
        /// 商品追销报表
        /// </summary>
        /// <param name="productCode"></param>
        /// <param name="purchaseAmount"></param>
        /// <param name="purchaseTime"></param>
        /// <param name="t1"></param>
        /// <param name="t2"></param>
        /// <returns></returns>
        public string GetProductForecast(string productCode, int purchaseAmount, string purchaseTime, DateTime t1, DateTime t2)
        {
            // Runs a procedure whose sixth parameter is an output that is returned as text.
            // purchaseTime is passed as a string, while t1 and t2 are passed as DateTime values.
            spName = "ZxjStockStatEx";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, spName);
            parameters[0].Value = productCode;
            parameters[1].Value = purchaseAmount;
            parameters[2].Value = purchaseTime;
            parameters[3].Value = t1;
            parameters[4].Value = t2;

            // Uses ExecuteNonQuery because only the output value is used. No timeout is passed, so
            // the library default applies.
            SqlHelper.ExecuteNonQuery(readOnlyConnString, CommandType.StoredProcedure, spName, parameters);
            return parameters[5].Value.ToString();
        }
        #endregion

        #region 配送商结算报表

        /// <summary>
        /// Runs the cost procedure with TimeOut and then reads three outputs: the order count goes
        /// to orders, the fourth parameter goes to sum, and the fifth parameter is returned.
        /// </summary>
        public decimal GetSentOrderCost(DateTime beginTime, DateTime endTime, out int orders, out decimal sum)
        {
            spName = "StatSentOrderCost";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, spName);
            parameters[0].Value = beginTime;
            parameters[1].Value = endTime;
            // Gives the three output slots an initial value of 0 before the call.
            parameters[2].Value = 0;
            parameters[3].Value = 0;
            parameters[4].Value = 0;
            Selnotec.ERP.Common.Data.Common.LongTimeExecuteNonQuery(readOnlyConnString, spName, CommandType.StoredProcedure,
                parameters, TimeOut);
            // The direct cast needs a boxed int; a DBNull here throws InvalidCastException, unlike
            // the two decimals below, which have a DBNull guard.
            orders = (int)parameters[2].Value;
            // DBNull maps to 0. Otherwise the value must already be a boxed decimal, because an
            // unboxing cast does not convert other numeric types. For example, DBNull gives 0 and
            // 12.50m gives 12.50.
            sum = (parameters[3].Value == DBNull.Value) ? 0 : (decimal)parameters[3].Value;
            return (parameters[4].Value == DBNull.Value) ? 0 : (decimal)parameters[4].Value;
        }
        #endregion

        #region 套装销售统计
        public DataTable StatSuitSalesData(DateTime beginTime, DateTime endTime, bool validOrderOnly)
        {
            spName = "StatSuit";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, spName);
            parameters[0].Value = beginTime;
            parameters[1].Value = endTime;
            // The bool is passed unchanged as the procedure's third cached parameter.
            parameters[2].Value = validOrderOnly;

            DataSet ds = Selnotec.ERP.Common.Data.Common.LongTimeExecuteDataSet(readOnlyConnString, spName, CommandType.StoredProcedure, parameters, TimeOut);
            // When the shared emptiness check reports the DataSet as empty, callers receive null
            // instead of a table, so they must test for null before using the result.
            if (Selnotec.ERP.Common.Data.Common.DataSetIsEmpty(ds))
            {
                return null;
            }
            return ds.Tables[0];
        }
        #endregion

        #region 商品进销存统计
        public DataSet GetCategoryStocksStat(DateTime time)
        {
            spName = "ProcPartCostStatX";
            // Unlike the other reports, this one uses connString instead of readOnlyConnString,
            // sends only @beginDate, and passes no TimeOut.
            SqlParameter[] sqlParameters = new SqlParameter[] { new SqlParameter("@beginDate", time) };
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, spName, sqlParameters);
        } 
        #endregion

        #region 货位调整建议报表
        /// <summary>
        /// 货位调整统计
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public DataTable GetRedeploySuggestion(DateTime date)
        {
            // spName holds SQL text here, which is run as CommandType.Text. The window is
            // half-open: rows from midnight of the given day up to, but not including, the next
            // midnight.
            spName = "select * from ReportRedeploySuggestion where [到货时间]>=@BeginTime and [到货时间]<@EndTime";
            SqlParameter[] parameters = new SqlParameter[] {
                new SqlParameter("@BeginTime", date.Date),
                new SqlParameter("@EndTime", date.Date.AddDays(1))
            };

            // Tables[0] is the single SELECT's result.
            DataTable dt = SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, spName, parameters).Tables[0];
            // Removes the view's first column, so callers receive the remaining columns in their
            // original order.
            dt.Columns.RemoveAt(0);
            return dt;
        }
        #endregion
        
        #region 礼品卡使用情况
        /// <summary>
        /// 礼品卡使用情况
        /// </summary>
        /// <param name="batchId"></param>
        /// <returns></returns>
        public DataTable GetGiftCardUsage(string batchId)
        {
            // Merges two queries in memory. The first lists the batch's used cards together with
            // their order and user. The second lists the product names of those orders.
            spName = GetGiftCardUsageSql;
            // A null batchId is replaced before the parameter is built, so the parameter always
            // has a non-null value.
            SqlParameter parameter = new SqlParameter("@BatchId", batchId ?? string.Empty);

            // The card query is parameterized through @BatchId, while the detail query below has
            // the batch id formatted into its text.
            DataTable dt = SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, spName, parameter).Tables[0];            
            // 各订单所购商品，按订单号并入一列
            DataTable details = SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, string.Format(GetOrderDetailOfCardSql, (batchId ?? string.Empty).Replace("'", "''"))).Tables[0];
            // This text column is not part of the query result; it is added here and filled row by
            // row below.
            dt.Columns.Add("商品", typeof(string));
            foreach (DataRow row in dt.Rows)
            {
                List<string> products = new List<string>();
                // Filters the detail rows by the current row's order number, which is concatenated
                // into the DataTable filter expression without quotes. Each card row scans the
                // whole detail table, so the cost grows with the number of cards times the number
                // of detail rows.
                foreach (DataRow detail in details.Select("FormCode=" + row["订单号"]))
                {
                    products.Add(detail["ProductName"].ToString());
                }
                // Names are joined with commas: for example, detail rows "A" and "B" give "A,B",
                // and an order with no detail rows gets an empty string.
                row["商品"] = string.Join(",", products.ToArray());
            }
            return dt;            
        }

        /// <summary>
        /// Lists each card of the batch whose UsedSum is above 0, with its order, user and order
        /// time. The cash column is Price + TransferPrice − UsedSum, for example 300 + 10 − 100 =
        /// 210.
        /// </summary>
        private const string GetGiftCardUsageSql = @"select cardId 卡号, u.username 用户名,
c.FormCode 订单号,PostTime 下单时间,Addressee 客户姓名, Price+TransferPrice-c.usedsum 现金消费金额
from GiftCard c (nolock) 
join OrderForm f (nolock)  on c.FormCode=f.FormCode 
join Users u (nolock) on u.userid=f.userid 
where c.UsedSum>0 and BatchId=@BatchId";

        /// <summary>
        /// Composite-format template: {0} is placed inside single quotes, which is why the caller
        /// doubles every single quote in the batch id first, so ab'c becomes ab''c.
        /// </summary>
        private const string GetOrderDetailOfCardSql = @"select FormCode,ProductName from OrderDetail (nolock) where FormCode in 
			( select Formcode from GiftCard c (nolock) where  c.UsedSum>0 and BatchId='{0}'
			)";
        #endregion

        #region 退换货商品统计
        /// <summary>
        /// 退换货商品统计（新系统）
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="queryString"></param>
        /// <param name="isContainsSerialName"></param>
        /// <param name="isByMonth"></param>
        /// <returns></returns>
        public DataTable GetReturnReplaceProductsStatForNew(DateTime begin, DateTime end, string queryString, bool isContainsSerialName, bool isByMonth)
        {
            // Builds one T-SQL statement from two flags. The same isByMonth and
            // isContainsSerialName values switch the SELECT, GROUP BY and ORDER BY lists, so a
            // column added to one list must be added to the others, or SQL Server rejects the
            // column that is neither grouped nor aggregated.
            StringBuilder queryStr = new StringBuilder();
            if (isByMonth)
            {
                // DATENAME(month, AuditTime) yields the month's name, which becomes the AuditMonth
                // column.
                queryStr.Append("SELECT DATENAME(month ,AuditTime) AuditMonth,T2.Categorycode,Reason,T3.ReasonId,SUM(T1.amount) SumAmount,Brand");
            }
            else
            {
                queryStr.Append("SELECT T2.Categorycode,Reason,T3.ReasonId,SUM(T1.amount) SumAmount,Brand");
            }
            if (isContainsSerialName)
            {
                queryStr.Append(",ProductSerialName,Color");
            }
            queryStr.Append(" FROM dbo.ReturnsDetail(nolock) T1 INNER JOIN dbo.Clothes(nolock) T2 ON T2.clothescode=T1.productcode");
            queryStr.Append(" INNER JOIN returnsform(nolock)T4 ON T1.returnscode=T4.returnscode");
            queryStr.Append(" left join AcceptDetail(nolock) T5 on T4.acceptCode=T5.acceptCode and T1.lineId=T5.orderlineId and T5.direction=0");
            // Reasons come from ReturnReasonNew here; the old-system method joins ReturnReason
            // instead.
            queryStr.Append(" left join  ReturnReasonNew (nolock)T3 ON T5.ReasonID=T3.ReasonId");

            queryStr.Append(" left join New_ProductSerial(nolock) n on T2.productSerialCode=n.productSerialCode");
            queryStr.Append(" left join Brand b(nolock) ON n.BrandId = b.BrandId");

            // Only Status=1 rows count, and both ends of the range are inclusive, so a row with
            // AuditTime equal to end is counted.
            queryStr.Append(" WHERE Status=1 AND AuditTime>=@BeginTime AND AuditTime<=@EndTime ");
            // Keeps only reason ids that are three characters long. The length of a missing reason
            // is NULL, so this also drops returns with no matching AcceptDetail row, even though
            // T5 is left-joined.
            queryStr.Append(" and len(T5.ReasonId)=3");
            if (!string.IsNullOrEmpty(queryString))
            {
                // queryString is appended unchanged right after the fixed conditions, so it must
                // begin with a connector such as " and ..." and may name only columns from the
                // joined tables.
                queryStr.Append(queryString);
            }
            if (isByMonth)
            {
                queryStr.Append(" Group By DATENAME(month ,AuditTime),T2.Categorycode,Reason,T3.ReasonId,Brand");
            }
            else
            {
                queryStr.Append(" Group By T2.Categorycode,Reason,T3.ReasonId,Brand");
            }
            if (isContainsSerialName)
            {
                // The serial and color columns are added to the GROUP BY after Brand, matching the
                // extension of the SELECT list above.
                queryStr.Append(",ProductSerialName,color");
            }

            if (isByMonth)
            {
                queryStr.Append(" Order By DATENAME(month ,AuditTime),Brand");
            }
            else
            {
                queryStr.Append(" Order By Brand");
            }

            // Only the two dates are sent as parameters; every other value is already in the SQL
            // text.
            SqlParameter[] parameters = new SqlParameter[] {
                new SqlParameter("@BeginTime", begin),
                new SqlParameter("@EndTime", end)
            };
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, queryStr.ToString(), parameters).Tables[0];
        }

        /// <summary>
        /// 退换货商品统计（老系统）
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="queryString"></param>
        /// <param name="isContainsSerialName"></param>
        /// <param name="isByMonth"></param>
        /// <returns></returns>
        public DataTable GetReturnReplaceProductsStat(DateTime begin, DateTime end, string queryString, bool isContainsSerialName, bool isByMonth)
        {
            // Builds the same query shape as the new-system method, but leaves the reason id
            // column out of SELECT and GROUP BY, joins ReturnReason, and applies the opposite
            // reason filter.
            StringBuilder queryStr = new StringBuilder();
            if (isByMonth)
            {
                queryStr.Append("SELECT DATENAME(month ,AuditTime) AuditMonth,T2.Categorycode,Reason,SUM(T1.amount) SumAmount,Brand");
            }
            else
            {
                queryStr.Append("SELECT T2.Categorycode,Reason,SUM(T1.amount) SumAmount,Brand");
            }
            if (isContainsSerialName)
            {
                queryStr.Append(",ProductSerialName,Color");
            }
            queryStr.Append(" FROM dbo.ReturnsDetail(nolock) T1 INNER JOIN dbo.Clothes(nolock) T2 ON T2.clothescode=T1.productcode");
            queryStr.Append(" INNER JOIN returnsform(nolock)T4 ON T1.returnscode=T4.returnscode");
            queryStr.Append(" left join AcceptDetail(nolock) T5 on T4.acceptCode=T5.acceptCode and T1.lineId=T5.orderlineId and T5.direction=0");
            queryStr.Append(" left join  ReturnReason (nolock)T3 ON T5.ReasonID=T3.ReasonId");

            queryStr.Append(" left join New_ProductSerial(nolock) n on T2.productSerialCode=n.productSerialCode");
            queryStr.Append(" left join Brand b(nolock) ON n.BrandId = b.BrandId");

            queryStr.Append(" WHERE Status=1 AND AuditTime>=@BeginTime AND AuditTime<=@EndTime ");

            // Complement of the new-system filter, with NULL length counted as 2 so that returns
            // with no reason row stay in. For example, NULL gives 2 and the row is kept, "101"
            // gives 3 and the row is dropped, and a two-character id is kept.
            queryStr.Append(" and (case when len(T5.ReasonId) is null then 2 else len(T5.ReasonId) end)<>3");

            // As in the new-system method, the fragment follows the fixed conditions and must
            // begin with a connector.
            if (!string.IsNullOrEmpty(queryString))
            {
                queryStr.Append(queryString);
            }

            if (isByMonth)
            {
                queryStr.Append(" Group By DATENAME(month ,AuditTime),T2.Categorycode,Reason,Brand");
            }
            else
            {
                queryStr.Append(" Group By T2.Categorycode,Reason,Brand");
            }
            if (isContainsSerialName)
            {
                queryStr.Append(",ProductSerialName,color");
            }
            if (isByMonth)
            {
                queryStr.Append(" Order By DATENAME(month ,AuditTime),Brand");
            }
            else
            {
                queryStr.Append(" Order By Brand");
            }
            SqlParameter[] parameters = new SqlParameter[] {
                new SqlParameter("@BeginTime", begin),
                new SqlParameter("@EndTime", end)
            };
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, queryStr.ToString(), parameters).Tables[0];
        }
        #endregion

        #region 发货统计
        /// <summary>
        /// 发货统计(新系统)
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="buildOrderForm"></param>
        /// <param name="queryString"></param>
        /// <param name="isContainsSerialName"></param>
        /// <param name="isByMonth"></param>
        /// <returns></returns>
        public DataTable GetSendProductAmountForNew(DateTime begin,DateTime end,string buildOrderForm,string queryString,bool isContainsSerialName,bool isByMonth)
        {
            // Sends one T-SQL batch: SELECT INTO fills four temp tables, one final SELECT produces
            // the report, and the temp tables are then dropped. SELECT INTO and DROP return no
            // rows, so Tables[0] is the final SELECT's result.
            StringBuilder queryStr = new StringBuilder();
            // The month name is always computed, even when isByMonth is false, because the later
            // join matches products on both code and month.
            queryStr.Append("select formCode,DateName(month ,DeliverTime) DeliverMonth");
            queryStr.Append(" into #orderForm_table from orderForm(nolock)");
            queryStr.Append(" where DeliverTime>=@BeginTime and DeliverTime<=@EndTime and OrderType=1 ");
            // The same buildOrderForm text is appended to the WHERE clause of both the order and
            // the return temp tables, so any column it names must exist in both orderForm and
            // returnsForm.
            if (!string.IsNullOrEmpty(buildOrderForm))
            {
                queryStr.Append(buildOrderForm);
            }

            // Returns are selected by audit time and Status=1, and their audit month is stored
            // under the same DeliverMonth name so both sets can be combined.
            queryStr.Append(" select returnsCode,DateName(month,auditTime) DeliverMonth");
            queryStr.Append(" into #ReturnsForm_table from returnsForm(nolock)");
            queryStr.Append(" where auditTime>=@BeginTime and auditTime<=@EndTime and status=1 ");
            if (!string.IsNullOrEmpty(buildOrderForm))
            {
                queryStr.Append(buildOrderForm);
            }

            // The per-month product list is a UNION of ordered and returned products. UNION
            // removes duplicates, so each month and product pair appears once, and a product that
            // was only returned still gets a row.
            queryStr.Append(" select DeliverMonth,productCode");
            queryStr.Append(" into #Product_table");
            queryStr.Append(" from (");
            queryStr.Append(" select DeliverMonth,productCode from #orderForm_table(nolock) f left join orderdetail(nolock) o on f.formcode=o.formcode");
            queryStr.Append(" union");
            queryStr.Append(" select DeliverMonth,productCode from #ReturnsForm_table(nolock) r left join returnsDetail(nolock) d on r.returnsCode=d.returnsCode");
            queryStr.Append(" ) as t");

            // Order quantities are summed per month and product from shipped orders only, so
            // returned-only products have no row in this table.
            queryStr.Append(" select f.DeliverMonth,productCode,sum(orderAmount) OrderSumAmount");
            queryStr.Append(" into #ProductSum_table");
            queryStr.Append(" from #orderForm_table(nolock) f left join orderdetail(nolock) o on f.formcode=o.formcode group by f.DeliverMonth,productCode");

            // Both strings stay empty unless their flag is set, so one format string serves every
            // layout. For example, isByMonth true with isContainsSerialName false gives "select
            // p.DeliverMonth,c.Categorycode,...,Brand" and "group by
            // p.DeliverMonth,c.Categorycode,Brand".
            string SelectMonthString = string.Empty;
            if (isByMonth) SelectMonthString = "p.DeliverMonth,";
            string serialName = string.Empty;
            if (isContainsSerialName) serialName = ",ProductSerialName,Color";
            // isnull turns the missing sum of a returned-only product into 0 before aggregation,
            // so such products appear with 0.
            queryStr.AppendFormat(" select {0}c.Categorycode,sum(isnull(OrderSumAmount,0)) OrderSumAmount,Brand{1}",SelectMonthString,serialName);
            // The format text has no placeholders, so AppendFormat behaves like Append on these
            // lines.
            queryStr.AppendFormat(" from #Product_table(nolock) p");
            // The left join needs both product code and month to match, so a product ordered in
            // one month and returned in another has its order amount counted only under the order
            // month.
            queryStr.AppendFormat(" left join #ProductSum_table(nolock) t on p.productCode=t.productCode and p.DeliverMonth=t.DeliverMonth");
            queryStr.AppendFormat(" left join clothes(nolock) c on c.clothescode=p.productcode");
            queryStr.AppendFormat(" left join New_ProductSerial(nolock) n on c.productSerialCode=n.productSerialCode");
            queryStr.AppendFormat(" left join Brand b(nolock) on n.BrandId = b.BrandId");

            // "where 1=1" lets queryString always begin with " and ...".
            queryStr.Append(" where 1=1 ");
            if (!string.IsNullOrEmpty(queryString))
            {
                queryStr.Append(queryString);
            }
            queryStr.AppendFormat(" group by {0}c.Categorycode,Brand{1}",SelectMonthString,serialName);

            // The drops run in the same batch after the final SELECT; without them the temp tables
            // would remain until the connection's session ends.
            queryStr.Append(" drop table #orderForm_table");
            queryStr.Append(" drop table #ReturnsForm_table");
            queryStr.Append(" drop table #Product_table");
            queryStr.Append(" drop table #ProductSum_table");

            SqlParameter[] parameters = new SqlParameter[] {
                new SqlParameter("@BeginTime", begin),
                new SqlParameter("@EndTime", end)
            };
            // Only the two dates are parameters; the flags and fragments are already in the text.
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, queryStr.ToString(), parameters).Tables[0];
        }

        /// <summary>
        /// 老系统发货统计
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="buildString"></param>
        /// <param name="queryString"></param>
        /// <param name="isContainsSerialName"></param>
        /// <param name="isByMonth"></param>
        /// <returns></returns>
        public DataTable GetSendProductAmount(DateTime begin, DateTime end, string buildString, string queryString, bool isContainsSerialName, bool isByMonth)
        {
            // Old-system version: a single temp table holds shipped orders (OrderType=1,
            // DeliverTime inclusive at both ends) filtered by buildString. It is then joined to
            // order details, clothes, serials and brands and grouped by category and brand.
            StringBuilder queryStr = new StringBuilder();
            // Status, OrderType and HouseCode are copied into the temp table, so queryString in
            // the final WHERE can refer to them through alias f.
            queryStr.Append("select formCode,DeliverTime,status,OrderType,HouseCode");
            queryStr.Append(" into #orderForm_table from orderForm(nolock)");
            queryStr.Append(" where DeliverTime>=@BeginTime");
            queryStr.Append(" and DeliverTime<=@EndTime");
            queryStr.Append(" and OrderType=1 ");
            if (!string.IsNullOrEmpty(buildString))
            {
                queryStr.Append(buildString);
            }
            if (isByMonth)
            {
                // In the monthly layout, DATENAME of DeliverTime is repeated in the GROUP BY
                // below, so the SELECT and GROUP BY expressions have to stay identical.
                queryStr.Append(" select DateName(month ,DeliverTime) DeliverMonth,c.Categorycode,sum(orderAmount) OrderSumAmount,Brand");
            }
            else
            {
                queryStr.Append(" select c.Categorycode,sum(orderAmount) OrderSumAmount,Brand");
            }
            if (isContainsSerialName)
            {
                queryStr.Append(",ProductSerialName,Color");
            }

            queryStr.Append(" from #orderForm_table(nolock) f");
            queryStr.Append(" left join orderdetail(nolock) o on f.formcode=o.formcode");
            queryStr.Append(" left join clothes(nolock) c on c.clothescode=o.productcode");
            queryStr.Append(" left join New_ProductSerial(nolock) n on c.productSerialCode=n.productSerialCode");
            queryStr.Append(" left join Brand b(nolock) on n.BrandId = b.BrandId");
            // As in the new-system method, "1=1" lets queryString begin with " and ...".
            queryStr.Append(" where 1=1 ");
            if (!string.IsNullOrEmpty(queryString))
            {
                queryStr.Append(queryString);
            }
            if (isByMonth)
            {
                queryStr.Append(" group by DateName(month ,DeliverTime),c.Categorycode,Brand");
            }
            else
            {
                queryStr.Append(" group by c.Categorycode,Brand");
            }
            if (isContainsSerialName)
            {
                queryStr.Append(",ProductSerialName,color");
            }
            // Dropped inside the batch after the result SELECT, so the result set is already
            // produced when the drop runs.
            queryStr.Append(" drop table #orderForm_table");
            SqlParameter[] parameters = new SqlParameter[] {
                new SqlParameter("@BeginTime", begin),
                new SqlParameter("@EndTime", end)
            };
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, queryStr.ToString(), parameters).Tables[0];
        }
        #endregion

        #region 取库位
        /// <summary>
        /// 取零库
        /// </summary>
        /// <returns></returns>
        public DataTable GetAllStoreHouse()
        {
            // Returns the code and name of every store house whose name matches the LIKE pattern
            // anywhere in the text.
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text,
                "Select HouseCode,HouseName From StoreHouse Where HouseName Like'%零库%'").Tables[0];
        }
        #endregion 

        #region 取品牌
        /// <summary>
        /// 取品牌
        /// </summary>
        /// <returns></returns>
        public DataTable GetAllBrand()
        {
            // Returns every brand row unfiltered, with its id and name.
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text,
                "Select BrandId,Brand From Brand").Tables[0];
        }
        #endregion 

        #region 退订原因
        /// <summary>
        /// 取退订原因（新）
        /// </summary>
        /// <returns></returns>
        public DataTable GetReturnReason()
        {
            // Skips deleted, NULL and zero-length reasons and returns them in sortorder.
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text,
                "Select Reason From ReturnReason Where isDelete=0 and Reason is not null and len(Reason)>0 order by sortorder").Tables[0];
        }

        /// <summary>
        /// 新退订原因（新）
        /// </summary>
        /// <returns></returns>
        public DataTable GetReturnReasonForAddReason()
        {
            // Returns the report template rows that are not deleted, with column name and
            // contained reason ids, ordered by sortBy.
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text,
"select columnName,containReasonId from ReturnReasonReportTemplate(nolock) where isDelete=0 order by sortBy"
                ).Tables[0];
        }

        /// <summary>
        /// 根据退订原因分类查找退订原因
        /// </summary>
        /// <param name="categoryName"></param>
        /// <returns></returns>
        public DataTable GetReturnReasonByCategoryName(string categoryName)
        {
            // Collects reasons from every non-deleted category with the given name; GROUP BY
            // reason removes texts that repeat across those categories.
            StringBuilder queryStr = new StringBuilder();
            queryStr.Append("select reason from returnReason(nolock)");
            queryStr.Append(" where categoryId in (");
            queryStr.Append(" select categoryId from returnReasonCategory(nolock) where isDelete=0 and categoryName=@CategoryName)");
            queryStr.Append(" group by reason"); 
            // A null categoryName is replaced before the parameter is built, so the query always
            // receives a non-null value.
            SqlParameter parameter = new SqlParameter("@CategoryName", categoryName ?? string.Empty);
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, queryStr.ToString(), parameter).Tables[0];            
        }
        #endregion 

        #region 单品号与单品信息
        /// <summary>
        /// 取单品号与单品名称
        /// </summary>
        /// <returns></returns>
        public DataTable GetCategoryCodeAndName()
        {
            // dbo.GetCategoryName is evaluated for each clothes row, and DISTINCT then keeps one
            // row per code and name pair.
            StringBuilder queryStr = new StringBuilder();
            queryStr.Append("select distinct c.Categorycode,dbo.GetCategoryName(c.categorycode) CategoryName from Clothes(nolock) c");
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, queryStr.ToString()).Tables[0];            
        }        
        #endregion 

        #region 退换货商品配送商统计
        /// <summary>
        /// Like GetSummary, parses the third output parameter into rows separated by ';' and fields
        /// separated by ','. Unlike GetSummary, it first drops the last character and returns an
        /// empty list when the output is empty.
        /// </summary>
        public List<string[]> GetReturnReplaceBaseStat(DateTime beginTime, DateTime endTime)
        {
            spName = "ReturnReplaceBaseStat";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, spName);
            parameters[0].Value = beginTime;
            parameters[1].Value = endTime;
            Selnotec.ERP.Common.Data.Common.LongTimeExecuteNonQuery(readOnlyConnString, spName, CommandType.StoredProcedure, parameters, TimeOut);
            // Read after the procedure has run with TimeOut, when the output has been filled.
            object result = parameters[2].Value;
            List<string[]> summaryList = new List<string[]>();
            // An empty output skips parsing, so callers get a list with no entries.
            if (!string.IsNullOrEmpty(result.ToString()))
            {
                // Drops the final character, expected to be a trailing ';'. For example,
                // "a,1;b,2;" becomes "a,1;b,2" and then {"a","1"} and {"b","2"}. Without a
                // trailing ';', the last field loses its final character instead.
                result = result.ToString().Substring(0, result.ToString().Length - 1);
                string[] summaryArray = result.ToString().Split(';');
                foreach (string s in summaryArray)
                {
                    summaryList.Add(s.Split(','));
                }
            }
            return summaryList;
        }
        #endregion
        
        #region 退换货统计                
                
        /// <summary>
        /// 退换货统计(每日按人)
        /// </summary>
        /// <param name="end">统计日期</param>
        /// <param name="byDayOrByWeek">统计类型-置0时按周统计,置1时按日统计</param>
        /// <param name="byPerson">按人统计标识-置1时按人统计,置0时不按人统计</param>
        /// <param name="employeeNo">员工编号</param>
        /// <returns>统计表</returns>
        public DataTable GetReturnReplaceStatForPerson(DateTime end, int byDayOrByWeek,int byPerson, string employeeNo)
        {
            // Parameters are built by name rather than taken from the cache, and @start receives
            // the end argument.
            spName = "ProcReturnReportForPerson";

            SqlParameter[] parameters = new SqlParameter[] {
                new SqlParameter("@start",end),
                new SqlParameter("@byDayOrByWeek",byDayOrByWeek),
                new SqlParameter("@byPerson",byPerson),
                new SqlParameter("@employeeNo",employeeNo),
            };
            // Uses the SqlHelper overload that takes the procedure name and a parameter list
            // without a command type or TimeOut, and returns only the first table.
            return SqlHelper.ExecuteDataset(readOnlyConnString, spName, parameters).Tables[0];
        }

        /// <summary>
        /// 退换货统计(每日总计)
        /// </summary>
        /// <param name="end">统计日期</param>
        /// <param name="byDayOrByWeek">统计类型-置0时按周统计,置1时按日统计</param>
        /// <returns>统计表</returns>
        public DataTable GetReturnReplaceStatForTotal(DateTime end, int byDayOrByWeek)
        {
            // Same call shape as the per-person report, with only the date and the day/week flag.
            spName = "ProcReturnReportForTotal";
            SqlParameter[] parameters = new SqlParameter[]{
                new SqlParameter("@start",end),
                new SqlParameter("@byDayOrByWeek",byDayOrByWeek),                
            };
            // Same overload as the per-person report; the first result table is returned.
            return SqlHelper.ExecuteDataset(readOnlyConnString, spName, parameters).Tables[0];
        }
        #endregion
    }
}
