/*
 * Checks the subcontract detail relation data access class against a scripted server. Save must
 * pass the DTO fields to the insert procedure and return its @Id output. GetByFormId must send the
 * form id and map a joined row onto the DTO. A failing @Rs must come back as an exception naming
 * both product codes. Each test registers answers on Server, calls the class, and then reads
 * Server.Requests in call order.
 */
using System;
using System.Linq;
using Selnotec.ERP.DAL.Subcontract;
using Selnotec.Services.Logistics.Subcontract.DTO;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Subcontract
{
    public class SubcontractDetailRelationTests : StandInTest
    {
        /// <summary>
        /// The insert procedure returns two outputs, the new id and a result code. The tests set
        /// the result code to 1 for success and -1 for failure.
        /// </summary>
        private const string SaveParameters = "@SubcontractOutDetailId bigint, @ProductCode nvarchar(20), @Quantity int, @SingleSubcontractPrice decimal(18,2), @ColorType nvarchar(20), @Operator nvarchar(20), @Id bigint output, @Rs int output";

        public SubcontractDetailRelationTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void SaveReturnsTheNewIdAndGetByFormIdMapsTheRelationsWithTheirOutProduct()
        {
            // With @Rs set to 1, Save returns the @Id output, so the expected id is 501.
            Server.Procedure("ProcSubcontractDetailRelationInsert", SaveParameters, call => new Answer { Outputs = { ["@Id"] = 501L, ["@Rs"] = 1 } });
            Server.Query("WHERE sod.SubcontractOutFormId=@FormId", call => Answer.Rows(Data.Table(
                "SubcontractDetailRelationId,SubcontractOutDetailId,ProductCode,Quantity,InStoreQuantity,SingleSubcontractPrice,ColorType,CreateBy,CreateTime,UpdateBy,UpdateTime,ProductName,Size,Unit,OutProductCode",
                Data.Row(501L, 31L, "P02", 6, null, 1.5m, "红", "maker", new DateTime(2026, 12, 4), "upd", null, "成衣", "L", "件", "P01"))));

            SubcontractDetailRelation dal = new SubcontractDetailRelation();
            long id = dal.Save(new SubcontractDetailRelationDTO { SubcontractOutDetailId = "31", ProductId = "P02", Quantity = 6, SingleSubcontractPrice = 1.5m, ColorType = "红", CreateBy = "maker" });
            SubcontractDetailRelationDTO relation = dal.GetByFormId("SO001").Single();

            Assert.Equal(501L, id);
            // The DTO holds the detail id as the string "31", yet the procedure receives 31L, so
            // Save converts it to a long. CreateBy travels as @Operator.
            Assert.Equal(new object[] { 31L, "P02", 6, 1.5m, "红", "maker" },
                new[] { "@SubcontractOutDetailId", "@ProductCode", "@Quantity", "@SingleSubcontractPrice", "@ColorType", "@Operator" }.Select(n => Server.Requests[0][n]));
            Assert.Equal("SO001", Server.Requests[1]["@FormId"]);
            // On the way back, numeric ids become strings and OutProductCode fills OutProductId.
            // The null InStoreQuantity column reads as 0.
            Assert.Equal(new object[] { "501", "31", "P01", "P02", "成衣", "L", "件", 6, 0, 1.5m, new DateTime(2026, 12, 4) },
                new object[] { relation.Id, relation.SubcontractOutDetailId, relation.OutProductId, relation.ProductId, relation.ProductName, relation.Size, relation.Unit, relation.Quantity, relation.InStoreQuantity, relation.SingleSubcontractPrice, relation.CreateTime });
        }

        [Fact]
        public void SaveThrowsTheReasonOfAFailureCode()
        {
            // Only @Rs is set, so the failure path never needs @Id.
            Server.Procedure("ProcSubcontractDetailRelationInsert", SaveParameters, call => new Answer { Outputs = { ["@Rs"] = -1 } });

            Exception error = Assert.Throws<Exception>(() => new SubcontractDetailRelation().Save(new SubcontractDetailRelationDTO { SubcontractOutDetailId = "31", OutProductId = "P01", ProductId = "P02" }));

            // The message names the out product first and the in product second. The code -1
            // selects the reason that the out detail does not exist.
            Assert.Equal("出库商品P01对应入库商品P02插入失败\r\n原因：出库明细不存在", error.Message);
        }
    }
}
