/*
 * Checks that InvoiceType.ListAll runs its fixed SELECT and returns the rows as the first table of
 * a DataSet.
 */
using Selnotec.ERP.DAL.Order;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order
{
    public class InvoiceTypeTests : StandInTest
    {
        public InvoiceTypeTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void ListAllReadsTheInvoiceTypes()
        {
            Server.Query("SELECT * FROM InvoiceType", call => Answer.Rows(Data.Table("ID,Name", Data.Row(1, "服装"))));

            Assert.Equal("服装", new InvoiceType().ListAll().Tables[0].Rows[0]["Name"]);
            // The whole SQL text is compared, so any change to ListAll's query fails here.
            Assert.Equal("SELECT * FROM InvoiceType", Server.Requests[0].Text);
        }
    }
}
