/*
 * Reads express-company on-time shipping figures and turns them into report tables and percentage
 * strings. OnTimeRateStatDay, OnTimeRateStatWeek and OnTimeRateStatMonth list the days, weeks or
 * months found in a date range, with blank columns named after the four house options. The
 * Compute*Rate methods each return one formatted rate for one house option and one period, and
 * those are the same house names and period values. Every house-filtered query turns houseCode
 * into a literal IN list through the same four-case switch. GetExpressCompany and the two
 * Compute*SendNumber methods count from the order tables instead of the summary table. All methods
 * share the inherited sqlstr and connString fields, and each sets sqlstr just before its call.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using System.Data;

namespace Selnotec.ERP.DAL.Logistics
{
    public class OnTimeRateDal : DalBase
    {
        /// <summary>
        /// 计算订单的延迟信息，每天在22:35执行。用于指派明天晚上预留的延迟时间
        /// </summary>
        public void OrderFormDelayCompute()
        {
            // Runs the stored procedure with no parameters and ignores its result, so any effect
            // is inside the database.
            sqlstr = "ProcOrderFormDelayCompute";
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlstr);
        }

        /// <summary>
        /// 报表统计 快递公司按时发货率统计
        /// </summary>
        /// <param name="houseCode"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataSet OnTimeRateStatDetail(string houseCode, DateTime beginTime, DateTime endTime)
        {
            // Any houseCode other than the four names below keeps this value, so the filter
            // becomes Province IN ('') and matches only rows whose province is an empty string.
            string houseCodeString = "('')";
            // The IN list is built only from these fixed literals and never from the caller's
            // text, which is why it can be joined into the SQL directly.
            switch (houseCode)
            {
                case "北京":
                    houseCodeString = "('北京')";
                    break;
                case "上海":
                    houseCodeString = "('上海')";
                    break;
                case "广州":
                    houseCodeString = "('广州')";
                    break;
                case "三地":
                    houseCodeString = "('北京','上海','广州')";
                    break;
            }

            // Groups the summary rows by company and both times and computes actual divided by
            // needed to four decimals, times 100, rounded to two. For example, 45 on time out of
            // 60 needed gives 0.7500, then 75.00, then "75.00%". A zero need total takes the CASE
            // branch and gives "0.00%" instead of dividing by zero.
            sqlstr = @"SELECT ExpressCompanyName as 配送站点,SUM(ActualSendNumber) as 按时发货,SUM(NeedSendNumber) as 需要发货, CONVERT(VARCHAR(20),CONVERT(NUMERIC(18,2),(CASE SUM(NeedSendNumber) WHEN '0' THEN '0.0000' ELSE CONVERT(DECIMAL(18,4),CONVERT(DECIMAL,SUM(ActualSendNumber))/ CONVERT(DECIMAL,SUM(NeedSendNumber))) END)*100))+'%' as 按时发货率,FinishTime1 as 截单时间,FinishTime as 取货时间  FROM  dbo.ExpressCompanyOnTimeRate  where province in " + houseCodeString + " and (Convert(datetime,Date) between @BeginTime and @EndTime) GROUP BY ExpressCompanyName,FinishTime1,FinishTime";
            // Date is converted to datetime before the BETWEEN, so both bounds are inclusive and
            // are compared as full date-times.
            SqlParameter[] prams = { new SqlParameter("@BeginTime", beginTime), new SqlParameter("@EndTime", endTime) };
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sqlstr, prams);
        }
        /// <summary>
        /// 报表统计 快递公司按日统计
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataSet OnTimeRateStatDay(DateTime beginTime, DateTime endTime)
        {
            // Returns one row per distinct Date in the range, with empty placeholder columns named
            // 北京, 上海, 广州 and 三地, the same four values the houseCode switch accepts.
            sqlstr = "SELECT DISTINCT Date as 按日统计,'' as '北京','' as '上海','' AS '广州','' AS '三地' FROM ExpressCompanyOnTimeRate where (Convert(datetime,Date) between @BeginTime and @EndTime)";
            SqlParameter[] prams = { new SqlParameter("@BeginTime", beginTime), new SqlParameter("@EndTime", endTime) };

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sqlstr, prams);
        }
        /// <summary>
        /// 计算按时发货率
        /// </summary>
        /// <param name="houseCode"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public string ComputeOnTimeDayRate(string houseCode, DateTime date)
        {
            string houseCodeString = "('')";
            DataSet ds;
            switch (houseCode)
            {
                case "北京":
                    houseCodeString = "('北京')";
                    break;
                case "上海":
                    houseCodeString = "('上海')";
                    break;
                case "广州":
                    houseCodeString = "('广州')";
                    break;
                case "三地":
                    houseCodeString = "('北京','上海','广州')";
                    break;
            }

            // Same rate formula as OnTimeRateStatDetail, but for a single day. Rows are grouped by
            // Date, so a day with no matching rows returns no row at all.
            sqlstr = "SELECT Date,SUM(ActualSendNumber),SUM(NeedSendNumber), CONVERT(VARCHAR(20),CONVERT(NUMERIC(18,2),(CASE SUM(NeedSendNumber) WHEN '0' THEN '0.0000' ELSE CONVERT(DECIMAL(18,4),CONVERT(DECIMAL,SUM(ActualSendNumber))/ CONVERT(DECIMAL,SUM(NeedSendNumber))) END)*100))+'%' as Rate FROM ExpressCompanyOnTimeRate WHERE Province IN " + houseCodeString + " and Convert(datetime,Date) =@Date GROUP BY [DATE]";
            SqlParameter[] prams = { new SqlParameter("@Date", date) };
            ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, sqlstr, prams);
            // An empty result means no summary rows for this house option and day, and that is
            // reported as zero rather than as an error.
            if (ds.Tables[0].Rows.Count > 0)
            {
                return ds.Tables[0].Rows[0]["Rate"].ToString();
            }
            else
            {
                // Matches the "0.00%" text the SQL gives when the need total is zero, so callers
                // see one format for both cases.
                return "0.00%";
            }
        }
        /// <summary>
        /// 查询日统计总和
        /// </summary>
        /// <param name="houseCode"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public string ComputeOnTimeAllDayRate(string houseCode,DateTime beginTime,DateTime endTime)
        {
            string houseCodeString = "('')";
            DataSet ds;
            switch (houseCode)
            {
                case "北京":
                    houseCodeString = "('北京')";
                    break;
                case "上海":
                    houseCodeString = "('上海')";
                    break;
                case "广州":
                    houseCodeString = "('广州')";
                    break;
                case "三地":
                    houseCodeString = "('北京','上海','广州')";
                    break;
            }
            // This query has no GROUP BY, so it always returns exactly one row, even when nothing
            // matches. In that case the sums are NULL, and the CASE falls through to a NULL
            // division. With SQL Server's default null concatenation, the + '%' keeps Rate NULL.
            sqlstr = "SELECT SUM(ActualSendNumber),SUM(NeedSendNumber), CONVERT(VARCHAR(20),CONVERT(NUMERIC(18,2),(CASE SUM(NeedSendNumber) WHEN '0' THEN '0.0000' ELSE CONVERT(DECIMAL(18,4),CONVERT(DECIMAL,SUM(ActualSendNumber))/ CONVERT(DECIMAL,SUM(NeedSendNumber))) END)*100))+'%' as Rate FROM ExpressCompanyOnTimeRate WHERE Province IN " + houseCodeString + " and (Convert(datetime,Date) between @BeginTime and @EndTime)";
            SqlParameter[] prams = { new SqlParameter("@BeginTime", beginTime), new SqlParameter("@EndTime", endTime) };
            ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, sqlstr, prams);
            if (ds.Tables[0].Rows.Count > 0)
            {
                // A NULL Rate reads back as DBNull, whose ToString is an empty string. That is the
                // only way to detect the no-data case here, because the row count is never zero.
                if (ds.Tables[0].Rows[0]["Rate"].ToString() != "")
                {
                    return ds.Tables[0].Rows[0]["Rate"].ToString();
                }
                else
                {
                    return "0.00%";
                }
            }
            else
            {
                return "0.00%";
            }
        }
        /// <summary>
        /// 报表统计 快递公司按周统计
        /// </summary>
        /// <returns></returns>
        public DataSet OnTimeRateStatWeek(DateTime beginTime, DateTime endTime)
        {
            // Groups by week over the date range and shows each week with a "wk" prefix. The raw
            // Week column is kept so its value can be passed as the week argument of
            // ComputeOnTimeWeekRate.
            sqlstr = "SELECT 'wk'+week AS 按周统计,'' AS 北京,'' AS 上海,'' AS 广州,''AS 三地,Week FROM ExpressCompanyOnTimeRate where (Convert(datetime,Date) between @BeginTime and @EndTime) GROUP BY week";
            SqlParameter[] prams = { new SqlParameter("@BeginTime", beginTime), new SqlParameter("@EndTime", endTime) };

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sqlstr, prams);
        }

        /// <summary>
        /// 加载按周计算的按时发货率
        /// </summary>
        /// <param name="houseCode"></param>
        /// <param name="week"></param>
        /// <returns></returns>
        public string ComputeOnTimeWeekRate(string houseCode, string week)
        {
            string houseCodeString = "('')";
            DataSet ds;
            switch (houseCode)
            {
                case "北京":
                    houseCodeString = "('北京')";
                    break;
                case "上海":
                    houseCodeString = "('上海')";
                    break;
                case "广州":
                    houseCodeString = "('广州')";
                    break;
                case "三地":
                    houseCodeString = "('北京','上海','广州')";
                    break;
            }

            // Matches Week exactly against the string parameter, so the week value must be given
            // in the same form the column stores, not the "wk"-prefixed label.
            sqlstr = "SELECT Week,SUM(ActualSendNumber),SUM(NeedSendNumber), CONVERT(VARCHAR(20),CONVERT(NUMERIC(18,2),(CASE SUM(NeedSendNumber) WHEN '0' THEN '0.0000' ELSE CONVERT(DECIMAL(18,4),CONVERT(DECIMAL,SUM(ActualSendNumber))/ CONVERT(DECIMAL,SUM(NeedSendNumber))) END)*100))+'%' as Rate FROM ExpressCompanyOnTimeRate WHERE Province IN " + houseCodeString + " and Week =@Week GROUP BY [Week]";
            SqlParameter[] prams = { new SqlParameter("@Week", week) };
            ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, sqlstr, prams);
            if (ds.Tables[0].Rows.Count > 0)
            {
                return ds.Tables[0].Rows[0]["Rate"].ToString();
            }
            else
            {
                return "0.00%";
            }
        }
        /// <summary>
        /// 报表统计 快递公司按月统计
        /// </summary>
        /// <returns></returns>
        public DataSet OnTimeRateStatMonth(DateTime beginTime, DateTime endTime)
        {
            // Maps month values '1' to '12' to Chinese month names. Any other stored value gets a
            // NULL label, but the row is still returned. The raw [Month] column is kept for
            // ComputeOnTimeMonthRate.
            sqlstr = @"SELECT  CASE [month] WHEN '1' THEN '一月' WHEN '2' THEN '二月' WHEN '3' THEN '三月' WHEN '4'
                        THEN '四月' WHEN '5' THEN '五月' WHEN '6' THEN '六月' WHEN '7' THEN '七月' WHEN '8' THEN '八月'
                        WHEN '9' THEN '九月' WHEN '10' THEN '十月' WHEN '11' THEN '十一月' WHEN '12' THEN '十二月' END AS 按月统计,'' AS 北京,'' AS 上海,'' AS 广州,''AS 三地,[Month]
                        FROM ExpressCompanyOnTimeRate where (Convert(datetime,Date) between @BeginTime and @EndTime) GROUP BY [month]";
            SqlParameter[] prams = { new SqlParameter("@BeginTime", beginTime), new SqlParameter("@EndTime", endTime) };
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sqlstr, prams);
        }

        /// <summary>
        /// 加载按月计算的按时发货率
        /// </summary>
        /// <param name="houseCode"></param>
        /// <param name="month"></param>
        /// <returns></returns>
        public string ComputeOnTimeMonthRate(string houseCode, string month)
        {
            string houseCodeString = "('')";
            DataSet ds;
            switch (houseCode)
            {
                case "北京":
                    houseCodeString = "('北京')";
                    break;
                case "上海":
                    houseCodeString = "('上海')";
                    break;
                case "广州":
                    houseCodeString = "('广州')";
                    break;
                case "三地":
                    houseCodeString = "('北京','上海','广州')";
                    break;
            }

            // Month is compared as an exact value and not against a year. Every row carrying that
            // month value within the chosen houses is summed, whatever the Date range.
            sqlstr = "SELECT Month,SUM(ActualSendNumber),SUM(NeedSendNumber), CONVERT(VARCHAR(20),CONVERT(NUMERIC(18,2),(CASE SUM(NeedSendNumber) WHEN '0' THEN '0.0000' ELSE CONVERT(DECIMAL(18,4),CONVERT(DECIMAL,SUM(ActualSendNumber))/ CONVERT(DECIMAL,SUM(NeedSendNumber))) END)*100))+'%' as Rate FROM ExpressCompanyOnTimeRate WHERE Province IN " + houseCodeString + " and Month =@Month GROUP BY [Month]";
            SqlParameter[] prams = { new SqlParameter("@Month", month) };
            ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, sqlstr, prams);
            if (ds.Tables[0].Rows.Count > 0)
            {
                return ds.Tables[0].Rows[0]["Rate"].ToString();
            }
            else
            {
                return "0.00%";
            }
        }
        /// <summary>
        /// 延迟订单查询
        /// </summary>
        /// <param name="houseCode"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public DataSet OnTimeRateDelaySearch(string houseCode, string beginTime, string endTime, string  status)
        {
            // Builds the WHERE fragment step by step. Each filter prepends " and " only when
            // something is already in condition, and every filter value goes in as a parameter.
            string condition = "";
            List<SqlParameter> prams = new List<SqlParameter>();
            // A non-empty houseCode is bound as one parameter, so "in(@HouseCode)" matches only
            // rows whose houseCode equals the whole string. A comma-separated list is treated as a
            // single value.
            if(houseCode!="")
            {
                if (condition != "")
                {
                    condition = condition + " and houseCode in(@HouseCode)";
                }
                else
                {
                    condition = condition + "  houseCode in(@HouseCode)";
                }
                prams.Add(new SqlParameter("@HouseCode", houseCode));
            }
            else
            {
                // With no houseCode, the search falls back to a fixed list of three house codes,
                // so condition is never empty after this step.
                condition +="  houseCode in('0101','0201','0301')";
            }

            // The time filter applies only when both bounds are given. A single bound is ignored.
            // The strings go in as parameters, and SQL Server converts them when comparing with
            // AvailableTime.
            if (beginTime != "" && endTime != "")
            {
                if (condition != "")
                {
                    condition = condition + " and AvailableTime between @BeginTime and @EndTime";
                }
                else
                {
                    condition = condition + "  AvailableTime between @BeginTime and @EndTime";
                }
                prams.Add(new SqlParameter("@BeginTime", beginTime));
                prams.Add(new SqlParameter("@EndTime", endTime));
            }           
            // An empty status means no status filter. The status values excluded below still apply
            // either way.
            if (status != "")
            {
                if (condition != "")
                {
                    condition = condition + " and status=@Status";
                }
                else
                {
                    condition = condition + " status=@Status";
                }
                prams.Add(new SqlParameter("@Status", status));
            }
            if (condition != "")
            {
                // Always limits to delayed orders (IsDelay '1') and drops a fixed set of order
                // statuses, then adds the caller's condition. SendHouseSign '0' maps to one
                // display label and every other value to the other.
                sqlstr = "SELECT a.*,b.ExpressCompanyId,c.CompanyName AS ExpressCompanyName, b.AvailableTime,b.PrintTime,b.PackTime,b.HandInTime,d.StatusName, (case b.SendHouseSign when '0' then '否' else '是' end) as SendHouseSignName FROM dbo.OrderFormFinishTime a LEFT JOIN dbo.OrderForm b ON  a.formcode=b.formCode LEFT JOIN dbo.ExpressCompany c ON b.expresscompanyid=c.ExpressCompanyID LEFT JOIN dbo.OrderStatus d ON b.Status=d.StatusId where a.IsDelay='1' and b.Status NOT IN('-5','-1','-2','1','10','0') and " + condition;
            }
            else
            {
                sqlstr = "SELECT a.*,b.ExpressCompanyId,c.CompanyName AS ExpressCompanyName, b.AvailableTime,b.PrintTime,b.PackTime,b.HandInTime,d.StatusName, (case b.SendHouseSign when '0' then '否' else '是' end) as SendHouseSignName FROM dbo.OrderFormFinishTime a LEFT JOIN dbo.OrderForm b ON  a.formcode=b.formCode LEFT JOIN dbo.ExpressCompany c ON b.expresscompanyid=c.ExpressCompanyID LEFT JOIN dbo.OrderStatus d ON b.Status=d.StatusId where a.IsDelay='1' and b.Status NOT IN('-5','-1','-2','1','10','0')";
            }
            // The list is turned into an array only here, so the parameters always match exactly
            // the placeholders that were added to condition.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sqlstr, prams.ToArray());
        }
        /// <summary>
        /// 获取快递公司
        /// </summary>
        /// <param name="houseCode"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataTable GetExpressCompany(string houseCode, DateTime beginTime, DateTime endTime)
        {
            // Same four-case house mapping as the report methods. Here it filters on
            // OrderForm.Province, not on the summary table.
            string houseCodeString = "('')";
            switch (houseCode)
            {
                case "北京":
                    houseCodeString = "('北京')";
                    break;
                case "上海":
                    houseCodeString = "('上海')";
                    break;
                case "广州":
                    houseCodeString = "('广州')";
                    break;
                case "三地":
                    houseCodeString = "('北京','上海','广州')";
                    break;
            }
            // Returns one row per distinct company and cut-off pair, with zeroed count columns and
            // a blank rate. Because the WHERE tests b columns, orders with no matching OrderForm
            // row drop out even though the join is a LEFT JOIN. Company ID 0 is excluded.
            sqlstr = "SELECT DISTINCT b.ExpressCompanyID as 配送站Id,c.CompanyName 配送公司,0 as 按时发货,0 as 需要发货,'' as 按时发货率,a.FinishTime as 截单时间,a.FinishTime2 as 截单时间1 FROM dbo.OrderFormFinishTime a LEFT JOIN dbo.OrderForm b ON a.FormCode=b.FormCode LEFT JOIN dbo.ExpressCompany c ON b.expressCompanyId=c.expressCompanyId WHERE b.Province IN " + houseCodeString + " AND b.ExpressCompanyID<>0  and  b.PostTime between @BeginTime and @EndTime ORDER BY b.ExpressCompanyID";
            SqlParameter[] prams = { new SqlParameter("@BeginTime", beginTime), new SqlParameter("@EndTime", endTime) };
            // Only the first table of the result set is returned.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sqlstr, prams).Tables[0];
        }

        /// <summary>
        /// 计算实际按时发货数（出库时间在日截单时间范围内）
        /// </summary>
        /// <param name="expressCompanyId"></param>
        /// <param name="dt"></param>
        /// <param name="finishTime"></param>
        /// <param name="finishTime2"></param>
        /// <returns></returns>
        public int ComputeActualSendNumber(string expressCompanyId, DateTime dt, TimeSpan finishTime, TimeSpan finishTime2)
        {
            // Works out the hand-in window that counts as on time for day dt.
            // ComputeNeedSendNumber uses the same window, so the two counts cover the same period.
            DateTime beginTime;
            DateTime endTime;
            // With no second cut-off, the window is one full day, ending at this day's cut-off.
            // For finishTime 16:00 and dt at midnight, it runs from 16:00 the day before to 16:00
            // on dt.
            if (finishTime2 == TimeSpan.Zero)
            {
                beginTime = dt.AddDays(-1) + finishTime;
                endTime = dt + finishTime;
            }
            else
            {
                // A second cut-off that is later in the day than finishTime belongs to the day
                // before. For finishTime 10:00 and finishTime2 18:00, the window is 18:00 the
                // previous day to 10:00 on dt.
                if (finishTime < finishTime2)
                {
                    beginTime = dt.AddDays(-1) + finishTime2;
                    endTime = dt + finishTime;
                }
                else
                {
                    // Otherwise both cut-offs fall on dt. For finishTime 18:00 and finishTime2
                    // 10:00, the window runs from 10:00 to 18:00 on dt.
                    beginTime = dt + finishTime2;
                    endTime = dt + finishTime;
                }
            }
            // Counts the orders handed in within the window for this company, leaving out any
            // marked as delayed. A NULL IsDelay counts as not delayed. BETWEEN includes both ends.
            sqlstr = "select count(*) as ActualSendNumber from dbo.OrderFormFinishTime a LEFT JOIN dbo.OrderForm b ON a.formCode=b.formCode WHERE b.handintime BETWEEN @BeginTime AND @EndTime AND b.ExpressCompanyID=@ExpressCompanyId AND ISNULL(a.isdelay,0)='0'";
            SqlParameter[] prams = { new SqlParameter("@BeginTime", beginTime), new SqlParameter("@EndTime", endTime), new SqlParameter("@ExpressCompanyId", expressCompanyId) };
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, sqlstr, prams);
            // COUNT(*) always yields exactly one row, so reading Rows[0] and parsing it as an int
            // does not depend on whether anything matched.
            return int.Parse(ds.Tables[0].Rows[0]["ActualSendNumber"].ToString());
        }
        /// <summary>
        /// 计算应该按时发货数(可用时间为日截单时间)
        /// </summary>
        /// <param name="expressCompanyId"></param>
        /// <param name="dt"></param>
        /// <param name="finishTime"></param>
        /// <param name="finishTime2"></param>
        /// <returns></returns>
        public int ComputeNeedSendNumber(string expressCompanyId, DateTime dt, TimeSpan finishTime, TimeSpan finishTime2)
        {
            DateTime beginTime;
            DateTime endTime;           
            // The same window as ComputeActualSendNumber: from the previous cut-off to this day's
            // cut-off, where a second cut-off finishTime2 starts the window.
            beginTime = dt.AddDays(-1) + finishTime;
            endTime = dt + finishTime;
            if (finishTime2 != TimeSpan.Zero)
            {
                beginTime = finishTime < finishTime2 ? dt.AddDays(-1) + finishTime2 : dt + finishTime2;
            }
            // Counts by AvailableTime instead of hand-in time and does not filter on IsDelay, so
            // every order that became available in the window counts as needing to ship. The count
            // is aliased ActualSendNumber, and that alias is what is read back below.
            sqlstr = "select count(*) as ActualSendNumber from dbo.OrderFormFinishTime a LEFT JOIN dbo.OrderForm b ON a.formCode=b.formCode WHERE b.AvailableTime BETWEEN @BeginTime AND @EndTime AND b.ExpressCompanyID=@ExpressCompanyId";
            SqlParameter[] prams = { new SqlParameter("@BeginTime", beginTime), new SqlParameter("@EndTime", endTime), new SqlParameter("@ExpressCompanyId", expressCompanyId) };
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, sqlstr, prams);
            return int.Parse(ds.Tables[0].Rows[0]["ActualSendNumber"].ToString());
        }

    }
}
