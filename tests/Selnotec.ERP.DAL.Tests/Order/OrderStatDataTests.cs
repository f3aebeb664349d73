/*
 * Checks that OrderStatData runs its statistics procedures and its admin-user query on the
 * SelnotecQuery database, passing arguments in the order the methods take them. Each of the three
 * five-argument procedures answers a row holding its own name, so a method wired to the wrong
 * procedure shows up as the wrong name.
 */
using System;
using Selnotec.ERP.DAL.Order;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order
{
    public class OrderStatDataTests : StandInTest
    {
        public OrderStatDataTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void TheStatisticsRunOnTheReadOnlyDatabaseWithTheirValuesInOrder()
        {
            // The shared signature of the three per-employee statistics procedures, with their
            // five inputs in call order.
            const string Five = "@end datetime, @byDayOrByWeek int, @personOrGroup int, @employeeNo nvarchar(20), @slHour int";
            Server.Procedure("ProcOrderSendStat", "@Begin datetime, @End datetime", call => Data.One("Sent", 12));
            foreach (string proc in new[] { "ProcMailReceiveStat", "ProcWebOrderConfirmStat", "ProcQuestionReplyStat" })
            {
                string name = proc;
                // The answer is the procedure's name, so each Get method's first value proves
                // which procedure it called.
                Server.Procedure(name, Five, call => Data.One("Name", name));
            }
            Server.Query("select Id,TrueName from admin_users(nolock) where enabled=0", call => Answer.Rows(Data.Table("Id,TrueName", Data.Row(7, "张三"))));

            OrderStatData dal = new OrderStatData();
            DateTime day = new DateTime(2026, 12, 1);
            Assert.Equal(12, dal.GetOrderSendStat(day, day.AddDays(1)).Rows[0]["Sent"]);
            Assert.Equal("ProcMailReceiveStat", dal.GetMailReceiveStat(day, 1, 2, "E01", 24).First());
            Assert.Equal("ProcWebOrderConfirmStat", dal.GetWebOrderConfirmStat(day, 1, 2, "E01", 24).First());
            Assert.Equal("ProcQuestionReplyStat", dal.GetQuestionReplyStat(day, 1, 2, "E01", 24).First());
            Assert.Equal("张三", dal.GetAdminUsers().Rows[0]["TrueName"]);

            Assert.Equal(new object[] { day, day.AddDays(1) }, Server.Requests[0].Values());
            // Requests[3] is GetQuestionReplyStat, the fourth call, whose five arguments must
            // arrive unchanged and in order.
            Assert.Equal(new object[] { day, 1, 2, "E01", 24 }, Server.Requests[3].Values());
            Assert.All(Server.Requests, r => Assert.Equal("SelnotecQuery", r.Database));
        }
    }
}
