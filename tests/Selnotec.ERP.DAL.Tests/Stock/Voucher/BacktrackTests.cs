/*
 * Covers a Backtrack voucher's life: numbering, adding, editing, confirming, store audit,
 * cancelling and contract updates. It also covers the list and contract lookups and the out-stock
 * search and export. Each test scripts the procedures and queries it needs, calls the methods in a
 * fixed order and then reads Server.Requests by index. Several asserts pin exact SQL text,
 * including doubled spaces, so any change to how the methods join their filters must keep that
 * spacing or update the expected strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.ApplicationBlocks.Data;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Stock.Voucher
{
    using Selnotec.ERP.DAL.Stock.Voucher;

    public class BacktrackTests : StandInTest
    {
        /// <summary>
        /// Declarations shared by several procedures. Insert starts with the output code, so the
        /// tests skip it when comparing inputs.
        /// </summary>
        private const string Code = "@BacktrackCode varchar(20)";
        private const string Insert = "@BacktrackCode varchar(20) output, @HouseCode varchar(20), @SupplierID int, @Remark nvarchar(200), @Maker varchar(20), @ContractCode varchar(20), @Status int, @FactoryID varchar(20), @ContractCodeFanku varchar(20), @SupplierIDFanku varchar(20)";

        public BacktrackTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void AVoucherIsNumberedAddedEditedConfirmedAndCancelled()
        {
            // CrtBacktrackCode calls the numbering procedure with "FC", the house code and length
            // 4, and returns its @code output.
            Server.Procedure("ProcNoGenerateGet2", "@NoType varchar(10), @HouseCode varchar(20), @length int, @code varchar(20) output", c => new Answer { Outputs = { ["@code"] = "FC0001" } });
            // The nine-argument Add calls Ex1, and the eleven-argument overload calls Ex2, which
            // adds a supplier name and a type. Each returns its @BacktrackCode output: FC0001 and
            // FC0002 here.
            Server.Procedure("ProcBacktrackInsertEx1", Insert, c => new Answer { Outputs = { ["@BacktrackCode"] = "FC0001" } });
            Server.Procedure("ProcBacktrackInsertEx2", Insert + ", @SupplierFankuName nvarchar(50), @BacktrackType varchar(10)", c => new Answer { Outputs = { ["@BacktrackCode"] = "FC0002" } });
            Server.Procedure("ProcBacktrackUpdate", Code + ", @Remark nvarchar(200), @ByPeople varchar(20)", c => Answer.Affected(1));
            Server.Procedure("ProcBacktrackPass", Code + ", @Manager varchar(20)", c => Answer.Affected(1));
            Server.Procedure("ProcBacktrackStoreCofirm", Code + ", @HouseAdmin varchar(20), @Result int output", c => new Answer { Outputs = { ["@Result"] = 1 } });
            Server.Procedure("ProcBacktrackCancel", Code, c => Answer.Affected(1));
            // UpdateContractCode returns the procedure's return status, 3 here, rather than a row
            // count.
            Server.Procedure("ProcbacktrackUpdateContractCode", Code + ", @ContractCode varchar(20)", c => new Answer { ReturnStatus = 3 });
            // The return status is 1 only for supplier 7, and IsRequireRatify with supplier 7 is
            // expected to be true.
            Server.Procedure("ProcBacktrackCompareToArrearage", "@SupplierID int, @ReturnSum decimal(18,2)", c => new Answer { ReturnStatus = (int)c["@SupplierID"] == 7 ? 1 : 0 });
            Server.Query("select 0 from Backtrack where BacktrackCode=@BacktrackCode and status=2", c => Answer.Scalar(1));
            Server.Query("SELECT b.* ,s.SupplierName,f.FactoryName,f.BackAddress", c => Answer.Rows(Data.Table("BacktrackCode,SupplierName", Data.Row("FC0001", "甲厂"))));

            var backtrack = new Backtrack();
            Assert.Equal("FC0001", backtrack.CrtBacktrackCode("SZ"));
            Assert.Equal("FC0001", backtrack.Add("SZ", 7, "退厂", "maker", "HT1", 0, "F1", "HTK1", "S9"));
            Assert.Equal("FC0002", backtrack.Add("SZ", 7, "退厂", "maker", "HT1", 0, "F1", "HTK1", "S9", "乙厂", "1"));
            backtrack.Edit("FC0001", "改备注", "byPeople");
            // Confirm calls ProcBacktrackPass with @Manager. Auditing calls
            // ProcBacktrackStoreCofirm with @HouseAdmin and returns its @Result.
            backtrack.Confirm("FC0001", "manager");
            Assert.Equal(1, backtrack.Auditing("FC0001", "admin"));
            backtrack.Cancel("FC0002");
            Assert.Equal(3, backtrack.UpdateContractCode("FC0001", "HT2"));
            Assert.True(backtrack.IsRequireRatify(7, 99.5m));
            Assert.False(backtrack.IsRequireRatifyFanKu(8, 10m));
            Assert.True(backtrack.ExistsOutStock("FC0001"));
            // View returns an open reader, which the using block disposes.
            using (IDataReader reader = backtrack.View("FC0001"))
            {
                Assert.True(reader.Read());
                Assert.Equal("甲厂", reader["SupplierName"]);
            }

            // Request order: 0 numbering, 1 and 2 the two adds, 3 edit, 4 confirm, 5 audit, 6
            // cancel, 7 contract update, 8 and 9 the two ratify checks, 10 the out-stock check, 11
            // View.
            Request[] r = Server.Requests.ToArray();
            Assert.Equal(new object[] { "FC", "SZ", 4 }, r[0].Parameters.Take(3).Select(p => p.Value));
            // Skip(1) drops the leading @BacktrackCode output; the nine inputs follow in argument
            // order.
            Assert.Equal(new object[] { "SZ", 7, "退厂", "maker", "HT1", 0, "F1", "HTK1", "S9" }, r[1].Parameters.Skip(1).Select(p => p.Value));
            // Ex2's two extra values come after the output and the nine shared inputs.
            Assert.Equal(new object[] { "乙厂", "1" }, r[2].Parameters.Skip(10).Select(p => p.Value));
            Assert.Equal(new object[] { "FC0001", "改备注", "byPeople" }, r[3].Parameters.Select(p => p.Value));
            Assert.Equal("manager", r[4]["@Manager"]);
            Assert.Equal("admin", r[5]["@HouseAdmin"]);
            Assert.Equal("FC0002", r[6]["@BacktrackCode"]);
            Assert.Equal("HT2", r[7]["@ContractCode"]);
            Assert.Equal(99.5m, r[8]["@ReturnSum"]);
            Assert.Equal("FC0001", r[11]["@BacktrackCode"]);
        }

        [Fact]
        public void ListsAndContractLookupsUseTheirQueries()
        {
            DataTable rows = Data.Table("BacktrackCode", Data.Row("FC0001"));
            // Every list query gets the same one-row table, so the real checks are the asserts on
            // SQL text.
            Server.Query("FROM Backtrack b,Supplier s WHERE b.SupplierID=s.SupplierID and b.Status=", c => Answer.Rows(rows));
            Server.Query("LEFT JOIN Backtrack_Syn bs", c => Answer.Rows(rows));
            Server.Query("select b.*,s.SupplierName,f.FactoryName from Backtrack b", c => Answer.Rows(rows));
            Server.Query("select b.*,SupplierName from Backtrack b ,Supplier s", c => Answer.Rows(rows));
            Server.Query("SELECT bt.* FROM Backtrack bt JOIN CONTRACT cc", c => Answer.Rows(rows));
            Server.Query("from Contract_Purchase_Project", c => Data.One("UnitPrice", 12.5m));
            // A rate is answered only for HT1; any other contract gets an empty table.
            Server.Query("select InTaxRate from contract", c => (string)c["@ContractCode"] == "HT1" ? Data.One("InTaxRate", 0.17m) : Answer.Rows(Data.Table("InTaxRate")));
            Server.Procedure("ProcProductCodeGetByContractCode", "@ContractCode varchar(20)", c => Data.One("ClothesCode", "P1"));
            Server.Procedure("ProcUnitPriceGetByContractCodeClothesCode", "@ContractCode varchar(20), @ClothesCode varchar(20)", c => Data.One("UnitPrice", 9.9m));

            var backtrack = new Backtrack();
            // The status is inlined and the employee filter is a subquery bound with @EmployeeNo.
            // The house codes are inlined as a quoted list.
            Assert.Single(backtrack.ListByStatus(1, "E01", new List<string> { "SZ", "BJ" }).Rows);
            // With no employee and an empty house list, both filters drop out and only the status
            // remains before ORDER BY.
            Assert.Single(backtrack.ListByStatus(0, null, new List<string>()).Rows);
            Assert.Single(backtrack.ListByStatus1(2, "E01").Rows);
            Assert.Single(backtrack.GetConfirmedByStoreHouse1("FC0001", null, "SZ").Rows);
            Assert.Single(backtrack.GetConfirmedByStoreHouse(null, new List<string> { "SZ" }, null).Rows);
            Assert.Single(backtrack.Search(" where cc.ContractCode='HT1'").Tables[0].Rows);
            Assert.Equal("P1", backtrack.GetProductCodeByContractCode("HT1").Tables[0].Rows[0][0]);
            Assert.Equal("P1", backtrack.GetProductCodeByFanKuContractCode("HTK1").Tables[0].Rows[0][0]);
            Assert.Equal(9.9m, backtrack.GetUnitPriceByContractCodeClothesCode("HT1", "P1").Tables[0].Rows[0][0]);
            Assert.Equal(12.5m, backtrack.GetUnitPriceByFankuContractCodeClothesCode("HTK1", "P1").Tables[0].Rows[0][0]);
            // The stored 0.17 comes back as 17, and the fan-ku lookup is expected to give 0.
            Assert.Equal(17m, backtrack.GetInTaxRateByContractCode("HT1"));
            Assert.Equal(0m, backtrack.GetInTaxRateByFanKuContractCode("HTK1"));

            Request[] r = Server.Requests.ToArray();
            Assert.Contains("b.Status=1  and b.SupplierId in (select SupplierId from EmployeeSupplier where EmployeeNo=@EmployeeNo)   and b.HouseCode in ('SZ','BJ') order by", r[0].Text);
            Assert.Equal("E01", r[0]["@EmployeeNo"]);
            Assert.Contains("b.Status=0   order by", r[1].Text);
            Assert.Contains("WHERE b.Status=2  and b.SupplierId in", r[2].Text);
            // The house code and voucher code are bound as parameters here, while the status stays
            // a literal.
            Assert.EndsWith("b.Status=1 and  b.HouseCode=@HouseCode   and BacktrackCode=@BacktrackCode", r[3].Text);
            Assert.EndsWith("b.Status=1 and b.HouseCode in ('SZ')", r[4].Text);
            Assert.EndsWith("cc.ContractCode where cc.ContractCode='HT1'", r[5].Text);
            Assert.Equal("HTK1", r[7]["@ContractCode"]);
            // r[7] is the fan-ku product-code lookup bound with HTK1. r[9] is the fan-ku
            // unit-price query, which binds the product as @ProductCode and the contract as
            // @ContractCode.
            Assert.Equal(new object[] { "P1", "HTK1" }, new[] { r[9]["@ProductCode"], r[9]["@ContractCode"] });
            // GetCachedParameterSet returns a set only after parameters for that procedure were
            // cached under that connection string. This shows the lookup went through SqlHelper on
            // DBConn.ObtaTroConnString.
            Assert.NotNull(SqlHelperParameterCache.GetCachedParameterSet(DBConn.ObtaTroConnString, "ProcProductCodeGetByContractCode"));
        }

        [Fact]
        public void OutStockSearchAndExportFilterByTheGivenCriteria()
        {
            // Answers one Amount/Sum row to every search call, so after all three calls the out
            // values still hold 6 and 120.5.
            Server.Query("from Backtrack b,BacktrackDetail d where b.BacktrackCode=d.BacktrackCode", c => Answer.Rows(Data.Table("Amount,Sum", Data.Row(6, 120.5m))));
            Server.Query("StatusName from Backtrack b LEFT OUTER JOIN Factory f", c => Data.One("BacktrackCode", "FC0001"));
            Server.Query("from Backtrack b,BacktrackDetail d ,Supplier s", c => Data.One("返厂单号", "FC0001"));

            var backtrack = new Backtrack();
            DateTime begin = new DateTime(2026, 12, 1), end = new DateTime(2026, 12, 31);
            // Each SearchOutStock call sends two requests, so the three calls fill r[0] to r[5]
            // and ExportDetail is r[6].
            DataSet found = backtrack.SearchOutStock(null, "SZ", "maker", 0, "E01", begin, end, 1, 1, "HT1", out int amount, out decimal sum);
            backtrack.SearchOutStock(null, null, null, 7, "E01", begin, end, -1, 3, null, out amount, out sum);
            backtrack.SearchOutStock("FC0001", "SZ", "maker", 7, "E01", begin, end, 1, 2, "HT1", out amount, out sum);
            Assert.Single(backtrack.ExportDetail("FC0001", null, null, 0, null, begin, end, -1, null).Rows);

            Assert.Equal("FC0001", found.Tables[0].Rows[0]["BacktrackCode"]);
            Assert.Equal(6, amount);
            Assert.Equal(120.5m, sum);
            Request[] r = Server.Requests.ToArray();
            // First call: status 2, house and maker bound, the employee subquery, paystate=1, and
            // the audit-time bound written as a quoted literal.
            Assert.Contains(" and b.Status = 2  and b.houseCode=@HouseCode and Maker=@Maker and b.SupplierID in (select SupplierId from EmployeeSupplier where EmployeeNo=@EmployeeNo) and paystate=1  and  b.AuditTime>='", r[0].Text);
            Assert.EndsWith(" and b.ContractCode=@ContractCode", r[1].Text);
            // The paired request binds only the non-null filters, in the order house, maker,
            // employee, contract.
            Assert.Equal(new object[] { "SZ", "maker", "E01", "HT1" }, r[1].Parameters.Select(p => p.Value));
            // Second call: supplier 7 is inlined, and with house, maker and contract null no
            // parameter is bound, not even for the employee passed.
            Assert.Contains("and  b.status=-1  and b.SupplierID=7  and  b.AuditTime>=", r[3].Text);
            Assert.Empty(r[3].Parameters);
            // Third call: a voucher code narrows the search to that code. The status becomes -2 or
            // -3 and @BacktrackCode is the only parameter, even though house, maker and contract
            // were passed.
            Assert.EndsWith("and ((b.Status = -2) or (b.Status = -3))  and b.BacktrackCode=@BacktrackCode", r[5].Text);
            Assert.Equal("FC0001", r[5].Parameters.Single().Value);
            // ExportDetail appends the same voucher-code filter as a bound parameter.
            Assert.EndsWith("and b.BacktrackCode=@BacktrackCode", r[6].Text);
        }
    }
}
