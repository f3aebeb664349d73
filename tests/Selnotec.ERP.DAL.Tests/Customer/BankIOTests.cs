/*
 * Checks the bank in-out record class: adding a money movement with all ten of its values, listing
 * a user's movements, and listing a user's points through the points paging procedure.
 */
using System.Linq;
using Selnotec.ERP.DAL.Customer;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Customer
{
    public class BankIOTests : StandInTest
    {
        public BankIOTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void RecordsMoneyInAndOutAndListsItWithPoints()
        {
            Server.Procedure("ProcBankIOInsert", "@UserID int, @FormCode bigint, @MoneySum decimal(18,2), @Direction bit, @PaymentTypeID char(2), @GiftSum decimal(18,2), @InputMan varchar(50), @ByPeople varchar(50), @Remark nvarchar(200), @IP varchar(50)", call => Answer.Affected(1));
            Server.Procedure("ProcBankIOSelectByUserID", "@userID int", call => Data.One("MoneySum", 30.5m));
            Server.Procedure("ProcPointsIOPagingByUserID", "@UserID int, @PageSize int, @PageIndex int, @TotalRecords int output, @TotalPages int output",
                call => new Answer { Tables = { Data.Table("Points", Data.Row(200)) }, Outputs = { ["@TotalRecords"] = 1, ["@TotalPages"] = 1 } });

            BankIO dal = new BankIO();
            // Each argument maps to the parameter in the same position of the signature, so the
            // empty string is @InputMan and u01 is @ByPeople.
            dal.Add(1001, 2012345678L, 30.5m, true, "7", 0m, "", "u01", "退款", "10.0.0.1");
            Assert.Equal(30.5m, dal.ListByUserID(1001).Tables[0].Rows[0]["MoneySum"]);
            Assert.Equal(200, dal.ListPointsByUserID(1001).Tables[0].Rows[0]["Points"]);

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(new object[] { 1001, 2012345678L, 30.5m, true, "7", 0m, "", "u01", "退款", "10.0.0.1" },
                new[] { "@UserID", "@FormCode", "@MoneySum", "@Direction", "@PaymentTypeID", "@GiftSum", "@InputMan", "@ByPeople", "@Remark", "@IP" }.Select(n => requests[0][n]));
            // The listing procedure spells its parameter @userID in lower case, and the assert
            // must use that exact name.
            Assert.Equal(1001, requests[1]["@userID"]);
            // Points are listed as page 1 with a page size of 1000000, so one call asks for
            // everything in a single page.
            Assert.Equal(new object[] { 1001, 1000000, 1 }, new[] { "@UserID", "@PageSize", "@PageIndex" }.Select(n => requests[2][n]));
        }
    }
}
