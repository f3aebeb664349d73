/*
 * Checks that PayVerify lists unverified payments and prepayments for a supplier condition and
 * then marks rows verified. It does this once through the two-argument overloads and once through
 * the overloads that also record an operator. Answers are scripted for each command text first,
 * then the recorded requests are checked in call order.
 */
using System.Linq;
using SqlServerStandIn;
using Selnotec.ERP.DAL.Supplier;
using Xunit;
using static Selnotec.ERP.DAL.Tests.PO.PurchasingKit;

namespace Selnotec.ERP.DAL.Tests.Supplier
{
    public class PayVerifyTests : StandInTest
    {
        public PayVerifyTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void ListsAndVerifiesPayments()
        {
            // The condition passed to GetPayInfo is appended after the flag test, so the scripted
            // text ends with the supplier filter followed by GROUP BY.
            Server.Query("AND (pi1.Flag = 2)) or ((pi1.Flag = 1) AND (pi1.TotalUnitPrice < 0))) and s.SupplierID=7 GROUP BY",
                Rows("PayInfoSerialNo,UserMoney", Data.Row(5, 10m)));
            Server.Query("AND ppd.[Status] = 1 and pp.SupplierID=7", Rows("PrepayDetailId", Data.Row(6)));
            Server.Query("UPDATE payinfo SET Flag = 4, payVerifyTime = GETDATE() WHERE", Answer.Affected(1));
            Server.Query("UPDATE PrePay_Detail SET Status = 4, payVerifyTime = GETDATE() WHERE", Answer.Affected(1));
            Server.Query("UPDATE payinfo SET Flag = 4, payVerifyTime = GETDATE(), payVerifyBy=@operator", Answer.Affected(1));
            Server.Query("UPDATE PrePay_Detail SET Status = 4, payVerifyTime = GETDATE(), payVerifyBy=@operator", Answer.Affected(1));

            var dal = new PayVerify();
            Assert.Equal(10m, dal.GetPayInfo(" and s.SupplierID=7").Tables[0].Rows[0]["UserMoney"]);
            Assert.Equal(6, dal.GetPrePay(" and pp.SupplierID=7").First());
#pragma warning disable 618
            dal.UpdateInvoiceStatus("PayInfo", "5");
            dal.UpdateInvoiceStatus("PrePay", "6");
#pragma warning restore 618
            dal.UpdateInvoiceStatus("PayInfo", "5", "z2");
            dal.UpdateInvoiceStatus("PrePay", "6", "z1");

            // The first two requests are the list queries, so skipping them leaves the four
            // updates in call order: payinfo, prepay, then payinfo and prepay with an operator.
            // Each update carries its id as @code.
            var r = Server.Requests.Skip(2).ToList();
            Assert.Equal(new object[] { "5", "6", "5", "6" }, r.Select(q => q["@code"]));
            Assert.StartsWith("UPDATE payinfo", r[2].Text);
            Assert.Equal("z2", r[2]["@operator"]);
            Assert.StartsWith("UPDATE PrePay_Detail", r[3].Text);
            Assert.Equal("z1", r[3]["@operator"]);
        }
    }
}
