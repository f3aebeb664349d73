/*
 * Checks the SubcontractInStoreForm data access class against scripted SQL answers. Create must
 * pass the DTO fields to the insert procedure and return its output id. The lookups must map form
 * rows onto DTOs, and the received-quantity sum must come back as an int. The second test drives
 * the procedure's @Rs result code to check the exception raised for each failure code, and the
 * zero returned when the sum is null.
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
    public class SubcontractInStoreFormTests : StandInTest
    {
        internal const string CreateParameters = "@SubcontractOutFormId nvarchar(20), @SubcontractInStorePlanId nvarchar(20), @HouseCode nvarchar(50), @ContractCode nvarchar(50), @SupplierId int, @InStoreBy nvarchar(20), @Description nvarchar(254), @CreateBy nvarchar(20), @UpdateBy nvarchar(20), @SubcontractInStoreFormId nvarchar(50) output, @Rs int output";

        public SubcontractInStoreFormTests(StandInFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Builds a form result table with the full eighteen-column list, and each row passed in
        /// lists its values in this column order.
        /// </summary>
        private static DataTable Forms(params object[][] rows)
        {
            return Data.Table("SubcontractInStoreFormId,SubcontractOutFormId,SubcontractInStorePlanId,HouseCode,ContractCode,SupplierId,SupplierName,InStoreBy,InStoreTime,Status,InStoreQuantity,InStoreBroken,TotalSubcontractPrice,Description,CreateBy,CreateTime,UpdateBy,UpdateTime", rows);
        }

        [Fact]
        public void CreateSendsTheFormAndTheLookupsMapTheFormsAndSumTheReceivedUnits()
        {
            DateTime inStore = new DateTime(2026, 12, 7, 14, 0, 0);
            // Status 4, quantity 8 and broken 2 are the values the mapping checks below turn into
            // InStoreDetailConfirmed and a total of 10.
            object[] row = Data.Row("IS001", "SO001", "IP001", "0101", "HT01", 12, "织造厂", "keeper", inStore, 4, 8, 2, 15m, "备注", "maker", null, "upd", null);
            Server.Procedure("ProcSubcontractInStoreFormInsert", CreateParameters, call => new Answer { Outputs = { ["@SubcontractInStoreFormId"] = "IS001", ["@Rs"] = 1 } });
            Server.Query("WHERE sisf.SubcontractOutFormId=@OutFormId AND sisf.SubcontractInStorePlanId=@InStorePlanId", call => Answer.Rows(Forms(row)));
            Server.Query("WHERE sisf.SubcontractInStorePlanId=@InStorePlanId", call => Answer.Rows(Forms(row)));
            Server.Query("SELECT SUM(sisd.Quantity+sisd.Broken)", call => Answer.Scalar(15));
            // The second row leaves InStoreTime, Status and the quantities null so the mapping's
            // defaults can be checked.
            Server.Query("ORDER BY sisf.CreateTime", call => Answer.Rows(Forms(row, Data.Row("IS002", "SO001", "IP001", "0101", "HT01", 12, "织造厂", null, null, null, null, null, null, null, "maker", null, "upd", null))));

            SubcontractInStoreForm dal = new SubcontractInStoreForm();
            // WarehouseId and ContractId travel as @HouseCode and @ContractCode, as the request
            // check below confirms.
            string id = dal.Create(new SubcontractInStoreFormDTO { SubcontractOutFormId = "SO001", SubcontractInStorePlanId = "IP001", WarehouseId = "0101", ContractId = "HT01", SupplierId = 12, InStoreBy = "keeper", Description = "备注", CreateBy = "maker", UpdateBy = "upd" });
            SubcontractInStoreFormDTO form = dal.GetByInStorePlanIdAndOutFormId("IP001", "SO001").Single();
            Assert.Single(dal.GetByInStorePlanId("IP001"));
            int received = dal.GetInStoreAmountByOutFormIdAndOutProductId("SO001", "P01");
            SubcontractInStoreFormDTO[] all = dal.GetAllInStoreForm().ToArray();

            Assert.Equal("IS001", id);
            // Request 0 is Create, 1 the out-form-and-plan lookup, 2 the plan lookup and 3 the
            // received sum.
            Assert.Equal(new object[] { "SO001", "IP001", "0101", "HT01", 12, "keeper", "备注", "maker", "upd" },
                new[] { "@SubcontractOutFormId", "@SubcontractInStorePlanId", "@HouseCode", "@ContractCode", "@SupplierId", "@InStoreBy", "@Description", "@CreateBy", "@UpdateBy" }.Select(n => Server.Requests[0][n]));
            Assert.Equal(new object[] { "SO001", "IP001", "IP001", "SO001", "P01" },
                new[] { Server.Requests[1]["@OutFormId"], Server.Requests[1]["@InStorePlanId"], Server.Requests[2]["@InStorePlanId"], Server.Requests[3]["@OutFormId"], Server.Requests[3]["@OutProductCode"] });
            // TotalAmount is derived rather than read: InStoreQuantity 8 plus InStoreBroken 2
            // gives 10.
            Assert.Equal(new object[] { "IS001", "SO001", "IP001", "0101", "HT01", 12, "织造厂", "keeper", inStore, "InStoreDetailConfirmed", 8, 2, 10, 15m },
                new object[] { form.Id, form.SubcontractOutFormId, form.SubcontractInStorePlanId, form.WarehouseId, form.ContractId, form.SupplierId, form.SupplierName, form.InStoreBy, form.InStoreTime, form.Status, form.InStoreQuantity, form.InStoreBroken, form.TotalAmount, form.TotalSubcontractPrice });
            Assert.Equal(15, received);
            // Null columns map to a null status, a total of 0 and DateTime.MinValue for the
            // receipt time.
            Assert.Equal(new object[] { "IS002", null, 0, DateTime.MinValue }, new object[] { all[1].Id, all[1].Status, all[1].TotalAmount, all[1].InStoreTime });
        }

        [Fact]
        public void CreateThrowsForAMissingOutFormOrPlanAndNoReceiptSumsToZero()
        {
            // The procedure answer reads rs each time a call runs, so reassigning it between calls
            // picks the failure code the next Create sees.
            int rs = -1;
            Server.Procedure("ProcSubcontractInStoreFormInsert", CreateParameters, call => new Answer { Outputs = { ["@Rs"] = rs } });
            Server.Query("SELECT SUM(sisd.Quantity+sisd.Broken)", call => Answer.Scalar(DBNull.Value));
            SubcontractInStoreFormDTO dto = new SubcontractInStoreFormDTO { SubcontractOutFormId = "SO009", SubcontractInStorePlanId = "IP009" };

            // Code -1 gives the missing out form message, which names SO009.
            Assert.Equal("委托加工出库单号SO009不存在", Assert.Throws<Exception>(() => new SubcontractInStoreForm().Create(dto)).Message);
            rs = -2;
            // Code -2 gives the missing plan message, which names IP009.
            Assert.Equal("委托加工入库计划单号IP009不存在", Assert.Throws<Exception>(() => new SubcontractInStoreForm().Create(dto)).Message);
            rs = 0;
            // Code 0 gives a generic failure message that ends with the code in parentheses.
            Assert.Equal("委托加工入库单创建失败:原因不明(0)", Assert.Throws<Exception>(() => new SubcontractInStoreForm().Create(dto)).Message);
            // The sum query answers DBNull, which the method turns into 0.
            Assert.Equal(0, new SubcontractInStoreForm().GetInStoreAmountByOutFormIdAndOutProductId("SO009", "P01"));
        }
    }
}
