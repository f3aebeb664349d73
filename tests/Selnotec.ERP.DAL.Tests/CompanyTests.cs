/*
 * Checks that listing companies sends one exact query, ordered by company id with its line breaks
 * included, and returns the rows as the first table of the data set.
 */
using System.Data;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests
{
    public class CompanyTests : StandInTest
    {
        public CompanyTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void ListAllReturnsTheCompaniesInIdOrder()
        {
            Server.Query("SELECT CompanyID,CompanyName \r\nFROM Company\r\nORDER BY CompanyID ASC", call => Answer.Rows(Data.Table("CompanyID,CompanyName", Data.Row(1, "顺丰"), Data.Row(2, "圆通"))));

            DataTable companies = new Company().ListAll().Tables[0];

            Assert.Equal(2, companies.Rows.Count);
            Assert.Equal("圆通", companies.Rows[1]["CompanyName"]);
            Assert.Single(Server.Requests);
        }
    }
}
