/*
 * Checks that FinanceStatistic.GetOrderStatistic returns the grouped rows and bounds the posting
 * time so that the whole end day counts.
 */
using System;
using System.Data;
using Selnotec.ERP.DAL.Finance;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Finance
{
    public class FinanceStatisticTests : StandInTest
    {
        public FinanceStatisticTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void OrderStatisticCountsUsersThroughTheWholeEndDay()
        {
            Server.Query("GROUP BY a.FormType, a.IsNew", call => Answer.Rows(Data.Table("FormType,IsOld,total", Data.Row("电话订单", "新用户", 12))));
            DateTime start = new DateTime(2026, 11, 1), end = new DateTime(2026, 11, 30);

            DataSet ds = new FinanceStatistic().GetOrderStatistic(start, end);

            Assert.Equal(12, ds.Tables[0].Rows[0]["total"]);
            string text = Assert.Single(Server.Requests).Text;
            // The upper bound is midnight after the end date, and both bounds use the sortable "s"
            // format; the text is compared after Data.Squeeze.
            Assert.Contains("of1.PostTime >= '" + start.Date.ToString("s") + "' AND of1.PostTime <= '" + end.AddDays(1).Date.ToString("s") + "'", Data.Squeeze(text));
        }
    }
}
