/*
 * Checks that CallCenter's category and courier reports return the rows the server answers, and
 * that both reports send the period the same way. Every recorded request must carry begin and end
 * as @begin and @end and target one database.
 */
using System;
using System.Linq;
using Selnotec.ERP.DAL.Report;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Report
{
    public class CallCenterTests : StandInTest
    {
        public CallCenterTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void StatisticsAreCountedByCategoryAndByCourierOverThePeriod()
        {
            Server.Procedure("ProcStatByProductCategory", "@begin datetime, @end datetime", call => Answer.Rows(Data.Table("分类,数量", Data.Row("衬衫", 12))));
            Server.Query("select companyname 配送公司,cnt 数量,sm 件数 from", call => Answer.Rows(Data.Table("配送公司,数量,件数", Data.Row("顺丰", 3, 7))));
            DateTime begin = new DateTime(2026, 12, 1), end = new DateTime(2026, 12, 2);

            CallCenter center = new CallCenter();
            Assert.Equal(12, center.StatByProductCategory(begin, end).Rows[0]["数量"]);
            Assert.Equal(7, center.StatByExpress(begin, end).Rows[0]["件数"]);

            // Both methods must bind the same @begin and @end names. The values are compared in
            // that order, so swapping them in either method fails here.
            Assert.All(Server.Requests, r => Assert.Equal(new object[] { begin, end }, new[] { "@begin", "@end" }.Select(n => r[n])));
            Assert.All(Server.Requests, r => Assert.Equal("SelnotecQuery", r.Database));
        }
    }
}
