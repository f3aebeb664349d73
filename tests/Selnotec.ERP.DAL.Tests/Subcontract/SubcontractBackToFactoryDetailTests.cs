/*
 * These tests drive SubcontractBackToFactoryDetail. Create maps a DTO onto the insert procedure's
 * parameters and returns the new id, and a nonzero failure code makes it throw with a reason. The
 * form's details are read with a query and mapped back into DTOs, which turns nulls into defaults
 * and computes the total price.
 */
using System;
using System.Linq;
using Selnotec.ERP.DAL.Subcontract;
using Selnotec.Services.Logistics.Subcontract.DTO;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Subcontract
{
    public class SubcontractBackToFactoryDetailTests : StandInTest
    {
        private const string CreateParameters = "@SubcontractBackToFactoryFormId nvarchar(20), @SubcontractInStoreFormId nvarchar(20), @SubcontractInStorePlanId nvarchar(20), @ProductCode nvarchar(20), @Quantity int, @Broken int, @LocationId int, @ColorType nvarchar(50), @Price decimal(18,2), @CreateBy nvarchar(20), @UpdateBy nvarchar(20), @ContractCode nvarchar(20), @SubcontractBackToFactoryDetailId bigint output, @Rs int output";

        public SubcontractBackToFactoryDetailTests(StandInFixture fixture) : base(fixture)
        {
        }

        private static SubcontractBackToFactoryDetailDTO Detail()
        {
            return new SubcontractBackToFactoryDetailDTO
            {
                SubcontractBackToFactoryFormId = "BF001", SubcontractInStoreFormId = "IS001", SubcontractInStorePlanId = "IP001", ProductId = "P01",
                Quantity = 10, Broken = 2, LocationId = "5", ColorType = "红", SingleSubcontractPrice = 2.5m, CreateBy = "maker", UpdateBy = "upd", ContractId = "HT01",
            };
        }

        [Fact]
        public void CreateSendsTheDetailAndReturnsItsIdAndTheFormsDetailsAreMapped()
        {
            // The new id 77 arrives through the output and is returned by Create.
            Server.Procedure("ProcSubcontractBackToFactoryDetail", CreateParameters, call => new Answer { Outputs = { ["@SubcontractBackToFactoryDetailId"] = 77L, ["@Rs"] = 1 } });
            // The second row leaves ProductName, Quantity, CreateTime and Unit null to exercise
            // the defaults.
            Server.Query("WHERE sbtff.SubcontractBackToFactoryFormId=@FormId", call => Answer.Rows(Data.Table(
                "SubcontractBackToFactoryDetailId,SubcontractBackToFactoryFormId,SubcontractInStoreFormId,SubcontractInStorePlanId,ContractCode,ProductCode,ProductName,Quantity,Broken,LocationId,ColorType,SingleSubcontractPrice,CreateBy,CreateTime,UpdateBy,UpdateTime,Size,Unit",
                Data.Row(77L, "BF001", "IS001", "IP001", "HT01", "P01", "衬衫", 10, 2, 5, "红", 2.5m, "maker", new DateTime(2026, 12, 3), "upd", null, "L", "件"),
                Data.Row(78L, "BF001", "IS001", "IP001", "HT01", "P02", null, null, 3, 6, "蓝", 1m, "maker", null, "upd", null, "M", null))));

            SubcontractBackToFactoryDetail dal = new SubcontractBackToFactoryDetail();
            Assert.Equal(77L, dal.Create(Detail()));
            SubcontractBackToFactoryDetailDTO[] details = dal.GetBybackToFactoryFormId("BF001").ToArray();

            Request create = Server.Requests[0];
            Assert.Equal(new object[] { "BF001", "IS001", "IP001", "P01", 10, 2, 5, "红", 2.5m, "maker", "upd", "HT01" },
                new[] { "@SubcontractBackToFactoryFormId", "@SubcontractInStoreFormId", "@SubcontractInStorePlanId", "@ProductCode", "@Quantity", "@Broken", "@LocationId", "@ColorType", "@Price", "@CreateBy", "@UpdateBy", "@ContractCode" }.Select(n => create[n]));
            Assert.Equal("BF001", Server.Requests[1]["@FormId"]);
            // The id and location become text. TotalSubcontractPrice is (Quantity + Broken) ×
            // SingleSubcontractPrice, so (10 + 2) × 2.5 = 30.
            Assert.Equal(new object[] { "77", "P01", "衬衫", 10, 2, "5", 30m, new DateTime(2026, 12, 3), "L", "件" },
                new object[] { details[0].Id, details[0].ProductId, details[0].ProductName, details[0].Quantity, details[0].Broken, details[0].LocationId, details[0].TotalSubcontractPrice, details[0].CreateTime, details[0].Size, details[0].Unit });
            // A null quantity counts as 0, so the total is (0 + 3) × 1 = 3. Null text becomes ""
            // and a null time becomes DateTime.MinValue.
            Assert.Equal(new object[] { "", 0, 3, 3m, DateTime.MinValue, "" },
                new object[] { details[1].ProductName, details[1].Quantity, details[1].Broken, details[1].TotalSubcontractPrice, details[1].CreateTime, details[1].Unit });
        }

        [Fact]
        public void EachFailureCodeOfCreateThrowsItsReasonNamingTheForm()
        {
            // The answer lambda captures rs, so each assignment below changes what the next Create
            // receives.
            int rs = 0;
            Server.Procedure("ProcSubcontractBackToFactoryDetail", CreateParameters, call => new Answer { Outputs = { ["@Rs"] = rs } });

            rs = -3;
            // The message for -3 omits the form id, while -5 and any other code such as -9 name
            // BF001. The two message lines are joined by \r\n.
            Assert.Equal("返厂单明细添加失败\r\n原因：可订量不足", Assert.Throws<Exception>(() => new SubcontractBackToFactoryDetail().Create(Detail())).Message);
            rs = -5;
            Assert.Equal("返厂单明细BF001添加失败\r\n原因：插入返厂单明细失败", Assert.Throws<Exception>(() => new SubcontractBackToFactoryDetail().Create(Detail())).Message);
            rs = -9;
            Assert.Equal("返厂单明细BF001添加失败\r\n原因：未知", Assert.Throws<Exception>(() => new SubcontractBackToFactoryDetail().Create(Detail())).Message);
        }
    }
}
