/*
 * Walks one AwardsData through an insert, five single-field updates and a paged search, then
 * checks each request's values in call order. Add returns the @Id output. Paging returns the
 * answered table and fills records and pages from outputs. UpdatePrice alone sends a text
 * statement instead of a procedure, and it binds @Price before @ProductCode.
 */
using System;
using System.Data;
using System.Linq;
using Selnotec.ERP.DAL.Product;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Product
{
    public class AwardsDataTests : StandInTest
    {
        public AwardsDataTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void AnAwardIsAddedChangedAndPaged()
        {
            // The insert's only result is the @Id output, 42 here, which Add returns.
            Server.Procedure("ProcAwardsInsert", "@ProductCode varchar(20), @Points int, @Price decimal(18,2), @BeginTime datetime, @EndTime datetime, @Id int output", call => new Answer { Outputs = { ["@Id"] = 42 } });
            Server.Procedure("ProcAwardsUpdateIsCancel", "@ProductCode varchar(20), @IsCancel bit", call => Answer.Affected(1));
            Server.Query("update Awards set Price=@Price where productCode=@ProductCode", call => Answer.Affected(1));
            Server.Procedure("ProcAwardsUpdatePoints", "@ProductCode varchar(20), @Points int", call => Answer.Affected(1));
            Server.Procedure("ProcAwardsUpdateBeginTime", "@ProductCode varchar(20), @BeginTime datetime", call => Answer.Affected(1));
            Server.Procedure("ProcAwardsUpdateEndTime", "@ProductCode varchar(20), @EndTime datetime", call => Answer.Affected(1));
            // 11 records at 10 per page round up to the 2 pages answered here.
            Server.Procedure("ProcAwardsPagingByCondition", "@Condition nvarchar(1000), @PageSize int, @PageNo int, @Records int output, @Pages int output",
                call => new Answer { Tables = { Data.Table("ProductCode,Points", Data.Row("1000001", 500)) }, Outputs = { ["@Records"] = 11, ["@Pages"] = 2 } });

            AwardsData awards = new AwardsData();
            DateTime begin = new DateTime(2026, 12, 1), end = new DateTime(2026, 12, 31);
            Assert.Equal(42, awards.Add("1000001", 500, 9.9m, begin, end));
            awards.UpdateIsCancel("1000001", true);
            awards.UpdatePrice("1000001", 19.9m);
            awards.UpdatePoints("1000001", 800);
            awards.UpdateBeginTime("1000001", begin.AddDays(1));
            awards.UpdateEndTime("1000001", end.AddDays(1));
            int records, pages;
            // The condition starting with " and " is checked below to arrive unchanged.
            DataSet page = awards.Paging(" and IsCancel=0", 10, 1, out records, out pages);

            Assert.Equal(500, page.Tables[0].Rows[0]["Points"]);
            Assert.Equal(new[] { 11, 2 }, new[] { records, pages });
            Request[] requests = Server.Requests.ToArray();
            // The first five parameters are the inputs in declared order; the sixth is the @Id
            // output.
            Assert.Equal(new object[] { "1000001", 500, 9.9m, begin, end }, requests[0].Parameters.Take(5).Select(p => p.Value));
            // Requests 1 to 5 are the updates in call order, each checked by parameter name.
            Assert.Equal(true, requests[1]["@IsCancel"]);
            Assert.Equal(new object[] { 19.9m, "1000001" }, new[] { requests[2]["@Price"], requests[2]["@ProductCode"] });
            Assert.Equal(800, requests[3]["@Points"]);
            Assert.Equal(begin.AddDays(1), requests[4]["@BeginTime"]);
            Assert.Equal(end.AddDays(1), requests[5]["@EndTime"]);
            Assert.Equal(new object[] { " and IsCancel=0", 10, 1 }, requests[6].Parameters.Take(3).Select(p => p.Value));
        }
    }
}
