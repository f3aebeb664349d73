/*
 * Covers the shared helpers: paging through a stored procedure with output totals, argument checks
 * that stop a page request before any database call, a status code lookup, row-number paging and
 * counting that wrap a caller's query, and the cache of procedure parameter sets. The first paging
 * test ties its expected argument order to the signature held in PagingParameters.
 */
using System;
using System.Data;
using System.Linq;
using Microsoft.ApplicationBlocks.Data;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests
{
    public class CommonTests : StandInTest
    {
        private const string PagingParameters = "@Fields nvarchar(2000), @Tables nvarchar(1000), @OrderBy nvarchar(200), @Condition nvarchar(4000), @PageSize int, @PageNo int, @Records int output, @Pages int output";

        public CommonTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void PagingByConditionReturnsThePageAndTheTotalsTheProcedureCounted()
        {
            Server.Procedure("ProcPagingByCondition", PagingParameters, call => new Answer
            {
                Tables = { Data.Table("FormCode", Data.Row(2001L)) },
                Outputs = { ["@Records"] = 21, ["@Pages"] = 3 }
            });

            int records, pages;
            // A null field list is expected to go out as "*". Records and pages are taken from the
            // procedure's outputs, not counted from the returned rows.
            DataSet page = Common.PagingByCondition(null, "OrderForm", "FormCode", "Status=1", 10, 3, out records, out pages);

            Assert.Equal(2001L, page.Tables[0].Rows[0]["FormCode"]);
            Assert.Equal(21, records);
            Assert.Equal(3, pages);
            Assert.Equal(new object[] { "*", "OrderForm", "FormCode", "Status=1", 10, 3 },
                new[] { "@Fields", "@Tables", "@OrderBy", "@Condition", "@PageSize", "@PageNo" }.Select(n => Server.Requests[0][n]));
        }

        [Fact]
        public void PagingByConditionRefusesNoTableNoOrderAndAPageSizeOfZero()
        {
            int records, pages;
            // Assert.Throws demands exactly System.Exception, so a derived type such as
            // ArgumentException would fail these checks.
            Assert.Throws<Exception>(() => Common.PagingByCondition("*", "", "FormCode", "", 10, 1, out records, out pages));
            Assert.Throws<Exception>(() => Common.PagingByCondition("*", "OrderForm", null, "", 10, 1, out records, out pages));
            Assert.Throws<Exception>(() => Common.PagingByCondition("*", "OrderForm", "FormCode", "", 0, 1, out records, out pages));
            // None of the three refused calls may reach the server.
            Assert.Empty(Server.Requests);
        }

        [Fact]
        public void StatusCodesAreReadByType()
        {
            Server.Query("FROM   StatusCodeInfo where CodeType=@CodeType and Enabled=1", call => Answer.Rows(Data.Table("CodeNo,CodeDesc", Data.Row("1", "待审核"))));

            DataSet codes = new Common().GetStatusCodeInfo("订单状态");

            Assert.Equal("待审核", codes.Tables[0].Rows[0]["CodeDesc"]);
            // The code type is passed as the @CodeType parameter, not written into the query text.
            Assert.Equal("订单状态", Server.Requests[0]["@CodeType"]);
        }

        [Fact]
        public void PagedDataAndRowCountWrapTheQueryAndPickMasterOrReadOnlyDatabase()
        {
            Server.Query("AS 序号,*", call => Answer.Rows(Data.Table("序号,FormCode", Data.Row(11L, 2001L))));
            Server.Query("select count(*) from (select FormCode from OrderForm) as tmp", call => Answer.Scalar(25));

            // Page 2 of size 10 covers row numbers (2 - 1) * 10 + 1 = 11 through 2 * 10 = 20,
            // which matches the between clause asserted below.
            DataTable page = Common.GetPagedData("select FormCode from OrderForm", "ORDER BY FormCode", 10, 2, true).Tables[0];
            int count = Common.GetRowCount("select FormCode from OrderForm", false);

            Assert.Equal(2001L, page.Rows[0]["FormCode"]);
            Assert.Equal(25, count);
            Assert.Contains("ROW_NUMBER() OVER( ORDER BY FormCode ) AS 序号,*", Server.Requests[0].Text);
            Assert.Contains("FROM ( select FormCode from OrderForm ) as", Server.Requests[0].Text);
            Assert.Contains("where 序号 between 11 and 20", Server.Requests[0].Text);
            // The true flag sends the paged query to the Selnotec database. The false flag on the
            // count sends it to SelnotecQuery.
            Assert.Equal("Selnotec", Server.Requests[0].Database);
            Assert.Equal("SelnotecQuery", Server.Requests[1].Database);
        }

        [Fact]
        public void ActiveSpCacheLoadsEveryProcedureOnceAndActiveSpCacheForTheNamedOnes()
        {
            Server.Query("Select sysobjects.Name from sysobjects WHERE sysobjects.XType='P'", call => Answer.Rows(Data.Table("Name", Data.Row("ProcCacheA"), Data.Row("ProcCacheB"))));
            Server.Procedure("ProcCacheA", "@A int", call => Answer.Empty);
            Server.Procedure("ProcCacheB", "@B int", call => Answer.Empty);
            Server.Procedure("ProcCacheC", "@C int", call => Answer.Empty);
            Server.Procedure("ProcCacheD", "@D int", call => Answer.Empty);

            Common.ActiveSpCache();
            // The second call is expected to send nothing, because the procedure list is read only
            // once.
            Common.ActiveSpCache();
            Common.ActiveSpCacheFor("ProcCacheC", "ProcCacheD");

            // Only the sysobjects query is recorded. Even so, all four names, including the two
            // passed to ActiveSpCacheFor, must end up with a cached parameter set under
            // DBConn.ConnString.
            Assert.Single(Server.Requests);
            Assert.All(new[] { "ProcCacheA", "ProcCacheB", "ProcCacheC", "ProcCacheD" },
                name => Assert.NotNull(SqlHelperParameterCache.GetCachedParameterSet(DBConn.ConnString, name)));
        }
    }
}
