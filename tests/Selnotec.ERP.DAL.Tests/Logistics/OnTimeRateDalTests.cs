/*
 * Tests OnTimeRateDal's on-time delivery reports. Each test registers answers on Server, calls the
 * DAL, and checks the recorded requests for SQL text and parameters, and the results for how rates
 * are read from the answers. Regions become literal province lists inside the SQL, while ranges,
 * days, weeks, months and courier ids go as parameters. The tests also cover zero rates for empty
 * or null results, the delay search's optional filters, and the send windows derived from cut-off
 * times.
 */
using System;
using System.Data;
using System.Linq;
using Selnotec.ERP.DAL.Logistics;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Logistics
{
    public class OnTimeRateDalTests : StandInTest
    {
        public OnTimeRateDalTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void TheReportsAreComputedAndReadByDayWeekMonthAndCourier()
        {
            // A week-long range. It is bound as @BeginTime and @EndTime wherever a report spans a
            // range.
            DateTime begin = new DateTime(2026, 12, 1), end = new DateTime(2026, 12, 7);
            Server.Procedure("ProcOrderFormDelayCompute", "", call => Answer.Affected(10));
            // The detail, day, week and month reports each get a list handler and a rate handler.
            // Rates come back as ready-made percentage strings.
            Server.Query("as 按时发货率,FinishTime1 as 截单时间", call => Answer.Rows(Data.Table("配送站点,按时发货率", Data.Row("顺丰", "90.00%"))));
            Server.Query("SELECT DISTINCT Date as 按日统计", call => Answer.Rows(Data.Table("按日统计,北京", Data.Row("2026-12-01", ""))));
            Server.Query("and Convert(datetime,Date) =@Date GROUP BY [DATE]", call => Answer.Rows(Data.Table("Date,A,N,Rate", Data.Row("2026-12-01", 45, 50, "90.00%"))));
            Server.Query("SELECT SUM(ActualSendNumber),SUM(NeedSendNumber)", call => Answer.Rows(Data.Table("A,N,Rate", Data.Row(90, 100, "90.00%"))));
            Server.Query("SELECT 'wk'+week AS 按周统计", call => Answer.Rows(Data.Table("按周统计,Week", Data.Row("wk49", "49"))));
            Server.Query("and Week =@Week GROUP BY [Week]", call => Answer.Rows(Data.Table("Week,A,N,Rate", Data.Row("49", 8, 10, "80.00%"))));
            Server.Query("END AS 按月统计", call => Answer.Rows(Data.Table("按月统计,Month", Data.Row("十二月", "12"))));
            Server.Query("and Month =@Month GROUP BY [Month]", call => Answer.Rows(Data.Table("Month,A,N,Rate", Data.Row("12", 7, 10, "70.00%"))));
            Server.Query("SELECT DISTINCT b.ExpressCompanyID as 配送站Id", call => Answer.Rows(Data.Table("配送站Id,配送公司", Data.Row(3, "顺丰"))));

            OnTimeRateDal dal = new OnTimeRateDal();
            // Runs the compute procedure first, sent by name alone.
            dal.OrderFormDelayCompute();
            // Request order from here: detail 1, days 2, day rate 3, all-day rate 4, weeks 5, week
            // rate 6, months 7, month rate 8, companies 9.
            DataSet detail = dal.OnTimeRateStatDetail("三地", begin, end);
            DataSet days = dal.OnTimeRateStatDay(begin, end);
            string dayRate = dal.ComputeOnTimeDayRate("北京", begin);
            string allDayRate = dal.ComputeOnTimeAllDayRate("上海", begin, end);
            DataSet weeks = dal.OnTimeRateStatWeek(begin, end);
            string weekRate = dal.ComputeOnTimeWeekRate("广州", "49");
            DataSet months = dal.OnTimeRateStatMonth(begin, end);
            string monthRate = dal.ComputeOnTimeMonthRate("北京", "12");
            DataTable companies = dal.GetExpressCompany("三地", begin, end);

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal("ProcOrderFormDelayCompute", requests[0].Text);
            // The region 三地 expands to the three provinces 北京, 上海 and 广州, written into the text as
            // quoted literals.
            Assert.Contains("where province in ('北京','上海','广州') and", requests[1].Text);
            Assert.Contains("WHERE Province IN ('北京') and", requests[3].Text);
            Assert.Contains("WHERE Province IN ('上海') and", requests[4].Text);
            Assert.Contains("WHERE Province IN ('广州') and", requests[6].Text);
            Assert.Contains("WHERE b.Province IN ('北京','上海','广州') AND", requests[9].Text);
            // Only the range queries carry begin and end parameters. The single day, week and
            // month rate queries are keyed by @Date, @Week and @Month instead.
            Assert.All(new[] { 1, 2, 4, 5, 7, 9 }, i => Assert.Equal(new object[] { begin, end }, new[] { requests[i]["@BeginTime"], requests[i]["@EndTime"] }));
            Assert.Equal(new object[] { begin, "49", "12" }, new[] { requests[3]["@Date"], requests[6]["@Week"], requests[8]["@Month"] });
            // Each rate is the Rate column of the first answer row.
            Assert.Equal(new[] { "90.00%", "90.00%", "80.00%", "70.00%" }, new[] { dayRate, allDayRate, weekRate, monthRate });
            Assert.Equal("90.00%", detail.Tables[0].Rows[0]["按时发货率"]);
            Assert.Equal("2026-12-01", days.Tables[0].Rows[0]["按日统计"]);
            Assert.Equal("49", weeks.Tables[0].Rows[0]["Week"]);
            Assert.Equal("12", months.Tables[0].Rows[0]["Month"]);
            Assert.Equal("顺丰", companies.Rows[0]["配送公司"]);
        }

        [Fact]
        public void RatesWithoutRowsOrWithANullSumAreZeroAndAnUnknownRegionMatchesNoProvince()
        {
            // Empty rate tables, and a sum row whose two sums and rate are all null.
            Server.Query("and Convert(datetime,Date) =@Date GROUP BY [DATE]", call => Answer.Rows(Data.Table("Date,Rate")));
            Server.Query("SELECT SUM(ActualSendNumber),SUM(NeedSendNumber)", call => Answer.Rows(Data.Table("A,N,Rate", Data.Row(null, null, null))));
            Server.Query("and Week =@Week GROUP BY [Week]", call => Answer.Rows(Data.Table("Week,Rate")));
            Server.Query("and Month =@Month GROUP BY [Month]", call => Answer.Rows(Data.Table("Month,Rate")));

            OnTimeRateDal dal = new OnTimeRateDal();
            // For 深圳 the province list becomes a single empty string, as the last assertion shows,
            // and with no rows the rate falls back to 0.00%.
            Assert.Equal("0.00%", dal.ComputeOnTimeDayRate("深圳", DateTime.Today));
            // Null sums give 0.00% as well, rather than reading the null Rate.
            Assert.Equal("0.00%", dal.ComputeOnTimeAllDayRate("北京", DateTime.Today, DateTime.Today));
            Assert.Equal("0.00%", dal.ComputeOnTimeWeekRate("北京", "1"));
            Assert.Equal("0.00%", dal.ComputeOnTimeMonthRate("北京", "1"));
            Assert.Contains("WHERE Province IN ('') and", Server.Requests[0].Text);
        }

        [Fact]
        public void TheDelaySearchFiltersByEachGivenCriterionAndFallsBackToTheThreeHouses()
        {
            Server.Query("where a.IsDelay='1'", call => Data.One("FormCode", "2026120100001"));

            OnTimeRateDal dal = new OnTimeRateDal();
            // With every criterion given, each one adds a parameterised clause, in the order house
            // code, begin, end, status.
            DataSet found = dal.OnTimeRateDelaySearch("0101", "2026-12-01", "2026-12-02", "6");
            // With house code, end and status empty, no parameter is sent at all. The begin date
            // alone adds no range, and the house filter falls back to a literal list of three
            // house codes.
            dal.OnTimeRateDelaySearch("", "2026-12-01", "", "");

            Request all = Server.Requests[0], none = Server.Requests[1];
            Assert.EndsWith("and   houseCode in(@HouseCode) and AvailableTime between @BeginTime and @EndTime and status=@Status", all.Text);
            Assert.Equal(new object[] { "0101", "2026-12-01", "2026-12-02", "6" }, all.Parameters.Select(p => p.Value));
            Assert.EndsWith("and   houseCode in('0101','0201','0301')", none.Text);
            Assert.Empty(none.Parameters);
            Assert.Equal("2026120100001", found.Tables[0].Rows[0]["FormCode"]);
        }

        [Fact]
        public void TheSendWindowsFollowTheCutOffTimes()
        {
            // ComputeActualSendNumber counts by hand-in time and ComputeNeedSendNumber by
            // available time. Each answers a single count, 45 and 50.
            Server.Query("WHERE b.handintime BETWEEN @BeginTime AND @EndTime", call => Data.One("ActualSendNumber", 45));
            Server.Query("WHERE b.AvailableTime BETWEEN @BeginTime AND @EndTime", call => Data.One("ActualSendNumber", 50));
            DateTime day = new DateTime(2026, 12, 2);
            TimeSpan ten = TimeSpan.FromHours(10), four = TimeSpan.FromHours(16), six = TimeSpan.FromHours(18);

            OnTimeRateDal dal = new OnTimeRateDal();
            // The window always ends at the first cut-off on the given day. A zero second cut-off
            // starts it at the first cut-off the day before, so it runs from 16:00 the previous
            // day to 16:00.
            Assert.Equal(45, dal.ComputeActualSendNumber("3", day, four, TimeSpan.Zero));
            // A second cut-off later than the first starts the window at that later time the day
            // before, from 18:00 to 16:00.
            dal.ComputeActualSendNumber("3", day, four, six);
            // A second cut-off earlier than the first starts the window on the same day, from
            // 10:00 to 16:00.
            dal.ComputeActualSendNumber("3", day, four, ten);
            // The need count uses the same start, 18:00 the previous day, as the matching actual
            // count.
            Assert.Equal(50, dal.ComputeNeedSendNumber("3", day, four, six));

            Assert.Equal(new[] { day.AddDays(-1) + four, day.AddDays(-1) + six, day + ten, day.AddDays(-1) + six }, Server.Requests.Select(r => (DateTime)r["@BeginTime"]));
            // Every request ends at 16:00 on the given day and binds the courier id "3" as a
            // string.
            Assert.All(Server.Requests, r => Assert.Equal(new object[] { day + four, "3" }, new[] { r["@EndTime"], r["@ExpressCompanyId"] }));
        }
    }
}
