/*
 * Checks how PickingExceptionData adds, lists and marks packing exceptions as handled, and how
 * each call puts its values into SQL. The form code goes into the text as a literal, while the
 * other values are bound as parameters.
 */
using System.Linq;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Stock
{
    using Selnotec.ERP.DAL.Stock;

    public class PickingExceptionDataTests : StandInTest
    {
        public PickingExceptionDataTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void AddsListsAndHandlesPackingExceptions()
        {
            Server.Query("insert into OrderPackException", c => Answer.Affected(1));
            // FormCode is a long, so the listed value is compared as 3001L.
            Server.Query("select * from View_PickingException", c => Answer.Rows(Data.Table("FormCode,Status", Data.Row(3001L, "0"))));
            Server.Query("update OrderPackException set status='1'", c => Answer.Affected(1));

            var data = new PickingExceptionData();
            // The null last argument is sent as an empty string, as the parameter check below
            // shows.
            data.addPickingException(3001, "P1", "0", "packer", null);
            Assert.Equal(3001L, data.queryPickingExceptionByCondition("where status<>'1'").Tables[0].Rows[0]["FormCode"]);
            data.setPickingExceptionHandled(3001, "boss");

            Request[] r = Server.Requests.ToArray();
            Assert.Contains("values(3001,@productCode", r[0].Text);
            Assert.Equal(new object[] { "P1", "0", "packer", "" }, r[0].Parameters.Select(p => p.Value));
            Assert.EndsWith("View_PickingException where status<>'1'", r[1].Text);
            // The update names the form code as a literal in its where clause and binds the
            // handler as @handlerUserId.
            Assert.EndsWith("where formcode=3001", r[2].Text);
            Assert.Equal("boss", r[2]["@handlerUserId"]);
        }
    }
}
