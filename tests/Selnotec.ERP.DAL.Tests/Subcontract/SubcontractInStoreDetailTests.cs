/*
 * Exercises the in-store detail data access class. A batch in-store goes through one procedure and
 * a single-row insert through another. Four lookups each filter by a different key, and two reads
 * aggregate over the detail table. Details and Detail build the row and DTO that every test
 * shares, so editing them shifts several assertions at once. The last test runs form and detail
 * inserts inside units of work. It compares the transaction id and outcome recorded on each
 * request to show that a completed unit commits every call and an uncompleted one rolls back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.ERP.DAL.Subcontract;
using Selnotec.Services;
using Selnotec.Services.Logistics.Subcontract.DTO;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Subcontract
{
    public class SubcontractInStoreDetailTests : StandInTest
    {
        /// <summary>
        /// Declares the single-detail insert procedure. The new detail id comes back through an
        /// output beside the result code, and the transaction test also uses this declaration.
        /// </summary>
        internal const string CreateParameters = "@SubcontractInStoreFormId nvarchar(20), @OutProductCode nvarchar(20), @ProductCode nvarchar(20), @Quantity int, @Broken int, @LocationID int, @ColorType nvarchar(50), @Price decimal(18,2), @CreateBy nvarchar(20), @UpdateBy nvarchar(20), @SubcontractInStoreDetailId bigint output, @Rs int output";
        /// <summary>
        /// The batch procedure takes house code, location number, amount, total amount, quality
        /// flag and plan id, which the single insert lacks. It returns only a result code.
        /// </summary>
        private const string MultiParameters = "@subcontractInStoreFormId nvarchar(20), @productCode nvarchar(20), @outProductCode nvarchar(20), @houseCode nvarchar(20), @locationNo nvarchar(50), @colorType nvarchar(20), @amount int, @totalAmount int, @isQuality bit, @price decimal(18,2), @oper nvarchar(50), @subcontractInStorePlanId nvarchar(20), @Rs int output";

        public SubcontractInStoreDetailTests(StandInFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// This one joined row answers every lookup query. Its LocationID 5 is expected back as the
        /// string "5", and its long id as "901".
        /// </summary>
        private static DataTable Details()
        {
            return Data.Table("SubcontractInStoreDetailId,SubcontractInStoreFormId,SubcontractInStorePlanId,OutProductCode,ProductCode,ProductName,ContractCode,LocationID,Quantity,Broken,RejectQuantity,RejectBroken,ColorType,SingleSubcontractPrice,CreateBy,CreateTime,UpdateBy,UpdateTime,Size,Unit,HouseCode,QualityPos",
                Data.Row(901L, "IS001", "IP001", "P01", "P02", "成衣", "HT01", 5, 8, 2, 1, 0, "红", 1.5m, "maker", new DateTime(2026, 12, 5, 8, 0, 0), "upd", new DateTime(2026, 12, 6), "L", "件", "0101", "A-01"));
        }

        /// <summary>
        /// Every call shares this DTO. LocationId is a string: it reaches the batch procedure
        /// unchanged as "5" but the single insert as the int 5.
        /// </summary>
        private static SubcontractInStoreDetailDTO Detail()
        {
            return new SubcontractInStoreDetailDTO
            {
                SubcontractInFormId = "IS001", SubcontractInStorePlanId = "IP001", OutProductId = "P01", ProductId = "P02", LocationId = "5",
                ColorType = "红", Quantity = 8, Broken = 2, IsQuanlity = true, SingleSubcontractPrice = 1.5m, CreateBy = "maker", UpdateBy = "upd",
            };
        }

        [Fact]
        public void DetailsAreStoredCreatedAndReadByFormPlanOutProductAndProductWithTheStockTotals()
        {
            Server.Procedure("ProcSubContractInStoreDetailMultiInStore", MultiParameters, call => new Answer { Outputs = { ["@Rs"] = 1 } });
            Server.Procedure("ProcSubcontractInStoreDetailInsert", CreateParameters, call => new Answer { Outputs = { ["@SubcontractInStoreDetailId"] = 901L, ["@Rs"] = 1 } });
            Server.Query("WHERE sisf.SubcontractInStoreFormId=@SubcontractInStoreFormId", call => Answer.Rows(Details()));
            Server.Query("WHERE sisf.SubcontractInStorePlanId=@SubcontractInStorePlanId", call => Answer.Rows(Details()));
            // The out-form lookup is matched on its out product fragment, but its request is
            // checked for both @SubcontractOutFormId and @OutProductCode.
            Server.Query("sisd.outproductcode=@OutProductCode", call => Answer.Rows(Details()));
            Server.Query("WHERE sisd.ProductCode=@ProductCode AND sisp.Status='4'", call => Answer.Rows(Details()));
            // Each row pairs a product code with its stock total. GetAllProductAmount turns the
            // rows into a dictionary keyed by ProductCode.
            Server.Query("sum(Quantity+Broken-RejectQuantity-RejectBroken)", call => Answer.Rows(Data.Table("ProductCode,Total", Data.Row("P02", 11), Data.Row("P03", 4))));
            Server.Query("SELECT DISTINCT productcode FROM SubcontractInStoreDetail", call => Answer.Rows(Data.Table("productcode", Data.Row("P02"), Data.Row("P03"))));

            SubcontractInStoreDetail dal = new SubcontractInStoreDetail();
            // The house code, operator and total amount are extra arguments that land in
            // @houseCode, @oper and @totalAmount. The operator sent is "keeper", not the DTO's
            // CreateBy.
            Assert.True(dal.MultiInStroe(Detail(), "0101", "keeper", 10));
            Assert.Equal(901L, dal.Create(Detail()));
            SubcontractInStoreDetailDTO byForm = dal.GetByInStoreFormId("IS001").Single();
            // The plan id asked for is IP002, while the returned row says IP001. The test expects
            // IP002 on the result, so this lookup takes the plan id from its argument.
            SubcontractInStoreDetailDTO byPlan = dal.GetByInStorePlanId("IP002").Single();
            Assert.Single(dal.GetByOutFormIdAndOutProductId("SO001", "P01"));
            Assert.Single(dal.GetByProductId("P02"));
            Dictionary<string, int> amounts = dal.GetAllProductAmount();
            IList<string> codes = dal.GetAllProductCodes();

            // Requests are recorded in call order. Indexes 0 to 5 are therefore MultiInStroe,
            // Create and the four lookups, in the order they were called.
            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(new object[] { "IS001", "P02", "P01", "0101", "5", "红", 8, 10, true, 1.5m, "keeper", "IP001" },
                new[] { "@subcontractInStoreFormId", "@productCode", "@outProductCode", "@houseCode", "@locationNo", "@colorType", "@amount", "@totalAmount", "@isQuality", "@price", "@oper", "@subcontractInStorePlanId" }.Select(n => requests[0][n]));
            Assert.Equal(new object[] { "IS001", "P01", "P02", 8, 2, 5, "红", 1.5m, "maker", "upd" },
                new[] { "@SubcontractInStoreFormId", "@OutProductCode", "@ProductCode", "@Quantity", "@Broken", "@LocationID", "@ColorType", "@Price", "@CreateBy", "@UpdateBy" }.Select(n => requests[1][n]));
            Assert.Equal(new object[] { "IS001", "IP002", "SO001", "P01", "P02" },
                new[] { requests[2]["@SubcontractInStoreFormId"], requests[3]["@SubcontractInStorePlanId"], requests[4]["@SubcontractOutFormId"], requests[4]["@OutProductCode"], requests[5]["@ProductCode"] });
            // The row's CreateBy, UpdateBy, HouseCode and QualityPos are not checked here.
            // ContractCode maps to ContractId.
            Assert.Equal(new object[] { "901", "IS001", "IP001", "P01", "P02", "成衣", "HT01", "5", 8, 2, 1, 0, "红", 1.5m, new DateTime(2026, 12, 5, 8, 0, 0), new DateTime(2026, 12, 6), "L", "件" },
                new object[] { byForm.Id, byForm.SubcontractInFormId, byForm.SubcontractInStorePlanId, byForm.OutProductId, byForm.ProductId, byForm.ProductName, byForm.ContractId, byForm.LocationId, byForm.Quantity, byForm.Broken, byForm.RejectQuantity, byForm.RejectBroken, byForm.ColorType, byForm.SingleSubcontractPrice, byForm.CreateTime, byForm.UpdateTime, byForm.Size, byForm.Unit });
            Assert.Equal("IP002", byPlan.SubcontractInStorePlanId);
            // Dictionary equality compares keys and values, so both P02 → 11 and P03 → 4 must be
            // present.
            Assert.Equal(new Dictionary<string, int> { ["P02"] = 11, ["P03"] = 4 }, amounts);
            Assert.Equal(new[] { "P02", "P03" }, codes);
        }

        [Fact]
        public void FailureCodesOfMultiInStoreAndCreateThrowTheirReasons()
        {
            // The codes -2 and -3 each select their own reason text. Both messages start with the
            // form id IS001 taken from the DTO.
            Server.Procedure("ProcSubContractInStoreDetailMultiInStore", MultiParameters, call => new Answer { Outputs = { ["@Rs"] = -2 } });
            Server.Procedure("ProcSubcontractInStoreDetailInsert", CreateParameters, call => new Answer { Outputs = { ["@Rs"] = -3 } });

            Assert.Equal("入库单明细IS001添加失败\r\n原因：货位号不存在", Assert.Throws<Exception>(() => new SubcontractInStoreDetail().MultiInStroe(Detail(), "0101", "k", 10)).Message);
            Assert.Equal("入库明细IS001添加失败\r\n原因：更新入库单总商品数量和总加工费失败", Assert.Throws<Exception>(() => new SubcontractInStoreDetail().Create(Detail())).Message);
        }

        [Fact]
        public void AFormAndItsDetailsInOneUnitOfWorkAreCommittedTogetherOrRolledBackTogether()
        {
            // The answer lambda captures this variable, so changing it later changes what every
            // following detail insert returns.
            int detailRs = 1;
            Server.Procedure("ProcSubcontractInStoreFormInsert", SubcontractInStoreFormTests.CreateParameters, call => new Answer { Outputs = { ["@SubcontractInStoreFormId"] = "IS001", ["@Rs"] = 1 } });
            Server.Procedure("ProcSubcontractInStoreDetailInsert", CreateParameters, call => new Answer { Outputs = { ["@SubcontractInStoreDetailId"] = 901L, ["@Rs"] = detailRs } });
            // The data access calls below take no transaction argument, yet their requests are
            // expected to share the unit's transaction.
            IUnitOfWorkFactory factory = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory");

            using (IUnitOfWork uow = factory.GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                new SubcontractInStoreForm().Create(new SubcontractInStoreFormDTO { SupplierId = 12 });
                new SubcontractInStoreDetail().Create(Detail());
                new SubcontractInStoreDetail().Create(Detail());
                // Completing before disposal marks the unit to commit. The three requests it
                // holds, one form insert and two detail inserts, all end as Committed.
                uow.Complete();
            }
            // From here on the detail insert fails, which makes Create throw.
            detailRs = -2;
            using (IUnitOfWork uow = factory.GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                new SubcontractInStoreForm().Create(new SubcontractInStoreFormDTO { SupplierId = 12 });
                // The unit is disposed without Complete after the failing insert, so its form
                // insert and detail insert both roll back.
                Assert.Throws<Exception>(() => new SubcontractInStoreDetail().Create(Detail()));
            }

            // The first three requests belong to the committed unit and the remaining two to the
            // rolled-back one.
            Request[] committed = Server.Requests.Take(3).ToArray(), rolledBack = Server.Requests.Skip(3).ToArray();
            Assert.Single(committed.Select(r => r.TransactionId).Distinct());
            Assert.All(committed, r => Assert.Equal(TransactionOutcome.Committed, r.Outcome));
            Assert.Equal(2, rolledBack.Length);
            Assert.Single(rolledBack.Select(r => r.TransactionId).Distinct());
            Assert.All(rolledBack, r => Assert.Equal(TransactionOutcome.RolledBack, r.Outcome));
        }
    }
}
