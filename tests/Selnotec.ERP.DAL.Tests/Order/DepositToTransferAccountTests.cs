/*
 * Checks OrderForm.DepositToTransferAccount against scripted database answers. Each call with a
 * user reads the balance, then writes a new one: the amount is added when Direction is true and
 * subtracted otherwise. It then logs the refund, so every such call sends three requests, and the
 * last two share one committed transaction. Server.Requests builds up across calls within a test,
 * which is why later assertions index past earlier calls.
 */
using System.Data;
using System.Linq;
using Selnotec.ERP.DAL.Order;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order
{
    /// <summary>
    /// OrderForm.DepositToTransferAccount: a refund row goes to the user's transfer account
    /// through the account repository the service locator hands out.
    /// </summary>
    public class DepositToTransferAccountTests : StandInTest
    {
        public DepositToTransferAccountTests(StandInFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// userId is object so a test can pass null; the amount is always 30.5, and every expected
        /// balance below builds on it.
        /// </summary>
        private static DataRow Refund(object userId, bool direction)
        {
            DataTable table = Data.Table("UserId,Amount,Formcode,PaymentTypeID,Remark,Direction", Data.Row(userId, 30.5m, "2012345", "7", "退差价", direction));
            return table.Rows[0];
        }

        [Fact]
        public void ADepositRaisesTheBalanceAndLogsTheRefundTogether()
        {
            Server.Query("select Balance from TransferAccount where UserId=@UserId", call => Answer.Scalar(100m));
            Server.Query("update TransferAccount set Balance=@Balance", call => Answer.Affected(1));
            Server.Query("insert into TransferAccountLog", call => Answer.Affected(1));

            OrderForm.DepositToTransferAccount(Refund(1001, true));

            Request[] requests = Server.Requests.ToArray();
            // Refund holds the int 1001, yet the lookup parameter is expected as the string
            // "1001".
            Assert.Equal("1001", requests[0]["@UserId"]);
            // 100 read back plus the 30.5 deposit gives 130.5.
            Assert.Equal(130.5m, requests[1]["@Balance"]);
            Assert.Equal(new object[] { 30.5m, true, "2012345", "7", "退差价", "系统" },
                new[] { "@Amount", "@DepositDirection", "@FormCode", "@PaymentTypeId", "@Remark", "@InputMan" }.Select(n => requests[2][n]));
            Assert.Equal(requests[1].TransactionId, requests[2].TransactionId);
            Assert.Equal(TransactionOutcome.Committed, requests[2].Outcome);
        }

        [Fact]
        public void AWithdrawalLowersTheBalanceANewAccountOpensWithTheSignedAmountAndNoUserMeansNothing()
        {
            decimal? balance = 100m;
            Server.Query("select Balance from TransferAccount where UserId=@UserId", call => balance.HasValue ? Answer.Scalar(balance.Value) : Answer.Empty);
            Server.Query("update TransferAccount set Balance=@Balance", call => Answer.Affected(1));
            Server.Query("insert into TransferAccountLog", call => Answer.Affected(1));

            OrderForm.DepositToTransferAccount(Refund(1001, false));
            // A withdrawal: 100 - 30.5 = 69.5, carried by the second request of the first call.
            Assert.Equal(69.5m, Server.Requests[1]["@Balance"]);

            balance = null;
            OrderForm.DepositToTransferAccount(Refund(1002, true));
            // With no balance row, requests 3 to 5 belong to this call and the new balance is just
            // +30.5; the next call's is -30.5.
            Assert.Equal(30.5m, Server.Requests[4]["@Balance"]);
            OrderForm.DepositToTransferAccount(Refund(1003, false));
            Assert.Equal(-30.5m, Server.Requests[7]["@Balance"]);

            OrderForm.DepositToTransferAccount(Refund(null, true));
            // Nine requests are exactly three calls of three each; a null user sends none, not
            // even the balance lookup.
            Assert.Equal(9, Server.Requests.Count);
        }
    }
}
