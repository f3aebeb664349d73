/*
 * Tests the in-store plan detail data access class. Insert is a procedure that returns the new id,
 * two lookups are text queries, one lookup runs a query procedure, and removal is a delete-by-plan
 * procedure. The first test checks each call's parameters through Server.Requests in call order,
 * along with the mapped DTO and its derived unstored quantity. The second covers an empty lookup
 * result and the failure codes of delete and insert.
 */
using System;
using System.Data;
using System.Linq;
using Selnotec.ERP.DAL.Subcontract;
using Selnotec.Services.Logistics.Subcontract.DTO;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Subcontract
{
    public class SubcontractInStorePlanDetailTests : StandInTest
    {
        private const string CreateParameters = "@SubcontractInStorePlanId nvarchar(20), @OutProductCode nvarchar(20), @ProductCode nvarchar(20), @Amount int, @InStoreQuantity int, @InStoreBroken int, @ColorType nvarchar(50), @Price decimal(18,2), @CreateBy nvarchar(20), @UpdateBy nvarchar(20), @SubcontractInStorePlanDetailId bigint output, @Rs int output";
        private const string DeleteParameters = "@planId nvarchar(20), @Rs int output";

        public SubcontractInStorePlanDetailTests(StandInFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Passing productName lets the same row carry a name or a null. Unit and QualityPos are
        /// null in every row built here.
        /// </summary>
        private static DataTable Details(object productName)
        {
            return Data.Table("SubcontractInStorePlanDetailId,SubcontractInStorePlanId,HouseCode,OutProductCode,ProductCode,Amount,InStoreQuantity,InStoreBroken,ColorType,SingleSubcontractPrice,CreateBy,CreateTime,UpdateBy,UpdateTime,Size,ProductName,Unit,QualityPos",
                Data.Row(601L, "IP001", "0101", "P01", "P02", 100, 60, 5, "红", 1.5m, "maker", new DateTime(2026, 12, 8), "upd", new DateTime(2026, 12, 9), "L", productName, null, null));
        }

        [Fact]
        public void CreateReturnsTheIdAndTheLookupsAndRemovalSendTheirKeysAndMapTheDetails()
        {
            Server.Procedure("ProcSubcontractInStorePlanDetailInsert", CreateParameters, call => new Answer { Outputs = { ["@SubcontractInStorePlanDetailId"] = 601L, ["@Rs"] = 1 } });
            Server.Query("WHERE sisp.SubcontractOutFormId =@OutFormId AND sispd.OutProductCode = @OutProductCode", call => Answer.Rows(Details("成衣")));
            Server.Query("WHERE sispd.SubcontractInStorePlanId=@InStorePlanId", call => Answer.Rows(Details("成衣")));
            // This procedure answers with rows instead of output values, and sends a null product
            // name so the null mapping can be checked.
            Server.Procedure("ProcSubcontractInStorePlanDetailQuery", "@ProductCode nvarchar(20), @SubcontractInStorePlanId nvarchar(20)", call => Answer.Rows(Details(null)));
            Server.Procedure("ProcSubcontractInStorePlanDetailDelete", DeleteParameters, call => new Answer { Outputs = { ["@Rs"] = 1 } });

            SubcontractInStorePlanDetail dal = new SubcontractInStorePlanDetail();
            long id = dal.Create(new SubcontractInStorePlanDetailDTO { SubcontractInStorePlanId = "IP001", OutProductId = "P01", ProductId = "P02", Amount = 100, InStoreQuantity = 60, InStoreBroken = 5, ColorType = "红", SingleSubcontractPrice = 1.5m, CreateBy = "maker", UpdateBy = "upd" });
            SubcontractInStorePlanDetailDTO detail = dal.GetByOutFormIdAndOutProductId("SO001", "P01").Single();
            Assert.Single(dal.GetByInStorePlanId("IP001"));
            // This lookup returns a single DTO rather than a list.
            SubcontractInStorePlanDetailDTO found = dal.GetByPlanIdAndProductId("IP001", "P02");
            dal.RemoveByInStorePlanId("IP001");

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(601L, id);
            Assert.Equal(new object[] { "IP001", "P01", "P02", 100, 60, 5, "红", 1.5m, "maker", "upd" },
                new[] { "@SubcontractInStorePlanId", "@OutProductCode", "@ProductCode", "@Amount", "@InStoreQuantity", "@InStoreBroken", "@ColorType", "@Price", "@CreateBy", "@UpdateBy" }.Select(n => requests[0][n]));
            // Requests follow call order: insert, out-form lookup, plan lookup, query procedure,
            // delete.
            Assert.Equal(new object[] { "SO001", "P01", "IP001", "P02", "IP001", "IP001" },
                new[] { requests[1]["@OutFormId"], requests[1]["@OutProductCode"], requests[2]["@InStorePlanId"], requests[3]["@ProductCode"], requests[3]["@SubcontractInStorePlanId"], requests[4]["@planId"] });
            // UnStoreQuantity is derived: Amount 100 minus InStoreQuantity 60 minus InStoreBroken
            // 5 gives 35. WarehouseId comes from HouseCode, and the null Unit column becomes an
            // empty string.
            Assert.Equal(new object[] { "601", "IP001", "0101", "P01", "P02", "成衣", 100, 60, 5, 35, 1.5m, new DateTime(2026, 12, 9), "L", "" },
                new object[] { detail.Id, detail.SubcontractInStorePlanId, detail.WarehouseId, detail.OutProductId, detail.ProductId, detail.ProductName, detail.Amount, detail.InStoreQuantity, detail.InStoreBroken, detail.UnStoreQuantity, detail.SingleSubcontractPrice, detail.UpdateTime, detail.Size, detail.Unit });
            // Unlike Unit, a null ProductName stays null on this path.
            Assert.Null(found.ProductName);
        }

        [Fact]
        public void NoMatchingDetailIsNullAndFailureCodesThrow()
        {
            // The answer has a column but no rows, which makes GetByPlanIdAndProductId return null
            // rather than throw.
            Server.Procedure("ProcSubcontractInStorePlanDetailQuery", "@ProductCode nvarchar(20), @SubcontractInStorePlanId nvarchar(20)", call => Answer.Rows(Data.Table("SubcontractInStorePlanDetailId")));
            Server.Procedure("ProcSubcontractInStorePlanDetailDelete", DeleteParameters, call => new Answer { Outputs = { ["@Rs"] = -1 } });
            Server.Procedure("ProcSubcontractInStorePlanDetailInsert", CreateParameters, call => new Answer { Outputs = { ["@Rs"] = -2 } });

            Assert.Null(new SubcontractInStorePlanDetail().GetByPlanIdAndProductId("IP009", "P02"));
            // The delete message repeats the plan id twice, and the code -1 selects the reason
            // that the plan does not exist.
            Assert.Equal("删除委托加工入库单IP009下的明细列表失败:委托加工单号IP009不存在!", Assert.Throws<Exception>(() => new SubcontractInStorePlanDetail().RemoveByInStorePlanId("IP009")).Message);
            // The insert message uses the DTO's plan id, and -2 selects the reason that the plan
            // detail insert failed.
            Assert.Equal("入库计划明细IP009添加失败\r\n原因：插入入库计划明细失败", Assert.Throws<Exception>(() => new SubcontractInStorePlanDetail().Create(new SubcontractInStorePlanDetailDTO { SubcontractInStorePlanId = "IP009" })).Message);
        }
    }
}
