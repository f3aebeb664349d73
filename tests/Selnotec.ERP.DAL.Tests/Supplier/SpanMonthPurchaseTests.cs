/*
 * Checks that SpanMonthPurchase finds purchases whose arrival confirmation falls before a cut-off
 * date and reads the stored detail lines of one purchase. Both values go out as parameters. A null
 * cut-off is sent as an empty string, as the third request shows.
 */
using System.Linq;
using SqlServerStandIn;
using Selnotec.ERP.DAL.Supplier;
using Xunit;
using static Selnotec.ERP.DAL.Tests.PO.PurchasingKit;

namespace Selnotec.ERP.DAL.Tests.Supplier
{
    public class SpanMonthPurchaseTests : StandInTest
    {
        public SpanMonthPurchaseTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void ListsPurchasesSpanningTheCutOffAndTheirStoredLines()
        {
            Server.Query("WHERE p.ArriveConfirmTime < @datetime", Rows("PurchaseCode,SupplierID", Data.Row("J1", 7)));
            Server.Query("FROM PurchaseDetailPlus pdp WHERE pdp.PurchaseCode = @purchaseCode", Rows("PurchaseCode1,Quality", Data.Row("J1", 5)));

            var dal = new SpanMonthPurchase();
            Assert.Equal("J1", dal.GetPurchaseInfo("2012-06-01").Tables[0].Rows[0]["PurchaseCode"]);
            Assert.Equal(5, dal.GetPurchaseDetailPlusInfo("J1").Tables[0].Rows[0]["Quality"]);
            // Null is accepted here and arrives as "" in @datetime.
            dal.GetPurchaseInfo(null);

            var r = Server.Requests;
            Assert.Equal("2012-06-01", r[0]["@datetime"]);
            Assert.Equal("J1", r[1]["@purchaseCode"]);
            Assert.Equal("", r[2]["@datetime"]);
        }
    }
}
