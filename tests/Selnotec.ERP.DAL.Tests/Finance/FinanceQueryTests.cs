/*
 * Exercises FinanceQuery.mExecuteSql, which runs either a fixed statement chosen by an eQueryType
 * value or a named procedure with a key/value collection. It returns object: the first DataTable
 * of the result on success, or the exception itself on failure, so callers must check the type.
 * The test server answers statements whose text contains a registered fragment and records every
 * request, so the tests check both the returned rows and what was sent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.ERP.DAL.Finance;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Finance
{
    public class FinanceQueryTests : StandInTest
    {
        public FinanceQueryTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void AQueryTypeRunsItsStatementAndGivesTheFirstTable()
        {
            // Each Query registration matches on a fragment of the statement text. The columns
            // given, such as 仓库类型, are the ones the assertions read back.
            Server.Query("from Storehouse (nolock)", call => Answer.Rows(Data.Table("仓库编码,仓库名称,仓库类型", Data.Row("BJ01", "北京仓", "零库"))));
            Server.Query("from supplier", call => Data.One("供应商编号", "7"));
            Server.Query("from dept d left join dept p", call => Answer.Rows(Data.Table("deptno,deptname", Data.Row("01", "财务部"))));
            Server.Query("from brand (nolock)", call => Answer.Rows(Data.Table("品牌编码,品牌名称", Data.Row(1, "Selnotec"))));

            IFinanceQuery query = new FinanceQuery();
            DataTable houses = (DataTable)query.mExecuteSql(eQueryType.仓库信息);
            DataTable suppliers = (DataTable)query.mExecuteSql(eQueryType.供应商);
            DataTable depts = (DataTable)query.mExecuteSql(eQueryType.内部部门);
            DataTable brands = (DataTable)query.mExecuteSql(eQueryType.经营品牌);

            Assert.Equal("零库", houses.Rows[0]["仓库类型"]);
            Assert.Equal("7", suppliers.Rows[0]["供应商编号"]);
            Assert.Equal("财务部", depts.Rows[0]["deptname"]);
            Assert.Equal("Selnotec", brands.Rows[0]["品牌名称"]);
            Assert.Equal(4, Server.Requests.Count);
            // The storehouse statement filters out cancelled rows, and the supplier statement
            // sorts by settlement type and then supplier name.
            Assert.Contains("iscancelled = 0", Server.Requests[0].Text);
            Assert.Contains("order by settlementtype,suppliername", Server.Requests[1].Text);
        }

        [Fact]
        public void FailuresComeBackAsTheExceptionInsteadOfBeingThrown()
        {
            IFinanceQuery query = new FinanceQuery();

            // 产品品类 has no registered statement, so the server reports SQL Server error 208
            // (invalid object name) and mExecuteSql hands that SqlException back instead of
            // throwing.
            SqlException undeclared = Assert.IsType<SqlException>(query.mExecuteSql(eQueryType.产品品类));
            Assert.Equal(208, undeclared.Number);
            Assert.Contains("group by substring(productcode ,1,6)", Assert.Single(Server.Requests).Text);
            // BEGINDATE yields an exception without sending anything; the single-request check
            // below shows no second request was made.
            Assert.IsAssignableFrom<Exception>(query.mExecuteSql(eQueryType.BEGINDATE));
            // A string passed where an eQueryType is expected ends in an InvalidCastException,
            // which is also returned rather than thrown.
            Assert.IsType<InvalidCastException>(query.mExecuteSql("仓库信息"));
            Assert.Single(Server.Requests);
        }

        [Fact]
        public void ProceduresTakeTheirValuesByLowerCaseNameOrByPosition()
        {
            Server.Procedure("ProcFinanceStockReport", "@BeginDate datetime, @HouseCode nvarchar(20), @ProductCode nvarchar(20)",
                call => Answer.Rows(Data.Table("HouseCode,Amount", Data.Row(call["@HouseCode"], 3))));

            FinanceQuery query = new FinanceQuery();
            DateTime day = new DateTime(2026, 12, 1);
            // Lower-case keys are matched to the procedure's declared parameters by name, so
            // @begindate fills @BeginDate and @housecode fills @HouseCode.
            var byName = new SortedList<string, object> { { "@begindate", day }, { "@housecode", "BJ01" }, { "@productcode", "P001" } };
            DataTable named = (DataTable)query.mExecuteSql("ProcFinanceStockReport", byName);
            // With the trailing 0 argument the keys are read as positions: key 1 maps to
            // @HouseCode, and its null is sent as an empty string, as r[1] shows below.
            DataTable positioned = (DataTable)query.mExecuteSql("ProcFinanceStockReport", new Hashtable { { "0", day }, { "1", null }, { "2", "P002" } }, 0);
            // A key that is not a number fails to parse, so a FormatException comes back and no
            // request is sent, which is why only two requests are recorded.
            Exception badKey = (Exception)query.mExecuteSql("ProcFinanceStockReport", new Hashtable { { "x", 1 } }, 0);

            Assert.Equal("BJ01", named.Rows[0]["HouseCode"]);
            Assert.Equal("", positioned.Rows[0]["HouseCode"]);
            Assert.IsType<FormatException>(badKey);
            Request[] r = Server.Requests.ToArray();
            Assert.Equal(2, r.Length);
            Assert.Equal(new object[] { day, "BJ01", "P001" }, r[0].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { day, "", "P002" }, r[1].Parameters.Select(p => p.Value));
        }
    }
}
