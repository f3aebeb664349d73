/*
 * Covers the bank data access class, which reads and changes a user's money balance and points
 * through stored procedures. The first test runs each read and write once and checks every
 * request's parameters by position. The second runs a money write and a points write inside a unit
 * of work opened by the caller, and checks that both land in one committed transaction.
 */
using System.Data.SqlClient;
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.ERP.DAL.Customer;
using Selnotec.Services;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Customer
{
    public class BankTests : StandInTest
    {
        public BankTests(StandInFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Registers the money and points write procedures that both tests call.
        /// </summary>
        private void DeclareWrites()
        {
            Server.Procedure("ProcBankSetUserMoneyEx", "@UserID int, @UserMoney decimal(18,2), @FormCode bigint, @PaymentTypeID char(2), @GiftSum decimal(18,2), @InputMan varchar(50), @ByPeople varchar(50), @Remark nvarchar(200), @IP nvarchar(50)", call => Answer.Affected(1));
            Server.Procedure("ProcBankSetPoints", "@UserID int, @Points int, @RelateCode varchar(50), @InputMan varchar(50), @ByPeople varchar(50), @Remark nvarchar(200), @IP varchar(50), @IOType int, @Price decimal(18,2)", call => Answer.Affected(1));
        }

        [Fact]
        public void ReadsAndSetsBalancesAndPoints()
        {
            DeclareWrites();
            Server.Procedure("ProcBankView", "@UserID int", call => Answer.Rows(Data.Table("UserID,UserMoney", Data.Row(1001, 88.8m))));
            Server.Procedure("ProcBankGetUserMoney", "@userID int, @reMoney decimal(18,2) output", call => new Answer { Outputs = { ["@reMoney"] = 123.45m } });
            Server.Procedure("ProcBankGetPoints", "@UserID int", call => Answer.Scalar(350));
            Server.Procedure("ProcBankSetPointsByFormCode", "@formCode bigint, @points int, @InputMan varchar(20), @ByPeople varchar(20), @Remark nvarchar(100), @rs bigint output", call => Answer.Affected(1));
            Server.Procedure("ProcBankSetPoints4", "@UserID int, @points int, @RelateCode varchar(20), @InputMan nvarchar(20), @ByPeople nvarchar(20), @Remark nvarchar(100), @IP varchar(20), @iotype int, @consume decimal(18,2), @pointRate decimal(18,2), @IsChangeTime bit, @SourceId smallint, @rs int output",
                call => new Answer { Outputs = { ["@rs"] = 1 } });

            Bank dal = new Bank();
            using (SqlDataReader reader = dal.View(1001))
            {
                Assert.True(reader.Read());
                Assert.Equal(88.8m, reader["UserMoney"]);
            }
            // The negative amount is passed unchanged to @UserMoney.
            dal.SetUserMoney(1001, -30.5m, 2012345678L, "7", 5m, "u01", "u02", "退款", "10.0.0.1");
            // The balance comes from the @reMoney output, not from a returned row.
            Assert.Equal(123.45m, dal.GetUserMoney(1001));
            Assert.Equal(350, dal.GetUserPoints(1001));
            // This shorter overload has no by-people argument. The asserts expect @ByPeople to
            // repeat the input man, @IOType to be 1, and @Price to carry the last argument.
            dal.UpdateUserPoints(1001, -50, "2012345678", "u01", "兑换", "10.0.0.1", 99.5m);
            // With only three arguments, @ByPeople is expected to go out as an empty string.
            dal.SetPointsByFormCode(2012345678L, 50, "退货返还");
            // The longer overload returns the @rs output. Its last argument, 2, reaches the
            // smallint @SourceId as a short.
            Assert.Equal(1, dal.UpdateUserPoints(1001, 200, "2012345678", "u01", "u02", "购物", "10.0.0.1", 3, 199m, 1.5m, true, 2));

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(new object[] { 1001, -30.5m, 2012345678L, "7", 5m, "u01", "u02", "退款", "10.0.0.1" },
                new[] { "@UserID", "@UserMoney", "@FormCode", "@PaymentTypeID", "@GiftSum", "@InputMan", "@ByPeople", "@Remark", "@IP" }.Select(n => requests[1][n]));
            Assert.Equal(1001, requests[2]["@userID"]);
            Assert.Equal(1001, requests[3]["@UserID"]);
            Assert.Equal(new object[] { -50, "2012345678", "u01", "u01", "兑换", 1, 99.5m }, new[] { "@Points", "@RelateCode", "@InputMan", "@ByPeople", "@Remark", "@IOType", "@Price" }.Select(n => requests[4][n]));
            Assert.Equal(new object[] { 2012345678L, 50, "", "退货返还" }, new[] { "@formCode", "@points", "@ByPeople", "@Remark" }.Select(n => requests[5][n]));
            Assert.Equal(new object[] { 200, "u01", "u02", 3, 199m, 1.5m, true, (short)2 }, new[] { "@points", "@InputMan", "@ByPeople", "@iotype", "@consume", "@pointRate", "@IsChangeTime", "@SourceId" }.Select(n => requests[6][n]));
        }

        [Fact]
        public void InACallersUnitMoneyAndPointsCommitTogether()
        {
            DeclareWrites();

            // Both writes use new Bank instances inside the caller's unit of work. Complete is
            // called before the unit is disposed, and the asserts expect both writes to be
            // committed.
            using (IUnitOfWork work = Data.UnitOfWork())
            {
                new Bank().SetUserMoney(1001, 30m, 2012345678L, "7", 0m, "u01", "u01", "退款", "10.0.0.1");
                new Bank().UpdateUserPoints(1001, 30, "2012345678", "u01", "退款", "10.0.0.1", 30m);
                work.Complete();
            }

            Assert.Equal(new[] { "ProcBankSetUserMoneyEx", "ProcBankSetPoints" }, Server.Requests.Select(r => r.Text));
            // Both requests carry the same transaction id, so the two writes do not each open a
            // transaction of their own.
            Assert.Single(Server.Requests.Select(r => r.TransactionId).Distinct());
            Assert.All(Server.Requests, r => Assert.Equal(TransactionOutcome.Committed, r.Outcome));
        }
    }
}
