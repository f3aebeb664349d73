/*
 * Checks that ProductUnitData calls the expected stored procedures with the arguments it is given
 * and hands back what they return. Each test first registers procedures on the shared Server, each
 * with a parameter list and a canned reply. It then calls the data methods and reads
 * Server.Requests in call order to check the parameters that went out. The second test also checks
 * how a numeric statistics type selects between procedure names, and what comes back when a
 * procedure returns no row or no result at all.
 */
using System;
using System.Data;
using System.Linq;
using Selnotec.ERP.DAL.Product;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Product
{
    public class ProductUnitDataTests : StandInTest
    {
        public ProductUnitDataTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void ProductsSkusSeriesAndPurchaseArrivalFiguresAreQueried()
        {
            // Each registration names a procedure, declares its parameters as SQL text and gives a
            // callback that builds the reply; the asserts below read the single value back from
            // Rows[0][0].
            Server.Procedure("ProcProductsSelectBySerialId", "@SerialId int", call => Data.One("ProductCode", "1000001"));
            Server.Procedure("ProcSkuSelectByProductId", "@ProductId varchar(20)", call => Data.One("ClothesCode", "10000011"));
            Server.Procedure("ProcQualityInspectionSelectSeriesByCondition", "@Condition nvarchar(1000)", call => Data.One("ProductSerialName", "春装"));
            Server.Procedure("ProcProductSerialSelect", "@SupplierId int, @ContractId varchar(20)", call => Data.One("ProductSerialCode", 7));
            // This procedure declares no parameters, so its request, at index 4, is skipped in the
            // parameter checks below.
            Server.Procedure("ProcPurchaseContractArrivalNumberSelect", "", call => Data.One("ContractCode", "HT01"));
            Server.Procedure("ProcPurchaseArrivalRateStatisticByCondition", "@From datetime, @To datetime, @SupplierId int, @EmployeeNo varchar(20), @Condition nvarchar(1000)", call => Data.One("Rate", 0.9m));
            Server.Procedure("ProcPurchaseArrivalRateStatisticArriveNumbers", "@From datetime, @To datetime, @EmployeeNo varchar(20), @PurchaseCondition nvarchar(1000), @ContractCondition nvarchar(1000)", call => Data.One("Num", 30));
            // The method under test must read this exact non-ASCII column name, so renaming the
            // column on either side breaks the lookup.
            Server.Procedure("ProcContractArriveNumberFirstSelect", "@SupplierId int, @ContractCode varchar(20), @SkuId varchar(20), @ArriveTime varchar(20), @ProductSerialCode int, @ProductCode varchar(20), @StatisticType int",
                call => Data.One("合同签订最早到货数量", 120));
            Server.Procedure("ProcPurchaseArrivalRateStatisticsByCondition", "@From datetime, @To datetime, @SupplierId int, @EmployeeNo varchar(20), @Condition nvarchar(1000), @ConditionOne nvarchar(1000), @ConditionTwo nvarchar(1000), @ArriveTimeCheck bit",
                call => Data.One("Rate", 0.8m));
            Server.Procedure("ProcPurchaseArrivalStatistics", "@ContractCode varchar(20)", call => Data.One("DelayDays", 3));

            ProductUnitData data = new ProductUnitData();
            DateTime from = new DateTime(2026, 11, 1), to = new DateTime(2026, 11, 30);
            Assert.Equal("1000001", data.GetProductsBySerialId(7).Tables[0].Rows[0][0]);
            Assert.Equal("10000011", data.GetSkuByProductId("1000001").Tables[0].Rows[0][0]);
            Assert.Equal("春装", data.GetProductSeriesByCriteria("春").Tables[0].Rows[0][0]);
            // GetProductSeries returns a DataTable rather than a DataSet, so Rows is read directly
            // with no Tables[0] step.
            Assert.Equal(7, data.GetProductSeries(5, "HT01").Rows[0][0]);
            Assert.Equal("HT01", data.GetPurchaseContractArrivalNumber().Tables[0].Rows[0][0]);
            Assert.Equal(0.9m, data.GetPurchaseArrivalRateStatics(from, to, 5, "E01", " and 1=1").Rows[0][0]);
            Assert.Equal(30, data.GetPurchaseArrivalNumbers(from, to, "E01", " and a=1", " and b=1").Rows[0][0]);
            // The procedure replies with the int 120 but the method returns the string "120", so
            // the method turns the first cell into text before returning it.
            Assert.Equal("120", data.GetContractArriveNumberMinimum(5, "HT01", "10000011", "2026-11-05", 7, "1000001", 2));
            Assert.Equal(0.8m, data.GetPurchaseArrivalRateStatistics(true, from, to, 5, "E01", "c0", "c1", "c2").Rows[0][0]);
            Assert.Equal(3, data.PurchaseDelayedStatistics("HT01").Tables[0].Rows[0][0]);

            // Requests holds one entry per call in the order the methods ran above, so index n
            // matches the n-th call.
            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(7, requests[0]["@SerialId"]);
            Assert.Equal("1000001", requests[1]["@ProductId"]);
            Assert.Equal("春", requests[2]["@Condition"]);
            // Parameters are compared by value in declared order, so reordering the method's
            // arguments or the procedure's declaration fails this check.
            Assert.Equal(new object[] { 5, "HT01" }, requests[3].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { from, to, 5, "E01", " and 1=1" }, requests[5].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { from, to, "E01", " and a=1", " and b=1" }, requests[6].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { 5, "HT01", "10000011", "2026-11-05", 7, "1000001", 2 }, requests[7].Parameters.Select(p => p.Value));
            // The bool passed first to the method goes out last, as @ArriveTimeCheck, because that
            // is where the procedure declares it.
            Assert.Equal(new object[] { from, to, 5, "E01", "c0", "c1", "c2", true }, requests[8].Parameters.Select(p => p.Value));
            Assert.Equal("HT01", requests[9]["@ContractCode"]);
        }

        [Fact]
        public void TheStatisticsTypePicksTheProcedureAndMissingRowsGiveEmptyOrNull()
        {
            // Registers six procedures, the base name with a BySerial, ByColor or empty suffix,
            // each with and without an Ex ending; each replies with its own name, so the result
            // shows which one ran.
            foreach (string name in new[] { "BySerial", "ByColor", "" })
            {
                string plain = "ProcPurchaseArrivalStatisticSelect" + name, ex = plain + "Ex";
                Server.Procedure(plain, "@Condition nvarchar(1000)", call => Data.One("Proc", plain));
                Server.Procedure(ex, "@Condition nvarchar(1000)", call => Data.One("Proc", ex));
            }
            Server.Procedure("ProcContractArriveNumberFirstSelect", "@SupplierId int, @ContractCode varchar(20), @SkuId varchar(20), @ArriveTime varchar(20), @ProductSerialCode int, @ProductCode varchar(20), @StatisticType int",
                call => Answer.Rows(Data.Table("合同签订最早到货数量")));
            Server.Procedure("ProcPurchaseArrivalRateStatisticsByCondition", "@From datetime, @To datetime, @SupplierId int, @EmployeeNo varchar(20), @Condition nvarchar(1000), @ConditionOne nvarchar(1000), @ConditionTwo nvarchar(1000), @ArriveTimeCheck bit",
                call => Answer.Empty);

            ProductUnitData data = new ProductUnitData();
            // Types 1, 2 and 0 are each sent to both methods in turn, giving six calls in that
            // order.
            var picked = new[] { 1, 2, 0 }.SelectMany(type => new[] { data.GetPurchaseArrivalStatics("c" + type, type), data.GetPurchaseArrivalStaticsEx("c" + type, type) })
                .Select(ds => ds.Tables[0].Rows[0][0]).ToArray();

            // Type 1 selects BySerial, type 2 ByColor and type 0 the unsuffixed name, while the Ex
            // method picks the Ex variant of the same one.
            Assert.Equal(new object[] { "ProcPurchaseArrivalStatisticSelectBySerial", "ProcPurchaseArrivalStatisticSelectBySerialEx", "ProcPurchaseArrivalStatisticSelectByColor",
                "ProcPurchaseArrivalStatisticSelectByColorEx", "ProcPurchaseArrivalStatisticSelect", "ProcPurchaseArrivalStatisticSelectEx" }, picked);
            // All six calls pass their condition through unchanged as @Condition.
            Assert.Equal(new object[] { "c1", "c1", "c2", "c2", "c0", "c0" }, Server.Requests.Select(r => r["@Condition"]));
            // A result that has the column but no rows gives an empty string rather than null.
            Assert.Equal("", data.GetContractArriveNumberMinimum(5, "HT01", "10000011", "2026-11-05", 7, "1000001", 2));
            // When the procedure returns no result set at all, the method returns null.
            Assert.Null(data.GetPurchaseArrivalRateStatistics(false, DateTime.Today, DateTime.Today, 5, "E01", "", "", ""));
        }
    }
}
