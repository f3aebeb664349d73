/*
 * Checks the SQL that the SendDetail data layer sends for the lines of a send form. Each test
 * scripts answers on the fixture's Server by procedure name or by a text fragment of the generated
 * query, calls the layer, and then inspects Server.Requests. Those requests are recorded in the
 * order they were sent, so the tests can assert parameter values by position, the final SQL text
 * and how many round trips were made.
 */
using System;
using System.Collections;
using Selnotec.ERP.DAL.Order;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order
{
    public class SendDetailTests : StandInTest
    {
        public SendDetailTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void TheLinesOfASendFormAreWrittenClearedAndListed()
        {
            // The second argument declares the procedure's parameters, and Add's ten arguments are
            // bound to them in this order (see the check on Requests[0] below).
            Server.Procedure("ProcSendDetailInsert2", "@SendCode nvarchar(50), @ProductCode nvarchar(50), @ProductName nvarchar(100), @Unit nvarchar(10), @Size nvarchar(20), @Amount int, @SellPrice decimal(18,2), @PremiumID int, @SuitCode nvarchar(50), @SuitRowNo int", call => Answer.Affected(1));
            Server.Procedure("ProcSendSuitInsert", "@SendCode nvarchar(50), @SuitRowNo int, @SuitCode nvarchar(50), @SuitName nvarchar(100), @VPrice decimal(18,2), @Price decimal(18,2)", call => Answer.Affected(1));
            Server.Procedure("ProcSendDetailSelectLatestChange", "@FormCode bigint", call => OrderKit.Rows(1));
            Server.Procedure("ProcSendDetailSelectBySendCode", "@SendCode nvarchar(50)", call => OrderKit.Rows(2));
            Server.Procedure("ProcSendDetailSelectByChangeOut", "@ReturnsCode nvarchar(50)", call => OrderKit.Rows(3));
            Server.Procedure("ProcSendDetailClear", "@SendCode nvarchar(50)", call => Answer.Affected(2));
            // Text queries are matched by a fragment that the generated SQL must contain, so this
            // answer serves both ListDetailByCondition and the other test.
            Server.Query("and Sendform.Status=2 and Productcode=@productCode", call => OrderKit.Rows(4));
            Server.Query("group by d.ProductCode,d.ProductName,d.Size,QualityPos", call => Data.One("QualityPos", "A-01"));

            SendDetail dal = new SendDetail();
            dal.Add("S001", "P01", "衬衫", "件", "XL", 2, 99m, 0, "", 0);
            dal.AddSuit("S001", 1, "S1", "套装", 199m, 219m);
            dal.Clear("S001");
            // The form code goes out as a bigint, and the scripted answer's first row holds 1.
            Assert.Equal(1L, dal.GetLatestChangeOut(2012345).First());
            Assert.Equal(2L, dal.ListBySendCode("S001").First());
            Assert.Equal(3L, dal.ListByChangeOut("R001").First());
            // Both codes of the ArrayList end up in one IN list, one parameter per element.
            Assert.Equal("A-01", dal.StatDetailBySendCodeArray(new ArrayList { "S001", "S002" }).First());
            // An empty list returns null without a round trip, which is why the total below is
            // seven and not eight.
            Assert.Null(dal.StatDetailBySendCodeArray(new ArrayList()));

            // The values keep Add's argument order, including the empty suit code and the zero
            // premium and row numbers.
            Assert.Equal(new object[] { "S001", "P01", "衬衫", "件", "XL", 2, 99m, 0, "", 0 }, Server.Requests[0].Values());
            Assert.Equal(new object[] { "S001", 1, "S1", "套装", 199m, 219m }, Server.Requests[1].Values());
            // Index 5 is the sixth call (Add, AddSuit, Clear, latest change, by send code, by
            // change out), and procedure text is sent in brackets.
            Assert.Equal("[ProcSendDetailSelectByChangeOut]", Server.Requests[5].Text);
            // Each element becomes a numbered parameter, sendCode0 and sendCode1, in list order.
            Assert.Contains("f.SendCode in (@sendCode0,@sendCode1)", Server.Requests[6].Text);
            Assert.Equal(new object[] { "S001", "S002" }, Server.Requests[6].Values());
            Assert.Equal(7, Server.Requests.Count);
        }

        [Fact]
        public void ListDetailByConditionAddsTheTimeAndHouseOnlyWhenGiven()
        {
            Server.Query("and Sendform.Status=2 and Productcode=@productCode", call => OrderKit.Rows(4));
            DateTime day = new DateTime(2026, 12, 1);

            // With the time flag false and a null house, only the product code is bound.
            new SendDetail().ListDetailByCondition("P01", false, day, day, null);
            // A null product code is bound as an empty string (see full.Values), while the time
            // flag and the house code add their own conditions.
            Assert.Equal(4L, new SendDetail().ListDetailByCondition(null, true, day, day.AddDays(3), "0101").First());

            Request plain = Server.Requests[0], full = Server.Requests[1];
            Assert.DoesNotContain("datediff", plain.Text);
            Assert.DoesNotContain("HouseCode=@houseCode", plain.Text);
            Assert.Equal(new object[] { "P01" }, plain.Values());
            // The two dates are written into the SQL text in sortable "s" format, not bound as
            // parameters.
            Assert.Contains(string.Format("datediff(d,'{0:s}',SendTime)>=0 and datediff(d,'{1:s}',SendTime)<=0", day, day.AddDays(3)), full.Text);
            // The house condition comes last and is the only extra parameter.
            Assert.EndsWith("and SendForm.HouseCode=@houseCode", full.Text);
            Assert.Equal(new object[] { "", "0101" }, full.Values());
        }
    }
}
