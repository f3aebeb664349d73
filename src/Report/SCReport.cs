/*
 * Builds stock and logistics reports. GetStockLackReport reads one row of stockLack for a date and
 * maps its Chinese-named columns into a StockLackReportInfo, turning each ratio column into a
 * percentage string. QueryWebLostOrders runs an inline query that lists the products short on a
 * given day, each with stock figures from three house codes. The seven GetExpressReport methods
 * share one shape: fetch the cached parameter set of a named procedure on the read-only
 * connection, fill the inputs by position, run it without reading rows, and return the trailing
 * parameter as a string. They differ only in procedure name, except that GetExpressReportKuan adds
 * an expressID input, which moves its result to index 8.
 */
namespace Selnotec.ERP.DAL.Report
{
    #region 命名空间

    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Text;

    using Selnotec.ERP.Model.Report;

    using Microsoft.ApplicationBlocks.Data;
    #endregion


    public class SCReport : DalBase
    {
        public StockLackReportInfo GetStockLackReport(DateTime time)
        {
            const string sql = "select * from stockLack where 日期='";
            // The date is formatted as yyyy-MM-dd and placed inside quotes, so only the day part
            // of time counts; 14:30 and midnight on the same day select the same row.
            mProcName = sql + time.ToString("yyyy-MM-dd") + "'";
            IDataReader reader = SqlHelper.ExecuteReader(connString, CommandType.Text, mProcName);
            StockLackReportInfo info = null;
            // Only the first row is read; when the date has no row, info stays null and the method
            // returns null.
            if (reader.Read())
            {
                info = new StockLackReportInfo();

                /*全部在销产品数据*/
                StockLackInfo AllProductsLack = new StockLackInfo();
                // Each count is unboxed straight to int, so the column must come back as a
                // non-null SQL int; a NULL, bigint or decimal value throws InvalidCastException.
                AllProductsLack.Products = (int)reader["全部在销产品品种"];
                // BJLack, SHLack, GZLack and TotalLack are written through without being created
                // here, so StockLackInfo must already hold instances of them.
                AllProductsLack.BJLack.Number = (int)reader["全部在销产品北京缺货品种"];
                // A ratio is turned into a string, parsed with decimal.Parse under the current
                // culture, then formatted with "p", which multiplies by 100 and appends the
                // culture's percent sign; for example, 0.1234 gives 12.34 followed by that sign,
                // and a NULL column gives an empty string that fails to parse.
                AllProductsLack.BJLack.Percentage = decimal.Parse(reader["全部在销产品北京缺货比例"].ToString()).ToString("p");
                AllProductsLack.SHLack.Number = (int)reader["全部在销产品上海缺货品种"];
                AllProductsLack.SHLack.Percentage = decimal.Parse(reader["全部在销产品上海缺货比例"].ToString()).ToString("p");
                AllProductsLack.GZLack.Number = (int)reader["全部在销产品广州缺货品种"];
                AllProductsLack.GZLack.Percentage = decimal.Parse(reader["全部在销产品广州缺货比例"].ToString()).ToString("p");
                AllProductsLack.TotalLack.Number = (int)reader["全部在销产品缺货品种"];
                AllProductsLack.TotalLack.Percentage = decimal.Parse(reader["全部在销产品缺货比例"].ToString()).ToString("p");
                info.AllProductsLack = AllProductsLack;

                /*全部热销产品数据*/
                StockLackInfo HotProductsLack = new StockLackInfo();
                // Same mapping as the first group, reading the 全部热销产品 columns into
                // HotProductsLack.
                HotProductsLack.Products = (int)reader["全部热销产品品种"];
                HotProductsLack.BJLack.Number = (int)reader["全部热销产品北京缺货品种"];
                HotProductsLack.BJLack.Percentage = decimal.Parse(reader["全部热销产品北京缺货比例"].ToString()).ToString("p");
                HotProductsLack.SHLack.Number = (int)reader["全部热销产品上海缺货品种"];
                HotProductsLack.SHLack.Percentage = decimal.Parse(reader["全部热销产品上海缺货比例"].ToString()).ToString("p");
                HotProductsLack.GZLack.Number = (int)reader["全部热销产品广州缺货品种"];
                HotProductsLack.GZLack.Percentage = decimal.Parse(reader["全部热销产品广州缺货比例"].ToString()).ToString("p");
                HotProductsLack.TotalLack.Number = (int)reader["全部热销产品缺货品种"];
                HotProductsLack.TotalLack.Percentage = decimal.Parse(reader["全部热销产品缺货比例"].ToString()).ToString("p");
                info.HotProductsLack = HotProductsLack;
                /*全部在销热销产品数据*/
                StockLackInfo HotOnSaleProductsLack = new StockLackInfo();
                // Third group: the 上架热销产品 columns fill HotOnSaleProductsLack with the same casts
                // and formatting.
                HotOnSaleProductsLack.Products = (int)reader["上架热销产品品种"];
                HotOnSaleProductsLack.BJLack.Number = (int)reader["上架热销产品北京缺货品种"];
                HotOnSaleProductsLack.BJLack.Percentage = decimal.Parse(reader["上架热销产品北京缺货比例"].ToString()).ToString("p");
                HotOnSaleProductsLack.SHLack.Number = (int)reader["上架热销产品上海缺货品种"];
                HotOnSaleProductsLack.SHLack.Percentage = decimal.Parse(reader["上架热销产品上海缺货比例"].ToString()).ToString("p");
                HotOnSaleProductsLack.GZLack.Number = (int)reader["上架热销产品广州缺货品种"];
                HotOnSaleProductsLack.GZLack.Percentage = decimal.Parse(reader["上架热销产品广州缺货比例"].ToString()).ToString("p");
                HotOnSaleProductsLack.TotalLack.Number = (int)reader["上架热销产品缺货品种"];
                HotOnSaleProductsLack.TotalLack.Percentage = decimal.Parse(reader["上架热销产品缺货比例"].ToString()).ToString("p");
                info.HotOnSaleProductsLack = HotOnSaleProductsLack;
                /*被迫下架数据*/
                NumberPercentum OffSales = new NumberPercentum();
                // Single figures with a ratio use NumberPercentum, with the same int cast and "p"
                // formatting as the groups above.
                OffSales.Number = (int)reader["被迫下架品种"];
                OffSales.Percentage = decimal.Parse(reader["被迫下架比例"].ToString()).ToString("p");
                info.OffSales = OffSales;
                /*调拨在途数据*/
                NumberPercentum OnRedeploy = new NumberPercentum();
                OnRedeploy.Number = (int)reader["调拨在途品种"];
                OnRedeploy.Percentage = decimal.Parse(reader["调拨在途品种比例"].ToString()).ToString("p");
                info.OnRedeploy = OnRedeploy;

                NumberPercentum OnRedeployAmount = new NumberPercentum();
                // This pair reads a piece count, 调拨在途件数, rather than a variety count, and pairs it
                // with its own ratio column.
                OnRedeployAmount.Number = (int)reader["调拨在途件数"];
                OnRedeployAmount.Percentage = decimal.Parse(reader["调拨在途件数比例"].ToString()).ToString("p");
                info.OnRedeployAmount = OnRedeployAmount;
                /*三地均有货品种数量*/

                info.ThreeAllInStock = (int)reader["三地均有货品种"];
                /*三地不均衡数据*/
                NumberPercentum ThreeUnbalance = new NumberPercentum();
                // Closes the mapping with the 三地不均衡 count and ratio.
                ThreeUnbalance.Number = (int)reader["三地不均衡品种"];
                ThreeUnbalance.Percentage = decimal.Parse(reader["三地不均衡比例"].ToString()).ToString("p");
                info.ThreeUnbalance = ThreeUnbalance;
            }
            // Closing the reader also closes the connection that SqlHelper opened for it.
            reader.Close();
            return info;
        }

