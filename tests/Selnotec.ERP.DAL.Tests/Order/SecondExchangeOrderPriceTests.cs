/*
 * Checks that SecondExchangeOrderPrice records a price change, reads three lists, approves the
 * change and sets the operation state, each through one procedure, with values reaching the
 * procedures in order. Here the form code is sent as a string, not a bigint.
 */
using System;
using Selnotec.ERP.DAL.Order;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order
{
    public class SecondExchangeOrderPriceTests : StandInTest
    {
        public SecondExchangeOrderPriceTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void APriceChangeIsRecordedListedApprovedAndItsStateSet()
        {
            Server.Procedure("ProcOrderSecondExchangePriceInsert1", "@FormCode nvarchar(20), @ProductCode nvarchar(50), @Price decimal(18,2), @OperationType nvarchar(20), @StateValue int, @UserName nvarchar(50), @Remark nvarchar(200), @PresentPoint int", call => Answer.Affected(1));
            Server.Procedure("ProcOSEWaitChangePriceOrderDetail", "@FormCode nvarchar(20)", call => OrderKit.Rows(1));
            Server.Procedure("ProcOrderSecondExchangeGetOrderInfo", "@DateFrom datetime, @DateTo datetime, @OrderType nvarchar(20), @OrderId nvarchar(20)", call => OrderKit.Rows(2));
            Server.Procedure("ProcOrderSecondExchangeFinanceGetDetail", "@FormCode nvarchar(20)", call => OrderKit.Rows(3));
            Server.Procedure("ProcOSEFinanceExamineAndApprove1", "@formCode nvarchar(20), @result int, @remark nvarchar(200), @rs int output", call => Data.Outputs("@rs", 1));
            Server.Procedure("ProcChangeOrderOperationState", "@FormCode nvarchar(20), @StateValue int", call => Answer.Affected(1));

            SecondExchangeOrderPrice dal = new SecondExchangeOrderPrice();
            DateTime day = new DateTime(2026, 12, 1);
            dal.InsertSecondExchangePrice("2012345", "P01", 88m, "调价", 1, "财务", "降价", 5);
            Assert.Equal(1L, dal.GetDetailWithForOrder("2012345").First());
            // The null order id is sent as an empty string, as the check on Requests[2] shows.
            Assert.Equal(2L, dal.FinanceExamineAndApproveOrderInfo(day, day.AddDays(1), "1", null).First());
            Assert.Equal(3L, dal.FinanceExamineAndApproveOrderDetail("2012345").First());
            // The int output @rs comes back from ExamineAndApprove as the string "1".
            Assert.Equal("1", dal.ExamineAndApprove("2012345", 1, "同意"));
            dal.ChangeOrderOperationState("2012345", 2);

            Assert.Equal(new object[] { "2012345", "P01", 88m, "调价", 1, "财务", "降价", 5 }, Server.Requests[0].Values());
            Assert.Equal(new object[] { day, day.AddDays(1), "1", "" }, Server.Requests[2].Values());
            // Only the three inputs are checked by name, which leaves out the @rs output.
            Assert.Equal(new object[] { "2012345", 1, "同意" }, new[] { Server.Requests[4]["@formCode"], Server.Requests[4]["@result"], Server.Requests[4]["@remark"] });
            // Requests[5] is ChangeOrderOperationState, the sixth call.
            Assert.Equal(new object[] { "2012345", 2 }, Server.Requests[5].Values());
        }
    }
}
