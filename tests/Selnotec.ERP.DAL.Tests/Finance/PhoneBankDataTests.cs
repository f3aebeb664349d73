/*
 * Covers PhoneBankData, whose methods each call one stored procedure with the caller's index as
 * the first parameter. The by-order check and the edit return the @Result bit output as a bool.
 * The finance and IO queries return the procedure's DataSet. The paged search returns the page's
 * rows and passes the @Records and @Pages outputs back through out parameters.
 */
using System.Data;
using System.Linq;
using Selnotec.ERP.DAL.Finance;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Finance
{
    public class PhoneBankDataTests : StandInTest
    {
        public PhoneBankDataTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void TheRefundQueueIsQueriedPagedAndHandledThroughItsProcedures()
        {
            // The server sets @Result true only for form code 2012345, so the two calls below see
            // both outcomes.
            Server.Procedure("ProcPhoneBankQueryByOrder", "@Index int, @FormCode bigint, @Result bit output", call => new Answer { Outputs = { ["@Result"] = call["@FormCode"].Equals(2012345L) } });
            Server.Procedure("ProcPhoneBankQueryByFinance", "@Index int, @Type nvarchar(10)", call => Data.One("CreditID", 8));
            Server.Procedure("ProcPhoneBankEdit", "@Index int, @CreditID int, @Oper nvarchar(50), @IP nvarchar(50), @FailureReason nvarchar(500), @Result bit output", call => new Answer { Outputs = { ["@Result"] = true } });
            Server.Procedure("ProcPhoneBankIOQuery", "@Index int, @FormCode bigint", call => Data.One("BatchNo", "B1"));
            Server.Procedure("ProcPhoneBankByCondition", "@Index int, @Condition nvarchar(4000), @PageSize int, @PageNo int, @Records int output, @Pages int output",
                call => new Answer { Tables = { Data.Table("CreditID", Data.Row(8)) }, Outputs = { ["@Records"] = 45, ["@Pages"] = 3 } });

            PhoneBankData bank = new PhoneBankData();
            Assert.True(bank.PhoneBankQueryByOrder(1, 2012345L));
            Assert.False(bank.PhoneBankQueryByOrder(1, 2099999L));
            Assert.Equal(8, bank.PhoneBankQueryByFinance(2, "1").Tables[0].Rows[0]["CreditID"]);
            // The null failure reason is still sent, as DBNull.Value, and the method returns the
            // @Result output.
            Assert.True(bank.PhoneBankUpdate(3, 8, "E01", "10.0.0.1", null));
            Assert.Equal("B1", bank.PhoneBankIOQuery(4, 2012345L).Tables[0].Rows[0]["BatchNo"]);
            // Page size 20 and page number 3 are passed as given. The 45 records and 3 pages come
            // from the output parameters, not from counting the single returned row.
            DataSet page = bank.PagingByCondition(5, " Status=0", 20, 3, out int records, out int pages);

            Assert.Single(page.Tables[0].Rows);
            Assert.Equal(new[] { 45, 3 }, new[] { records, pages });
            Request[] r = Server.Requests.ToArray();
            // Take(2) leaves out the trailing @Result output, whose value is set by the procedure,
            // not the caller.
            Assert.Equal(new object[] { 1, 2012345L }, r[0].Parameters.Take(2).Select(p => p.Value));
            Assert.Equal(new object[] { 2, "1" }, r[2].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { 3, 8, "E01", "10.0.0.1", System.DBNull.Value }, r[3].Parameters.Take(5).Select(p => p.Value));
            Assert.Equal(new object[] { 4, 2012345L }, r[4].Parameters.Select(p => p.Value));
            // Take(4) likewise leaves out the @Records and @Pages outputs.
            Assert.Equal(new object[] { 5, " Status=0", 20, 3 }, r[5].Parameters.Take(4).Select(p => p.Value));
        }
    }
}