        public DataTable QueryWebLostOrders(DateTime date)
        {
            StringBuilder sb = new StringBuilder();
            // The day is written into the T-SQL variable @t as yyyy-MM-dd, and the rest of the
            // batch reads it from there.
            sb.AppendFormat("declare @t varchar(10)   set @t = '{0}'", date.ToString("yyyy-MM-dd"));
            // Shortages come from fororder_log rows whose addtime, converted with style 120 and
            // cut to ten characters, equals @t; they are summed per product. Inner joins to
            // Clothes and Product drop any code missing from either table. Stock for house codes
            // 0101, 0201 and 0301 comes from reportstorage rows whose dateno equals @t without
            // dashes, that is yyyyMMdd. The left joins and isnull show a missing stock row as 0
            // rather than removing the product.
            sb.Append(@"select t.productcode 产品编码,ProductName 品名,[size] 尺寸,缺货件数,isnull(a.storage,0) 北京库存,isnull(b.storage,0) 上海库存,
isnull(g.storage,0) 广州库存
from 
(
select   productcode,sum(amount) 缺货件数
from fororder_log   
where convert(varchar(10),addtime,120)=@t 
group by productcode
) t 
inner join Clothes c on c.clothescode=t.productcode
inner join Product p on c.Productcode=p.ProductCode
left join   
(
select    productcode,storage from reportstorage where housecode='0101' and dateno=replace(@t,'-','')
) a on t.productcode=a.productcode
left join  
(
select    productcode,storage from reportstorage where housecode='0201' and dateno=replace(@t,'-','')
) b on t.productcode=b.productcode
left join  
(
select    productcode,storage from reportstorage where housecode='0301' and dateno=replace(@t,'-','')
) g on t.productcode=g.productcode
");
            // This query uses the main connString, unlike the express reports below, and returns
            // only the first table.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sb.ToString()).Tables[0];
        }

        /// <summary>
        /// 作业区物流配送服务评估报表
        /// </summary>
        /// <param name="dayBegin">统计开始日期</param>
        /// <param name="weekBegin">统计开始日期</param>
        /// <param name="monthBegin">统计开始日期</param>
        /// <param name="quarterBegin">统计开始日期</param>
        /// <param name="yearBegin">统计开始日期</param>
        /// <param name="endTime">统计截止日期</param>
        /// <param name="conditon">查询参数</param>
        /// <returns>CSV文件路径</returns>
        public string GetExpressReportAnQi(DateTime dayBegin, DateTime weekBegin, DateTime monthBegin, DateTime quarterBegin, DateTime yearBegin, DateTime endTime, string conditon)
        {
            // Indexes 0 to 6 are the inputs in the procedure's declared order, and index 7 is read
            // back as the result, so the procedure must declare exactly this layout.
            mProcName = "ZxjExpressReportAnQi";
            // The set is cached per connection string and procedure name, and the ExecuteNonQuery
            // call below must use the same readOnlyConnString.
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, mProcName);

            parameters[0].Value = dayBegin;
            parameters[1].Value = weekBegin;
            parameters[2].Value = monthBegin;
            parameters[3].Value = quarterBegin;
            parameters[4].Value = yearBegin;
            parameters[5].Value = endTime;
            parameters[6].Value = conditon;
            // ExecuteNonQuery is used because only the output value is needed; any rows the
            // procedure selects are discarded.
            SqlHelper.ExecuteNonQuery(readOnlyConnString, CommandType.StoredProcedure, mProcName, parameters);
            // A DBNull output comes back as an empty string.
            return parameters[7].Value.ToString();
        }

