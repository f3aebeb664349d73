/*
 * Checks the SubcontractInStorePlan data access: creating, modifying and confirming a plan, the
 * lookups by id, product and bar code, and the criteria query that groups unit-price totals. Each
 * test scripts the procedures and statements on Server, calls the methods in order and checks the
 * recorded requests by index, including how DTO fields map to parameter names. Mapping defaults
 * for NULL columns are checked, and so are the exception messages that Create and Modify produce
 * from procedure result codes.
 */
using System;
using System.Data;
using System.Linq;
using Selnotec.ERP.DAL.Subcontract;
using Selnotec.Services.Logistics.Subcontract;
using Selnotec.Services.Logistics.Subcontract.DTO;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Subcontract
{
    public class SubcontractInStorePlanTests : StandInTest
    {
        /// <summary>
        /// Parameter list of the create procedure: the new plan id and the result code are outputs.
        /// </summary>
        private const string CreateParameters = "@SubcontractOutFormId nvarchar(20), @HouseCode nvarchar(50), @ContractCode nvarchar(50), @SupplierId int, @MakeBy nvarchar(20), @Description nvarchar(254), @UpdateBy nvarchar(20), @SubcontractInStorePlanId nvarchar(50) output, @Rs int output";
        private const string ModifyParameters = "@SubcontractInStorePlanId nvarchar(20), @SubcontractOutFormId nvarchar(20), @ContractCode nvarchar(50), @SupplierId int, @Description nvarchar(254), @UpdateBy nvarchar(20), @Rs int output";

        public SubcontractInStorePlanTests(StandInFixture fixture) : base(fixture)
        {
        }

        /// <summary>A plan row as sisp.* with SupplierName gives it; the times and counts may be NULL.</summary>
        internal static DataTable Plans(object makeTime, object totalAmount, params string[] extra)
        {
            // The row has Status 4 and counts 8, 2 and 1. MakeTime and TotalAmount come from the
            // arguments so that tests can pass NULL.
            DataTable table = Data.Table("SubcontractInStorePlanId,SubcontractOutFormId,ContractCode,HouseCode,SupplierId,SupplierName,MakeBy,MakeTime,AuditingBy,AudtingTime,RejectBy,RejectTime,RejectReason,ConfirmBy,ConfirmTime,Status,TotalAmount,InStoreQuantity,InStoreBroken,LossQuantity,TotalSubcontractPrice,Description,UpdateBy,UpdateTime",
                Data.Row("IP001", "SO001", "HT01", "0101", 12, "织造厂", "maker", makeTime, null, null, null, null, null, null, null, 4, totalAmount, 8, 2, 1, 30.5m, "备注", "upd", null));
            return table;
        }

        [Fact]
        public void CreateModifyConfirmAndTheLookupsSendTheirValuesAndMapThePlans()
        {
            DateTime made = new DateTime(2026, 12, 1, 9, 30, 0);
            Server.Procedure("ProcSubcontractInStorePlan", CreateParameters, call => new Answer { Outputs = { ["@SubcontractInStorePlanId"] = "IP001", ["@Rs"] = 1 } });
            Server.Procedure("ProcSubcontractInStorePlanModify", ModifyParameters, call => new Answer { Outputs = { ["@Rs"] = 1 } });
            // Confirm calls this procedure with lower-case parameter names: the plan id, then the
            // operator.
            Server.Procedure("ProcSubContractInStoreDetailMultiInStoreSure", "@inStorePlanId nvarchar(20), @oper nvarchar(50)", call => Answer.Affected(1));
            Server.Query("WHERE sisp.SubcontractInStorePlanId=@id", call => Answer.Rows(Plans(made, 10)));
            // Query's statement sums osid.TotalUnitPrice, so its answer is the plan row with an
            // extra TotalUnitPrice column set to 88.8.
            Server.Query("Sum(osid.TotalUnitPrice) TotalUnitPrice", call =>
            {
                DataTable table = Plans(made, 10);
                table.Columns.Add("TotalUnitPrice", typeof(decimal));
                table.Rows[0]["TotalUnitPrice"] = 88.8m;
                return Answer.Rows(table);
            });
            // The product and bar-code lookups are matched by their own parameter fragments and
            // answer the same plan row.
            Server.Query("sispd.ProductCode=@productId", call => Answer.Rows(Plans(made, 10)));
            Server.Query("c.BarCode=@productBarId", call => Answer.Rows(Plans(made, 10)));

            SubcontractInStorePlan dal = new SubcontractInStorePlan();
            // WarehouseId and ContractId on the DTO are sent as @HouseCode and @ContractCode.
            SubcontractInStorePlanDTO plan = new SubcontractInStorePlanDTO { Id = "IP001", SubcontractOutFormId = "SO001", WarehouseId = "0101", ContractId = "HT01", SupplierId = 12, MakeBy = "maker", Description = "备注", UpdateBy = "upd" };
            Assert.Equal("IP001", dal.Create(plan));
            dal.Modify(plan);
            dal.Confirm("IP001", "oper");
            SubcontractInStorePlanDTO byId = dal.GetById("IP001");
            SubcontractInStorePlanDTO queried = dal.Query(null).Single();
            SubcontractInStorePlanDTO byProduct = dal.GetByProductId("P01", "0101").Single();
            SubcontractInStorePlanDTO byBar = dal.GetByProductBarId("B01", "0101").Single();

            // Status 4 maps to "InStoreDetailConfirmed", and each count column maps to its DTO
            // property unchanged.
            Assert.Equal(new object[] { "IP001", "SO001", "HT01", "0101", 12, "织造厂", made, "InStoreDetailConfirmed", 10, 8, 2, 1, 30.5m, "备注" },
                new object[] { byId.Id, byId.SubcontractOutFormId, byId.ContractId, byId.WarehouseId, byId.SupplierId, byId.SupplierName, byId.MakeTime, byId.Status, byId.TotalAmount, byId.InStoreQuantity, byId.InStoreBroken, byId.LossQuantity, byId.TotalSubcontractPrice, byId.Description });
            Assert.Equal(88.8m, queried.TotalUnitPrice);
            Assert.Equal("IP001", queried.Id);
            Assert.Equal(new object[] { "IP001", "0101", 12, made, "织造厂" }, new object[] { byProduct.Id, byProduct.WarehouseId, byProduct.SupplierId, byProduct.MakeTime, byProduct.SupplierName });
            Assert.Equal("HT01", byBar.ContractId);

            // Request order: create, modify, confirm, GetById, Query, GetByProductId at index 5,
            // then GetByProductBarId at index 6.
            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(new object[] { "SO001", "0101", "HT01", 12, "maker", "备注", "upd" },
                new[] { "@SubcontractOutFormId", "@HouseCode", "@ContractCode", "@SupplierId", "@MakeBy", "@Description", "@UpdateBy" }.Select(n => requests[0][n]));
            Assert.Equal(new object[] { "IP001", "SO001", "HT01", 12, "备注", "upd" },
                new[] { "@SubcontractInStorePlanId", "@SubcontractOutFormId", "@ContractCode", "@SupplierId", "@Description", "@UpdateBy" }.Select(n => requests[1][n]));
            Assert.Equal(new object[] { "IP001", "oper" }, new object[] { requests[2]["@inStorePlanId"], requests[2]["@oper"] });
            Assert.Equal("IP001", requests[3]["@id"]);
            // GetByProductId binds the warehouse as @houseId and the product as @productId.
            Assert.Equal(new object[] { "0101", "P01" }, new object[] { requests[5]["@houseId"], requests[5]["@productId"] });
            Assert.Equal("B01", requests[6]["@productBarId"]);
        }

        [Fact]
        public void QueryPutsEachGivenCriterionInTheWhereBeforeTheGroupByAndLeavesOutTheMissingOnes()
        {
            Server.Query("Sum(osid.TotalUnitPrice) TotalUnitPrice", call =>
            {
                // Every nullable column used by the mapping is NULL here, including the added
                // TotalUnitPrice.
                DataTable table = Plans(null, null);
                table.Columns.Add("TotalUnitPrice", typeof(decimal));
                return Answer.Rows(table);
            });
            DateTime begin = new DateTime(2026, 11, 1), end = new DateTime(2026, 11, 30);

            // Status "1,'4'" is split on commas and the quotes are dropped, which gives the values
            // "1" and "4". Setting both BeginTime and EndTime adds a >= clause and a <= clause on
            // the named time column.
            SubcontractInStorePlanDTO plan = new SubcontractInStorePlan().Query(new SubcontractInStorePlanQueryCriteria
            {
                Id = "IP001", OutStoreFormId = "SO001", SupplierId = "12", ContractId = "HT01", WarehouseId = "0101",
                Status = "1,'4'", QueryTimeColumnName = "sisp.MakeTime", BeginTime = begin, EndTime = end,
            }).Single();
            new SubcontractInStorePlan().Query(new SubcontractInStorePlanQueryCriteria());

            Request all = Server.Requests[0], none = Server.Requests[1];
            // All criteria clauses have to come before GROUP BY, because the statement groups to
            // sum the unit prices.
            Assert.Contains(" where 1=1 and SubcontractInStorePlanId = @Id and SubcontractOutFormId = @OutStoreFormId and sisp.SupplierId = @SupplierId and ContractCode = @ContractId and HouseCode = @WarehouseId and sisp.Status in (@Status0,@Status1) and sisp.MakeTime >= @BeginTime and sisp.MakeTime <= @EndTime GROUP BY", all.Text);
            Assert.Equal(new object[] { "IP001", "SO001", "12", "HT01", "0101", "1", "4", begin, end }, all.Parameters.Select(p => p.Value));
            Assert.Contains(" where 1=1 GROUP BY", none.Text);
            Assert.Empty(none.Parameters);
            // NULL TotalUnitPrice, MakeTime and TotalAmount map to 0, DateTime.MinValue and 0.
            Assert.Equal(0m, plan.TotalUnitPrice);
            Assert.Equal(DateTime.MinValue, plan.MakeTime);
            Assert.Equal(0, plan.TotalAmount);
        }

        [Fact]
        public void CreateAndModifyTurnTheProcedureCodesIntoErrors()
        {
            // Both handlers read rs when they are called, so changing rs between calls changes the
            // result code the next call gets.
            int rs = -1;
            Server.Procedure("ProcSubcontractInStorePlan", CreateParameters, call => new Answer { Outputs = { ["@Rs"] = rs } });
            Server.Procedure("ProcSubcontractInStorePlanModify", ModifyParameters, call => new Answer { Outputs = { ["@Rs"] = rs } });
            SubcontractInStorePlanDTO plan = new SubcontractInStorePlanDTO { Id = "IP001", SubcontractOutFormId = "SO001" };

            // On Create, code -1 gives a message that carries the plan's SubcontractOutFormId.
            Assert.Equal("委托加工入库计划单号SO001不存在", Assert.Throws<Exception>(() => new SubcontractInStorePlan().Create(plan)).Message);
            rs = -2;
            Assert.Equal("委托加工出库单号SO001不存在", Assert.Throws<Exception>(() => new SubcontractInStorePlan().Modify(plan)).Message);
            // The same code -2 that gives Modify a specific message gives Create a generic message
            // ending in the code, so the two methods map codes separately.
            Assert.Equal("委托加工入库计划创建失败:原因不明(-2)", Assert.Throws<Exception>(() => new SubcontractInStorePlan().Create(plan)).Message);
        }
    }
}
