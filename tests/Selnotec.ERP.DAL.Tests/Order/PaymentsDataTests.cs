/*
 * Checks the SQL text that each PaymentsData list method builds on the Payments table. One
 * registered fragment answers all five calls, and the assertions look only at how each statement
 * ends or what it filters out.
 */
using Selnotec.ERP.DAL.Order;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order
{
    public class PaymentsDataTests : StandInTest
    {
        public PaymentsDataTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void TheListsFilterThePaymentTypesForCustomersAndPhoneBanking()
        {
            Server.Query("SELECT PaymentTypeID,PaymentType FROM Payments", call => Answer.Rows(Data.Table("PaymentTypeID,PaymentType", Data.Row("01", "货到付款"))));

            PaymentsData dal = new PaymentsData();
            Assert.Equal("货到付款", dal.ListAll().Tables[0].Rows[0]["PaymentType"]);
            dal.ListForCustomer();
            dal.ListForCustomerPlus(1);
            dal.ListUnCODForCustomer();
            // The Plus forms write their argument into the text as "and N = 1", so 1 keeps the
            // rows and 0 yields none in SQL.
            Assert.Equal("01", dal.ListUnCODForCustomerPlus(0).Rows[0]["PaymentTypeID"]);

            Assert.EndsWith("FROM Payments", Server.Requests[0].Text);
            Assert.EndsWith("where IsForCustomer=1", Server.Requests[1].Text);
            Assert.EndsWith("and 1 = 1", Server.Requests[2].Text);
            // Both UnCOD lists exclude payment type '01'.
            Assert.Contains("PaymentTypeID<>'01'", Server.Requests[3].Text);
            Assert.Contains("PaymentTypeID<>'01'", Server.Requests[4].Text);
            Assert.EndsWith("and 0 = 1", Server.Requests[4].Text);
        }
    }
}