        /// <summary>
        /// 作业区物流配送服务评估报表
        /// </summary>
        /// <param name="dayBegin">统计开始日期</param>
        /// <param name="weekBegin">统计开始日期</param>
        /// <param name="monthBegin">统计开始日期</param>
        /// <param name="quarterBegin">统计开始日期</param>
        /// <param name="yearBegin">统计开始日期</param>
        /// <param name="endTime">统计截止日期</param>
        /// <param name="conditon">查询参数</param>
        /// <returns>CSV文件路径</returns>
        public string GetExpressReportJuShou(DateTime dayBegin, DateTime weekBegin, DateTime monthBegin, DateTime quarterBegin, DateTime yearBegin, DateTime endTime, string conditon)
        {
            // Same layout as GetExpressReportAnQi: seven inputs and the result at index 7.
            mProcName = "ZxjExpressReportJuShou";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, mProcName);

            parameters[0].Value = dayBegin;
            parameters[1].Value = weekBegin;
            parameters[2].Value = monthBegin;
            parameters[3].Value = quarterBegin;
            parameters[4].Value = yearBegin;
            parameters[5].Value = endTime;
            parameters[6].Value = conditon;
            SqlHelper.ExecuteNonQuery(readOnlyConnString, CommandType.StoredProcedure, mProcName, parameters);
            return parameters[7].Value.ToString();
        }

