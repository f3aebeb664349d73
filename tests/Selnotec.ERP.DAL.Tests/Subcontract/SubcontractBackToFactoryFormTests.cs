/*
 * Checks the SubcontractBackToFactoryForm data access: creating a form, moving it through audit,
 * reject and out-store, reading forms and supplier stock back into DTOs, and building the filtered
 * query. Each test scripts the procedures and statements on Server, calls the methods in a fixed
 * order and checks the recorded requests by index. That makes the call order in each test part of
 * what is asserted. The last test shows how failing row counts and procedure codes surface: as
 * exceptions, or for Create as the returned code.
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
    public class SubcontractBackToFactoryFormTests : StandInTest
    {
        /// <summary>
        /// Parameter list of the create procedure: the form id and the result code come back as
        /// outputs.
        /// </summary>
        private const string CreateParameters = "@HouseCode nvarchar(50), @SupplierId int, @MakeBy nvarchar(20), @Description nvarchar(254), @UpdateBy nvarchar(20), @SubcontractBackToFactoryFormId nvarchar(50) output, @Rs int output";
        private const string StepParameters = "@Id nvarchar(20), @Oper nvarchar(40), @Rs int output";

        public SubcontractBackToFactoryFormTests(StandInFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Builds one form row. BackBroken and MakeTime are arguments so that tests can feed NULL
        /// and check the defaults used when mapping. AuditingBy is filled and the other step
        /// columns are NULL.
        /// </summary>
        private static DataTable Forms(object backBroken, object makeTime)
        {
            return Data.Table("SubcontractBackToFactoryFormId,HouseCode,SupplierId,SupplierName,Description,Status,BackQuantity,BackBroken,TotalSubcontractPrice,MakeBy,MakeTime,AuditingBy,AudtingTime,RejectBy,RejectTime,OutStoreBy,OutStoreTime,UpdateBy,UpdateTime",
                Data.Row("BF001", "0101", 12, "织造厂", "返修", 2, 8, backBroken, 40m, "maker", makeTime, "auditor", null, null, null, null, null, "upd", null));
        }

        [Fact]
        public void AFormIsCreatedAuditedRejectedAndShippedAndReadBackWithItsStock()
        {
            DateTime made = new DateTime(2026, 12, 2, 10, 0, 0);
            // Create returns the @SubcontractBackToFactoryFormId output when @Rs is 1.
            Server.Procedure("ProcSubcontractBackToFactoryForm", CreateParameters, call => new Answer { Outputs = { ["@SubcontractBackToFactoryFormId"] = "BF001", ["@Rs"] = 1 } });
            Server.Query("UPDATE SubcontractBackToFactoryForm", call => Answer.Affected(1));
            Server.Procedure("ProcSubcontractBackToFactoryReject", StepParameters, call => new Answer { Outputs = { ["@Rs"] = 1 } });
            Server.Procedure("ProcSubcontractBackToFactoryOutStore", StepParameters, call => new Answer { Outputs = { ["@Rs"] = 1 } });
            // GetById, GetByStatus and Query are told apart by these text fragments, and all of
            // them answer the same row.
            Server.Query("WHERE sbtff.SubcontractBackToFactoryFormId=@Id", call => Answer.Rows(Forms(2, made)));
            Server.Query("WHERE sbtff.Status='2'", call => Answer.Rows(Forms(2, made)));
            Server.Query("FROM SubcontractBackToFactoryForm sbtff(NOLOCK)", call => Answer.Rows(Forms(2, made)));
            Server.Query("FROM dbo.Storage INNER JOIN dbo.Clothes", call => Answer.Rows(Data.Table("ProductCode,ProductName,QualityPos,Quality,Broken,ForOrder,HouseCode,ClothesCode,Unrepaired,Size",
                Data.Row("P01", "衬衫", "A-01", 5, 1, 3, "0101", "C01", 0, "L"))));

            SubcontractBackToFactoryForm dal = new SubcontractBackToFactoryForm();
            // WarehouseId on the DTO is sent as @HouseCode, as the assert on the first request
            // shows.
            Assert.Equal("BF001", dal.Create(new SubcontractBackToFactoryFormDTO { WarehouseId = "0101", SupplierId = 12, MakeBy = "maker", Description = "返修", UpdateBy = "upd" }));
            // Auditing runs a plain UPDATE, not a procedure. It binds @OperateBy and @Id and only
            // changes forms whose Status is 1 or 3.
            dal.Auditing("BF001", "auditor");
            dal.Reject("BF001", "rejecter");
            dal.OutStore("BF001", "keeper");
            SubcontractBackToFactoryFormDTO form = dal.GetById("BF001");
            Assert.Single(dal.GetByStatus(2));
            Assert.Single(dal.Query(null));
            // The supplier id is passed as a string, and the storage query binds it that way, as
            // the assert on request 7 shows.
            SubcontractStorageDTO stock = dal.GetStorageOfSupplier("12", "0101").Single();

            // Status 2 maps to "auditing". TotalAmount is BackQuantity plus BackBroken: 8 + 2 =
            // 10.
            Assert.Equal(new object[] { "BF001", "0101", 12, "织造厂", "auditing", 8, 2, 10, 40m, made, "auditor" },
                new object[] { form.Id, form.WarehouseId, form.SupplierId, form.SupplierName, form.Status, form.BackQuantity, form.BackBroken, form.TotalAmount, form.TotalSubcontractPrice, form.MakeTime, form.AuditingBy });
            Assert.Equal(new object[] { "P01", "衬衫", "A-01", 5, 1, 3, "0101", "C01", 0, "L" },
                new object[] { stock.ProductCode, stock.ProductName, stock.QualityPos, stock.Quality, stock.Broken, stock.ForOrder, stock.HouseCode, stock.ClothesCode, stock.Unrepaired, stock.Size });

            // Request order: create, audit, reject, out-store, GetById, GetByStatus, Query, then
            // the supplier storage query at index 7.
            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(new object[] { "0101", 12, "maker", "返修", "upd" }, new[] { "@HouseCode", "@SupplierId", "@MakeBy", "@Description", "@UpdateBy" }.Select(n => requests[0][n]));
            Assert.Contains("SET [Status] = '2'", requests[1].Text);
            Assert.Contains("Status IN (1,3)", requests[1].Text);
            Assert.Equal(new object[] { "auditor", "BF001" }, new object[] { requests[1]["@OperateBy"], requests[1]["@Id"] });
            Assert.Equal(new object[] { "BF001", "rejecter", "BF001", "keeper" }, new object[] { requests[2]["@Id"], requests[2]["@Oper"], requests[3]["@Id"], requests[3]["@Oper"] });
            Assert.Equal(new object[] { "12", "0101" }, new object[] { requests[7]["@SupplierId"], requests[7]["@HouseCode"] });
        }

        [Fact]
        public void QueryBindsEachGivenCriterionAndNothingWhenTheyAreMissing()
        {
            // NULL BackBroken and NULL MakeTime test the fallbacks used when mapping a form.
            Server.Query("FROM SubcontractBackToFactoryForm sbtff(NOLOCK)", call => Answer.Rows(Forms(null, null)));
            DateTime begin = new DateTime(2026, 11, 1);

            SubcontractBackToFactoryFormDTO form = new SubcontractBackToFactoryForm().Query(new SubcontractBackToFactoryQueryCriteria
            {
                Id = "BF001", SupplierId = "12", WarehouseId = "0101", Status = "1, 3", QueryTimeColumnName = "sbtff.MakeTime", BeginTime = begin,
            }).Single();
            // With empty criteria the where clause is just 1=1 and no parameters are bound.
            new SubcontractBackToFactoryForm().Query(new SubcontractBackToFactoryQueryCriteria());

            Request all = Server.Requests[0];
            Assert.EndsWith(" where 1=1 and SubcontractBackToFactoryFormId = @Id and sbtff.SupplierId = @SupplierId and HouseCode = @HouseCode and sbtff.Status in (@Status0,@Status1) and sbtff.MakeTime >= @BeginTime", all.Text);
            Assert.Equal(new object[] { "BF001", "12", "0101", "1", "3", begin }, all.Parameters.Select(p => p.Value));
            Assert.EndsWith(" where 1=1", Server.Requests[1].Text);
            Assert.Empty(Server.Requests[1].Parameters);
            // A NULL BackBroken counts as 0, so TotalAmount is 8 + 0 = 8, and a NULL MakeTime maps
            // to DateTime.MinValue.
            Assert.Equal(8, form.TotalAmount);
            Assert.Equal(DateTime.MinValue, form.MakeTime);
            // A time column name containing a semicolon is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => new SubcontractBackToFactoryForm().Query(new SubcontractBackToFactoryQueryCriteria { QueryTimeColumnName = "MakeTime;drop" }));
        }

        [Fact]
        public void AuditingNoRowAndTheStepCodesOfRejectAndOutStoreThrow()
        {
            // Affected(0) makes the audit UPDATE touch no row, which Auditing turns into an
            // exception.
            Server.Query("UPDATE SubcontractBackToFactoryForm", call => Answer.Affected(0));
            Server.Procedure("ProcSubcontractBackToFactoryReject", StepParameters, call => new Answer { Outputs = { ["@Rs"] = -1 } });
            Server.Procedure("ProcSubcontractBackToFactoryOutStore", StepParameters, call => new Answer { Outputs = { ["@Rs"] = -7 } });
            // Create gets @Rs -3 and no id output, and the test expects it to return "-3" as a
            // string rather than throw.
            Server.Procedure("ProcSubcontractBackToFactoryForm", CreateParameters, call => new Answer { Outputs = { ["@Rs"] = -3 } });

            SubcontractBackToFactoryForm dal = new SubcontractBackToFactoryForm();
            // Auditing throws a plain Exception with this exact message when no form was updated.
            Assert.Equal("审批失败，请确认要审批的委托返厂单是制单或否决状态", Assert.Throws<Exception>(() => dal.Auditing("BF009", "a")).Message);
            Assert.Contains("委托返厂单号不存在", Assert.Throws<Exception>(() => dal.Reject("BF009", "a")).Message);
            // The reject code -1 and the out-store code -7 each map to their own message, checked
            // here by substring only.
            Assert.Contains("可退残品量库存不足", Assert.Throws<Exception>(() => dal.OutStore("BF009", "a")).Message);
            Assert.Equal("-3", dal.Create(new SubcontractBackToFactoryFormDTO()));
        }
    }
}
