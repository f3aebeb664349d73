/*
 * Exercises the SubcontractOutDetail data access class against a scripted server: each test
 * registers answers for the procedures and queries the class issues, calls the class, then checks
 * both its results and the parameters recorded in Server.Requests. Requests are indexed by
 * position, so the calls in the first test must stay in the order save, read, confirm, price
 * update. The second test covers the failure paths, where negative result codes become exceptions
 * with fixed messages.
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
    public class SubcontractOutDetailTests : StandInTest
    {
        /// <summary>
        /// Parameter list the insert procedure is registered with; both tests share it, so it has
        /// to match what the class sends, including the two output parameters.
        /// </summary>
        private const string SaveParameters = "@SubcontractOutFormId nvarchar(20), @ProductCode nvarchar(20), @Quantity int, @Operator nvarchar(20), @SubcontractOutDetailId bigint output, @Rs int output";

        public SubcontractOutDetailTests(StandInFixture fixture) : base(fixture)
        {
        }

        private static DataTable Details()
        {
            // One detail row whose values reappear in the first test's final assertion; UpdateTime
            // and SingleLossDeductPrice are null here, and that assertion expects them to read
            // back as DateTime.MinValue and 0m.
            return Data.Table("SubcontractOutDetailId,SubcontractOutFormId,ProductCode,Quantity,Price,CreateBy,CreateTime,UpdateBy,UpdateTime,Size,ProductName,Unit,QualityPos,InStoreQuantity,InStoreBroken,LossQuantity,SingleLossDeductPrice",
                Data.Row(31L, "SO001", "P01", 20, 9.9m, "maker", new DateTime(2026, 12, 10), "upd", null, "L", "坯布", "米", "B-02", 15, 3, 2, null));
        }

        [Fact]
        public void SaveReturnsTheDetailIdAndTheFormsDetailsAreReadConfirmedAndPricedForLoss()
        {
            Server.Procedure("ProcSubcontractOutDetailInsert", SaveParameters, call => new Answer { Outputs = { ["@SubcontractOutDetailId"] = 31L, ["@Rs"] = 1 } });
            Server.Query("WHERE sod.SubcontractOutFormId=@SubcontractOutFormId", call => Answer.Rows(Details()));
            Server.Procedure("ProcSubcontractOutDetailConfirm", "@subcontractOutFormId nvarchar(20), @operator nvarchar(40), @rs int output", call => Answer.Rows(Details()));
            Server.Query("UPDATE SubcontractOutDetail SET SingleLossDeductPrice = @SingleLossDeductPrice", call => Answer.Affected(1));

            SubcontractOutDetail dal = new SubcontractOutDetail();
            long id = dal.Save(new SubcontractOutDetailDTO { SubcontractOutFormId = "SO001", ProductId = "P01", Quantity = 20, CreateBy = "maker" });
            SubcontractOutDetailDTO detail = dal.GetByFormId("SO001").Single();
            Assert.Single(dal.GetDetailsByFormId("SO001", "closer"));
            dal.UpdateSingleLossPrice("SO001", "P01", 1.2m);

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(31L, id);
            // The DTO's ProductId and CreateBy are sent as @ProductCode and @Operator.
            Assert.Equal(new object[] { "SO001", "P01", 20, "maker" }, new[] { "@SubcontractOutFormId", "@ProductCode", "@Quantity", "@Operator" }.Select(n => requests[0][n]));
            Assert.Equal("SO001", requests[1]["@SubcontractOutFormId"]);
            Assert.Equal(new object[] { "SO001", "closer" }, new[] { requests[2]["@subcontractOutFormId"], requests[2]["@operator"] });
            Assert.Equal(new object[] { 1.2m, "SO001", "P01" }, new[] { "@SingleLossDeductPrice", "@SubcontractOutFormId", "@ProductCode" }.Select(n => requests[3][n]));
            // Id comes back as the string "31" from the long key column, and QualityPos is read
            // into LocationNo.
            Assert.Equal(new object[] { "31", "SO001", "P01", "坯布", 20, 9.9m, "L", "米", "B-02", 15, 3, 2, 0m, DateTime.MinValue },
                new object[] { detail.Id, detail.SubcontractOutFormId, detail.ProductId, detail.ProductName, detail.Quantity, detail.Price, detail.Size, detail.Unit, detail.LocationNo, detail.InStoreQuantity, detail.InStoreBroken, detail.LossQuantity, detail.SingleLossDeductPrice, detail.UpdateTime });
        }

        [Fact]
        public void SaveAndConfirmThrowTheirFailureCodesAndAConfirmWithoutRowsGivesNull()
        {
            // The confirm answer's lambda captures this variable, so setting it to -1 before the
            // second confirm call turns that call from a row-less success into a failure code.
            int confirmed = 1;
            Server.Procedure("ProcSubcontractOutDetailInsert", SaveParameters, call => new Answer { Outputs = { ["@Rs"] = -2 } });
            Server.Procedure("ProcSubcontractOutDetailConfirm", "@subcontractOutFormId nvarchar(20), @operator nvarchar(40), @rs int output", call => new Answer { Outputs = { ["@rs"] = confirmed } });

            Assert.Equal("出库商品P01添加失败\r\n原因：可订量不足", Assert.Throws<Exception>(() => new SubcontractOutDetail().Save(new SubcontractOutDetailDTO { ProductId = "P01" })).Message);
            // A confirm that answers only an @rs of 1 and no rows makes GetDetailsByFormId return
            // null.
            Assert.Null(new SubcontractOutDetail().GetDetailsByFormId("SO009", "closer"));
            confirmed = -1;
            Assert.Equal("委托加工出库单SO009确认失败\r\n代码：-1", Assert.Throws<Exception>(() => new SubcontractOutDetail().GetDetailsByFormId("SO009", "closer")).Message);
        }
    }
}
