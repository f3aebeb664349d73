/*
 * Follows one scrap form through the ScrapData DAL. The number comes from the generator procedure,
 * then the head is inserted. The head is then viewed, saved and searched by SQL text that carries
 * the number and caller-built conditions inline.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.ERP.DAL.Defective;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Defective
{
    public class ScrapDataTests : StandInTest
    {
        public ScrapDataTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void AScrapFormGetsItsNumberAndHeadIsViewedSavedAndSearched()
        {
            // GetSerialNumber returns whatever the @code output holds; the arguments only reach
            // the procedure, as checked below.
            Server.Procedure("ProcNoGenerateGet2", "@NoType varchar(10), @HouseCode varchar(20), @length int, @code varchar(20) output", call => new Answer { Outputs = { ["@code"] = "BF0101000123" } });
            Server.Procedure("ProcScrapHeadInsert", "@Index int, @ScrapNo nvarchar(20), @HouseCode nvarchar(10), @QualitySum int, @MakeBy nvarchar(20), @RemarkMake nvarchar(200), @UpdateBy nvarchar(20), @rs bit output", call => new Answer { Outputs = { ["@rs"] = true } });
            // View is given the number padded and in lower case; the registered text carries it
            // trimmed and upper-cased, as View is expected to put it into the literal.
            Server.Query("select * from scrap where scrapNo='BF0101000123'", call => Answer.Rows(Data.Table("ScrapNo,Status", Data.Row("BF0101000123", 1))));
            Server.Query("Update scrap set UpdateTime=getdate()", call => Answer.Affected(1));
            Server.Query("select distinct s.ScrapNo from scrap s", call => Data.One("ScrapNo", "BF0101000123"));
            Server.Query("s.ScrapNo as 报废单号", call => Answer.Rows(Data.Table("报废单号,产品编码,报废数量", Data.Row("BF0101000123", "P01", 3))));

            ScrapData dal = new ScrapData();
            string number = dal.GetSerialNumber("BF", "0101", 6);
            bool made = dal.MakeScrapFormHead(number, "0101", 3, "maker", "破损", "upd");
            string status;
            using (SqlDataReader reader = dal.View(" bf0101000123 "))
            {
                Assert.True(reader.Read());
                status = reader["Status"].ToString();
            }
            // The first argument is appended verbatim after UpdateTime=getdate(), and the number
            // is upper-cased into the WHERE clause.
            dal.SaveScrap(",Status=2", "bf0101000123");
            DataSet found = dal.GetScrapByConditions(" and s.HouseCode='0101'");
            DataSet excel = dal.GetScrapDetailForExcelOutput(" and s.HouseCode='0101'");

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal("BF0101000123", number);
            Assert.True(made);
            Assert.Equal("1", status);
            Assert.Equal(new object[] { "BF", "0101", 6 }, new[] { "@NoType", "@HouseCode", "@length" }.Select(n => requests[0][n]));
            // @Index goes as 1 although no index is passed to MakeScrapFormHead.
            Assert.Equal(new object[] { 1, "BF0101000123", "0101", 3, "maker", "破损", "upd" },
                new[] { "@Index", "@ScrapNo", "@HouseCode", "@QualitySum", "@MakeBy", "@RemarkMake", "@UpdateBy" }.Select(n => requests[1][n]));
            Assert.Equal("Update scrap set UpdateTime=getdate(),Status=2 where scrapNo='BF0101000123'", requests[3].Text);
            // Two spaces here against one in the next assertion: the search adds its own space
            // before the condition, and the Excel export does not.
            Assert.EndsWith("where 1=1  and s.HouseCode='0101'", requests[4].Text);
            Assert.EndsWith("where 1=1 and s.HouseCode='0101'", requests[5].Text);
            Assert.Equal("BF0101000123", found.Tables[0].Rows[0]["ScrapNo"]);
            // The count stays an int because Data.Table types the column by its first value.
            Assert.Equal(3, excel.Tables[0].Rows[0]["报废数量"]);
        }
    }
}
