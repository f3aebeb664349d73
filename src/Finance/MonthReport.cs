/*
 * Runs three finance report queries on prepayment data: a per-month total from PrePayMonthReport,
 * all rows of one month, and an analysis procedure filtered by a caller-supplied condition.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Finance
{
    public class MonthReport : DalBase
    {
        /// <summary>
        /// 获取Master按月统计
        /// </summary>
        /// <returns></returns>
        public DataSet GetMonthMaster()
        {
            // isnull turns a null PrePayPrice into 0 before summing, so a month whose amounts are
            // all null shows 0 rather than null.
            d = "SELECT ppmr.Date, SUM(isnull(ppmr.PrePayPrice, 0)) PrePayPrice  "+
                " FROM PrePayMonthReport ppmr GROUP BY ppmr.Date";

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, d);
        }


        /// <summary>
        /// 获取Detail按月统计
        /// </summary>
        /// <returns></returns>
        public DataSet GetMonthDetail(string code)
        {
            d = "SELECT * FROM PrePayMonthReport where date = @Date";
            // A null code is sent as an empty string rather than as a null parameter value.
            SqlParameter[] parameter = { new SqlParameter("@Date", code ?? "") };

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, d, parameter);
        }

        /// <summary>
        /// 预付款分析表(运单过期未返款就算通处理报表)
        /// </summary>
        /// <returns></returns>
        public DataSet GetPrePayAnalyzeReport(string condition)
        {
            d = "ProcPrePayAnalyzeReport";

            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            spParameterSet[0].Value = condition;

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, d, spParameterSet);
        }
    }
}
