/*
 * Covers the subcontract out-form data access class along its status path. Save calls a procedure
 * that returns the generated form id. Audit and reject are update statements guarded by status
 * lists, while out-store, close and cancel are procedures that return result codes. Two scalar
 * reads and a read by id joined to the supplier follow. The second test checks the where-clause
 * Query builds from criteria, and the third maps each step's failure result to its message,
 * including unknown codes that some steps let pass.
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
    public class SubcontractOutFormTests : StandInTest
    {
        private const string StepParameters = "@Id nvarchar(20), @Oper nvarchar(40), @Rs int output";
        private const string CloseParameters = "@subcontractOutFormId nvarchar(20), @operator nvarchar(40), @currstatus int, @endstatus int, @rs int output";
        private const string CancelParameters = "@OutFormId nvarchar(20), @UpdateBy nvarchar(20), @Rs int output";

        public SubcontractOutFormTests(StandInFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Status and TotalOutQuantity are parameters so tests can send nulls and see how they map.
        /// AudtingTime is null in every row.
        /// </summary>
        private static DataTable Forms(object status, object totalOut)
        {
            return Data.Table("SubcontractOutFormId,OutHouseCode,ContractCode,TransferHouseCode,SupplierId,Description,MakeBy,MakeTime,AuditingBy,AudtingTime,OutStoreBy,OutStoreTime,Status,TotalOutQuantity,TotalOutPrice,TotalSubcontractPrice,TotalLossQuantity,RejectBy,RejectTime,RejectReason,UpdateBy,UpdateTime,CloseBy,CloseTime,SupplierName,TotalInQuantity,TotalInBroken,TotalLossDeduct",
                Data.Row("SO001", "0101", "HT01", "0901", 12, "外发", "maker", new DateTime(2026, 12, 1), null, null, null, null, status, totalOut, 198m, 30m, 2, null, null, null, "upd", null, null, null, "织造厂", 15, 3, 2.4m));
        }

        [Fact]
        public void AFormGoesFromSaveThroughAuditRejectOutStoreAndCloseAndIsReadBack()
        {
            Server.Procedure("ProcSubcontractOutFormInsert", "@OutHouseCode varchar(10), @ContractCode nvarchar(50), @TransferHouseCode varchar(10), @SupplierId int, @Description nvarchar(254), @Operator nvarchar(20), @SubcontractOutFormId nvarchar(20) output",
                call => new Answer { Outputs = { ["@SubcontractOutFormId"] = "SO001" } });
            // Audit and reject are plain updates. One affected row counts as success, and the
            // third test answers 0 to make them fail.
            Server.Query("SET AuditingBy = @AuditingBy", call => Answer.Affected(1));
            Server.Query("RejectReason = @RejectReason", call => Answer.Affected(1));
            Server.Procedure("ProcSubcontractOutFormOutStore", StepParameters, call => new Answer { Outputs = { ["@Rs"] = 1 } });
            Server.Procedure("ProcSubcontractOutFormConfirm", CloseParameters, call => new Answer { Outputs = { ["@rs"] = 1 } });
            Server.Procedure("ProcSubcontractOutFormCancel", CancelParameters, call => new Answer { Outputs = { ["@Rs"] = 1 } });
            // Scalar answers for the out quantity of a product and the number of in-store forms
            // tied to the out form.
            Server.Query("SELECT Quantity FROM SubcontractOutDetail", call => Answer.Scalar(20));
            Server.Query("SELECT count(0) FROM SubcontractInStoreForm", call => Answer.Scalar(2));
            Server.Query("FROM SubcontractOutForm sof JOIN Supplier s ON s.SupplierID=sof.SupplierId where SubcontractOutFormId = @Id", call => Answer.Rows(Forms(2, 20)));

            SubcontractOutForm dal = new SubcontractOutForm();
            string id = dal.Save(new SubcontractOutFormDTO { OutWarehouseId = "0101", ContractId = "HT01", TransferWarehouseId = "0901", SupplierId = "12", Description = "外发", MakeBy = "maker" });
            dal.Auditing("SO001", "auditor");
            dal.Reject("SO001", "rejecter", "数量不对");
            dal.OutStore("SO001", "keeper");
            dal.Close("SO001", "closer");
            dal.Delete("SO001", "staff");
            int outAmount = dal.GetOutFromAmountByOutFormIdAndOutProductId("SO001", "P01");
            int inForms = dal.GetInStoreFromCountByOutFormId("SO001");
            SubcontractOutFormDTO form = dal.GetById("SO001");

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal("SO001", id);
            Assert.Equal(new object[] { "0101", "HT01", "0901", 12, "外发", "maker" },
                new[] { "@OutHouseCode", "@ContractCode", "@TransferHouseCode", "@SupplierId", "@Description", "@Operator" }.Select(n => requests[0][n]));
            // Auditing sets status 2 and matches only forms in status 1 or 3. Reject matches
            // status 1 or 2.
            Assert.Contains("Status = 2", requests[1].Text);
            Assert.Contains("Status IN (1,3)", requests[1].Text);
            Assert.Equal(new object[] { "auditor", "SO001" }, new[] { requests[1]["@AuditingBy"], requests[1]["@Id"] });
            Assert.Contains("Status IN (1,2)", requests[2].Text);
            Assert.Equal(new object[] { "rejecter", "数量不对", "SO001" }, new[] { requests[2]["@RejectBy"], requests[2]["@RejectReason"], requests[2]["@Id"] });
            Assert.Equal(new object[] { "SO001", "keeper" }, new[] { requests[3]["@Id"], requests[3]["@Oper"] });
            // Close asks the procedure to move the form from status 4 to status 5.
            Assert.Equal(new object[] { "SO001", "closer", 4, 5 }, new[] { "@subcontractOutFormId", "@operator", "@currstatus", "@endstatus" }.Select(n => requests[4][n]));
            Assert.Equal(new object[] { "SO001", "staff" }, new[] { requests[5]["@OutFormId"], requests[5]["@UpdateBy"] });
            Assert.Equal(new object[] { "SO001", "P01", "SO001", "SO001" }, new[] { requests[6]["@OutFormId"], requests[6]["@ProductCode"], requests[7]["@OutFormId"], requests[8]["@Id"] });
            Assert.Equal(new object[] { 20, 2 }, new object[] { outAmount, inForms });
            // Status 2 maps to its display text, and the int SupplierId 12 becomes the string
            // "12". The null AudtingTime reads as DateTime.MinValue.
            Assert.Equal(new object[] { "SO001", "0101", "HT01", "0901", "12", "织造厂", "已审批", 20, 198m, 30m, 2, 15, 3, 2.4m, new DateTime(2026, 12, 1), DateTime.MinValue },
                new object[] { form.Id, form.OutWarehouseId, form.ContractId, form.TransferWarehouseId, form.SupplierId, form.SupplierName, form.Status, form.TotalOutQuantity, form.TotalOutPrice, form.TotalSubcontractPrice, form.TotalLossQuantity, form.TotalInQuantity, form.TotalInBroken, form.TotalLossDeduct, form.MakeTime, form.AudtingTime });
        }

        [Fact]
        public void QueryPutsEachGivenCriterionInTheWhereAndNoneWhenTheyAreMissing()
        {
            // Both Query calls match this fragment, so the test can compare their request texts.
            Server.Query("FROM SubcontractOutForm sof(NOLOCK)", call => Answer.Rows(Forms(null, null)));
            DateTime begin = new DateTime(2026, 11, 1), end = new DateTime(2026, 11, 30);

            SubcontractOutFormDTO form = new SubcontractOutForm().Query(new SubcontractOutFormQueryCriteria
            {
                Id = "SO001", ContractCode = "HT01", OutHouseId = "0101", SupplierId = "12", QueryTimeColumnName = "sof.MakeTime", BeginTime = begin, EndTime = end, Status = "1,3",
            }).Single();
            // A null criteria object still runs the query, with only the bare where 1=1.
            new SubcontractOutForm().Query(null);

            Request all = Server.Requests[0];
            // Each given criterion adds one and-clause. The time column name from the criteria
            // appears in the text as given, and Status goes in as a literal list. The other six
            // values are parameters, sent in clause order.
            Assert.EndsWith(" where 1=1 and SubcontractOutFormId = @Id and ContractCode = @ContractCode and OutHouseCode = @OutHouseCode and sof.SupplierId = @SupplierId and sof.MakeTime >= @BeginTime and sof.MakeTime <= @EndTime and sof.Status in (1,3)", all.Text);
            Assert.Equal(new object[] { "SO001", "HT01", "0101", "12", begin, end }, all.Parameters.Select(p => p.Value));
            Assert.EndsWith(" where 1=1", Server.Requests[1].Text);
            Assert.Empty(Server.Requests[1].Parameters);
            // A null Status column stays null, and a null TotalOutQuantity reads as 0.
            Assert.Null(form.Status);
            Assert.Equal(0, form.TotalOutQuantity);
            // A Status that is not a plain number list is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => new SubcontractOutForm().Query(new SubcontractOutFormQueryCriteria { Status = "1) or (1=1" }));
        }

        [Fact]
        public void StatusStepsThrowOnTheirFailureCodesWhileUnknownCancelAndCloseCodesPass()
        {
            // The answer lambdas read this variable on each call, so changing it later changes the
            // code all three procedures return.
            int rs = -1;
            Server.Query("SET AuditingBy = @AuditingBy", call => Answer.Affected(0));
            Server.Query("RejectReason = @RejectReason", call => Answer.Affected(0));
            Server.Procedure("ProcSubcontractOutFormOutStore", StepParameters, call => new Answer { Outputs = { ["@Rs"] = rs } });
            Server.Procedure("ProcSubcontractOutFormConfirm", CloseParameters, call => new Answer { Outputs = { ["@rs"] = rs } });
            Server.Procedure("ProcSubcontractOutFormCancel", CancelParameters, call => new Answer { Outputs = { ["@Rs"] = rs } });
            SubcontractOutForm dal = new SubcontractOutForm();

            // Audit and reject fail on zero affected rows, and each throws its own message.
            Assert.Equal("审批失败，请确认要审批的委托加工单是制单或驳回状态", Assert.Throws<Exception>(() => dal.Auditing("SO009", "a")).Message);
            Assert.Equal("驳回失败，请确认要驳回的委托单是制单或审批状态", Assert.Throws<Exception>(() => dal.Reject("SO009", "a", "r")).Message);
            Assert.Equal("出库失败！原因：\r\n出库单号不存在或状态不是已审批", Assert.Throws<Exception>(() => dal.OutStore("SO009", "a")).Message);
            Assert.Equal("尾单确认失败，委托加工单号不存在,或委托加工单不是已出库状态", Assert.Throws<Exception>(() => dal.Close("SO009", "a")).Message);
            Assert.Equal("要取消的委托加工出库单不存在或不是已制单和已驳回状态", Assert.Throws<Exception>(() => dal.Delete("SO009", "a")).Message);
            // Close and Delete do not recognise -9 and return without error. OutStore instead
            // throws its unknown-reason message.
            rs = -9;
            dal.Close("SO009", "a");
            dal.Delete("SO009", "a");
            Assert.Equal("出库失败！未知原因", Assert.Throws<Exception>(() => dal.OutStore("SO009", "a")).Message);
        }
    }
}