        /// <summary>
        /// 作业区物流配送服务评估报表
        /// </summary>
        /// <param name="dayBegin">统计开始日期</param>
        /// <param name="weekBegin">统计开始日期</param>
        /// <param name="monthBegin">统计开始日期</param>
        /// <param name="quarterBegin">统计开始日期</param>
        /// <param name="yearBegin">统计开始日期</param>
        /// <param name="endTime">统计截止日期</param>
        /// <param name="conditon">查询参数</param>
        /// <returns>CSV文件路径</returns>
        public string GetExpressReportKuan(DateTime dayBegin, DateTime weekBegin, DateTime monthBegin, DateTime quarterBegin, DateTime yearBegin, DateTime endTime, string conditon, int expressID)
        {
            // The procedure name carries an Ex suffix that the method name lacks, and its extra
            // expressID input at index 7 pushes the result to index 8.
            mProcName = "ZxjExpressReportKuanEx";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, mProcName);

            parameters[0].Value = dayBegin;
            parameters[1].Value = weekBegin;
            parameters[2].Value = monthBegin;
            parameters[3].Value = quarterBegin;
            parameters[4].Value = yearBegin;
            parameters[5].Value = endTime;
            parameters[6].Value = conditon;
            parameters[7].Value = expressID;
            SqlHelper.ExecuteNonQuery(readOnlyConnString, CommandType.StoredProcedure, mProcName, parameters);
            // Index 8, not 7, because index 7 holds the expressID input.
            return parameters[8].Value.ToString();
        }

        /// <summary>
        /// 作业区物流配送服务评估报表
        /// </summary>
        /// <param name="dayBegin">统计开始日期</param>
        /// <param name="weekBegin">统计开始日期</param>
        /// <param name="monthBegin">统计开始日期</param>
        /// <param name="quarterBegin">统计开始日期</param>
        /// <param name="yearBegin">统计开始日期</param>
        /// <param name="endTime">统计截止日期</param>
        /// <param name="conditon">查询参数</param>
        /// <returns>CSV文件路径</returns>
        public string GetExpressReportTouShu(DateTime dayBegin, DateTime weekBegin, DateTime monthBegin, DateTime quarterBegin, DateTime yearBegin, DateTime endTime, string conditon)
        {
            // Same layout as GetExpressReportAnQi; only the procedure name differs.
            mProcName = "ZxjExpressReportTouShu";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, mProcName);

            parameters[0].Value = dayBegin;
            parameters[1].Value = weekBegin;
            parameters[2].Value = monthBegin;
            parameters[3].Value = quarterBegin;
            parameters[4].Value = yearBegin;
            parameters[5].Value = endTime;
            parameters[6].Value = conditon;
            SqlHelper.ExecuteNonQuery(readOnlyConnString, CommandType.StoredProcedure, mProcName, parameters);
            return parameters[7].Value.ToString();
        }

        /// <summary>
        /// 作业区物流配送服务评估报表
        /// </summary>
        /// <param name="dayBegin">统计开始日期</param>
        /// <param name="weekBegin">统计开始日期</param>
        /// <param name="monthBegin">统计开始日期</param>
        /// <param name="quarterBegin">统计开始日期</param>
        /// <param name="yearBegin">统计开始日期</param>
        /// <param name="endTime">统计截止日期</param>
        /// <param name="conditon">查询参数</param>
        /// <returns>CSV文件路径</returns>
        public string GetExpressReportZhiLiu(DateTime dayBegin, DateTime weekBegin, DateTime monthBegin, DateTime quarterBegin, DateTime yearBegin, DateTime endTime, string conditon)
        {
            // Same seven inputs and result index as GetExpressReportAnQi, run against
            // ZxjExpressReportZhiLiu.
            mProcName = "ZxjExpressReportZhiLiu";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, mProcName);

            parameters[0].Value = dayBegin;
            parameters[1].Value = weekBegin;
            parameters[2].Value = monthBegin;
            parameters[3].Value = quarterBegin;
            parameters[4].Value = yearBegin;
            parameters[5].Value = endTime;
            parameters[6].Value = conditon;
            SqlHelper.ExecuteNonQuery(readOnlyConnString, CommandType.StoredProcedure, mProcName, parameters);
            return parameters[7].Value.ToString();
        }

        /// <summary>
        /// 作业区物流配送服务评估报表
        /// </summary>
        /// <param name="dayBegin">统计开始日期</param>
        /// <param name="weekBegin">统计开始日期</param>
        /// <param name="monthBegin">统计开始日期</param>
        /// <param name="quarterBegin">统计开始日期</param>
        /// <param name="yearBegin">统计开始日期</param>
        /// <param name="endTime">统计截止日期</param>
        /// <param name="conditon">查询参数</param>
        /// <returns>CSV文件路径</returns>
        public string GetExpressReportZiXun(DateTime dayBegin, DateTime weekBegin, DateTime monthBegin, DateTime quarterBegin, DateTime yearBegin, DateTime endTime, string conditon)
        {
            // Same pattern again; the result string is read from index 7.
            mProcName = "ZxjExpressReportZiXun";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, mProcName);

            parameters[0].Value = dayBegin;
            parameters[1].Value = weekBegin;
            parameters[2].Value = monthBegin;
            parameters[3].Value = quarterBegin;
            parameters[4].Value = yearBegin;
            parameters[5].Value = endTime;
            parameters[6].Value = conditon;
            SqlHelper.ExecuteNonQuery(readOnlyConnString, CommandType.StoredProcedure, mProcName, parameters);
            return parameters[7].Value.ToString();
        }

        /// <summary>
        /// 作业区物流配送服务评估报表
        /// </summary>
        /// <param name="dayBegin">统计开始日期</param>
        /// <param name="weekBegin">统计开始日期</param>
        /// <param name="monthBegin">统计开始日期</param>
        /// <param name="quarterBegin">统计开始日期</param>
        /// <param name="yearBegin">统计开始日期</param>
        /// <param name="endTime">统计截止日期</param>
        /// <param name="conditon">查询参数</param>
        /// <returns>CSV文件路径</returns>
        public string GetExpressReportZongDe(DateTime dayBegin, DateTime weekBegin, DateTime monthBegin, DateTime quarterBegin, DateTime yearBegin, DateTime endTime, string conditon)
        {
            // Same pattern again, with ZxjExpressReportZongDe as the procedure.
            mProcName = "ZxjExpressReportZongDe";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, mProcName);

            parameters[0].Value = dayBegin;
            parameters[1].Value = weekBegin;
            parameters[2].Value = monthBegin;
            parameters[3].Value = quarterBegin;
            parameters[4].Value = yearBegin;
            parameters[5].Value = endTime;
            parameters[6].Value = conditon;
            SqlHelper.ExecuteNonQuery(readOnlyConnString, CommandType.StoredProcedure, mProcName, parameters);
            return parameters[7].Value.ToString();
        }
    }
}
