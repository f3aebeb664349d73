/*
 * Tests the factory data access class against scripted procedures and queries. It covers factory
 * insert, update and logical delete, the supplier-factory link operations, and searches that build
 * their where-clause from whichever criteria are not blank. The first test calls each method once
 * and then finds requests by their text, so call order does not matter there. The other tests
 * cover a missing row, a non-success insert result, blank criteria, and a row with a null
 * CreateTime in the list search.
 */
using System;
using System.Linq;
using SqlServerStandIn;
using Selnotec.ERP.DAL.Supplier;
using Xunit;
using static Selnotec.ERP.DAL.Tests.PO.PurchasingKit;

namespace Selnotec.ERP.DAL.Tests.Supplier
{
    public class FactoryDalTests : StandInTest
    {
        public FactoryDalTests(StandInFixture fixture) : base(fixture) { }

        private const string FactoryColumns = "FactoryID,FactoryName,BackAddress,LinkMan,Phone,CreateTime,UpdateTime,Status";
        /// <summary>
        /// Status is an output parameter; this test answers it with 1, the value both status checks
        /// expect.
        /// </summary>
        private const string StatusParameters = "@SupplierID int, @FactoryID varchar(50), @Status int output";

        private static readonly DateTime Created = new DateTime(2012, 1, 2);

        [Fact]
        public void ManagesFactoriesAndTheirSupplierLinks()
        {
            // The insert reports through @Result, and the second test answers 2 to show that only
            // 1 counts as success.
            Server.Procedure("ProcFactoryInsert", "@FactoryID varchar(50), @FactoryName nvarchar(100), @BackAddress nvarchar(200), @LinkMan nvarchar(20), @Phone varchar(20), @Result int output",
                new Answer { Outputs = { ["@Result"] = 1 } });
            Server.Procedure("ProcFactoryUpdate", "@FactoryID varchar(50), @FactoryName nvarchar(100), @BackAddress nvarchar(200), @LinkMan nvarchar(20), @Phone varchar(20)", Answer.Affected(1));
            Server.Procedure("ProcFactoryLogicDelete", "@FactoryID varchar(50)", Answer.Affected(1));
            Server.Procedure("ProcSupplierFactoryStatus", StatusParameters, new Answer { Outputs = { ["@Status"] = 1 } });
            Server.Procedure("ProcFactorySupplierLogicDelete", "@SupplierID int, @FactoryID varchar(50)", Answer.Affected(1));
            // UpdateTime is null in this row, and the model exposes it as default(DateTime).
            Server.Query("from Factory where FactoryID=@FactoryID", Rows(FactoryColumns, Data.Row("F1", "一厂", "z4", "z6", "010", Created, null, 0)));
            Server.Query("SELECT * FROM dbo.Factory WHERE FactoryID IN(SELECT FactoryID FROM dbo.Supplier_Factory WHERE SupplierID=@SupplierID)",
                Rows(FactoryColumns, Data.Row("F1", "一厂", "z4", "z6", "010", Created, Created.AddDays(1), 1)));
            Server.Query("insert into Supplier_Factory(SupplierID,FactoryID) values (@SupplierID,@FactoryID)", Answer.Affected(1));
            Server.Query("delete Supplier_Factory where SupplierID=@SupplierID and FactoryID=@FactoryID", Answer.Affected(1));
            Server.Query("update Supplier_Factory set Status = 0 where SupplierID = @SupplierID and FactoryID = @FactoryID", Answer.Affected(1));
            // The row's own Status is 0 but statusUse is 1. GetValidateFactory returns 1, so its
            // Status comes from statusUse.
            Server.Query("SELECT * ,SF.Status statusUse FROM dbo.Factory F", Rows("FactoryID,FactoryName,Status,UpdateTime,statusUse", Data.Row("F1", "一厂", 0, null, 1)));
            Server.Query("SELECT F.FactoryID,F.FactoryName FROM dbo.Factory F ,dbo.Supplier_Factory SF WHERE F.FactoryID =SF.FactoryID AND SF.SupplierID=@SupplierID AND SF.Status=0",
                Rows("FactoryID,FactoryName", Data.Row("F1", "一厂")));
            // FactoryNameMark is computed in SQL, which marks the names of links whose status is
            // 1.
            Server.Query("CASE when (SF.Status=1) then F.FactoryName + '(*)'", Rows("FactoryID,FactoryNameMark", Data.Row("F1", "一厂(*)")));

            var dal = new FactoryDal();
            Assert.True(dal.AddFactory("F1", "一厂", "z4", "z6", "010"));
            dal.UpdateFactory("F1", "一厂", "z5", "z2", "022");
            dal.DeleteFactory("F1");
            var model = dal.GetFactoryModel("F1");
            Assert.Equal("一厂", model.FactoryName);
            Assert.Equal(Created, model.CreateTime);
            Assert.Equal(default(DateTime), model.UpdateTime);
            // GetFactoryBySupplierId returns a DataSet whose first table holds the raw rows.
            Assert.Equal("F1", dal.GetFactoryBySupplierId(7).Tables[0].Rows[0]["FactoryID"]);
            var linked = dal.GetFactoryListBySupplierId(7).Single();
            Assert.Equal(1, linked.Status);
            Assert.Equal(Created.AddDays(1), linked.UpdateTime);
            Assert.Equal(1, dal.SupplierFactoryIsExist(7, "F1"));
            dal.AddSupplierFactory(7, "F1");
            dal.DeleteSupplierFactory(7, "F1");
            dal.DeleteSupplierFactoryRelation(7, "F1");
            Assert.Equal(1, dal.GetSupplierFactoryStatus(7, "F1"));
            dal.UpdateSupplierFactory(7, "F1");
            Assert.Equal(1, dal.GetValidateFactory(7).Single().Status);
            Assert.Equal("一厂", dal.GetValidateFactoryDataSet(7).Tables[0].Rows[0]["FactoryName"]);
            Assert.Equal("一厂(*)", dal.GetValidateFactoryDataSetEx(7).Tables[0].Rows[0]["FactoryNameMark"]);

            var r = Server.Requests;
            // Requests are found by procedure name with Single, so each procedure must be called
            // exactly once in this test.
            var insert = r.Single(q => q.Text == "ProcFactoryInsert");
            Assert.Equal("F1", insert["@FactoryID"]);
            Assert.Equal("010", insert["@Phone"]);
            var update = r.Single(q => q.Text == "ProcFactoryUpdate");
            Assert.Equal("z5", update["@BackAddress"]);
            Assert.Equal("022", update["@Phone"]);
            Assert.Equal("F1", r.Single(q => q.Text == "ProcFactoryLogicDelete")["@FactoryID"]);
            Assert.Equal("F1", r.Single(q => q.Text == "ProcFactorySupplierLogicDelete")["@FactoryID"]);
            // Every request whose text mentions the link table must send the supplier id as the
            // int 7.
            Assert.All(r.Where(q => q.Text.Contains("Supplier_Factory")), q => Assert.Equal(7, q["@SupplierID"]));
        }

        [Fact]
        public void MissingModelIsNullAndFailedOutputsThrow()
        {
            // The answer has columns but no rows, so GetFactoryModel returns null.
            Server.Query("from Factory where FactoryID=@FactoryID", Rows(FactoryColumns));
            Server.Procedure("ProcFactoryInsert", "@FactoryID varchar(50), @FactoryName nvarchar(100), @BackAddress nvarchar(200), @LinkMan nvarchar(20), @Phone varchar(20), @Result int output",
                new Answer { Outputs = { ["@Result"] = 2 } });

            var dal = new FactoryDal();
            Assert.Null(dal.GetFactoryModel(null));
            Assert.False(dal.AddFactory("F1", "一厂", "", "", ""));
            // The first request is GetFactoryModel(null), so a null id is sent as an empty string.
            Assert.Equal("", Server.Requests[0]["@FactoryID"]);
        }

        [Fact]
        public void SearchesBuildConditionsFromCriteria()
        {
            Server.Query("select * from Factory", Rows("FactoryID", Data.Row("F1")));
            Server.Query("select * from Factory where Status = 0", Rows(FactoryColumns,
                Data.Row("F1", "一厂", "z4", "z6", "010", Created, null, 0)));

            var dal = new FactoryDal();
            // SearchFactory reads the matched rows' FactoryID column and returns the ids.
            Assert.Equal("F1", dal.SearchFactory("F1", "一", "北", "z6", "01").First());
            // A name made of a single space counts as blank. With every criterion blank, no where
            // is appended and no parameters are sent.
            dal.SearchFactory("", " ", "", "", "");
            // When only the phone is given, the text keeps the spacing of the skipped clauses and
            // the remaining clause has no leading and.
            dal.SearchFactory("", "", "", "", "01");
            Assert.Equal("一厂", dal.SearchFactoryList("F1", "一", "北", "z6", "01").Single().FactoryName);
            // SearchFactoryList always filters on Status = 0 and joins the same criterion clauses
            // to it with and.
            Assert.Equal(Created, dal.SearchFactoryList("", "", "", "", "").Single().CreateTime);

            var r = Server.Requests;
            Assert.Equal("select * from Factory where  FactoryId=@FactoryId and FactoryName like '%' + @FactoryName + '%' and  BackAddress like '%' + @BackAddress + '%'"
                + " and  LinkMan like '%' + @LinkMan + '%' and  Phone like '%' + @Phone + '%'", r[0].Text);
            Assert.Equal("z6", r[0]["@LinkMan"]);
            Assert.Equal("select * from Factory", r[1].Text);
            Assert.Empty(r[1].Parameters);
            Assert.Equal("select * from Factory where   Phone like '%' + @Phone + '%'", r[2].Text);
            Assert.StartsWith("select * from Factory where Status = 0 and  FactoryId=@FactoryId and FactoryName like", r[3].Text);
            Assert.Equal("select * from Factory where Status = 0", r[4].Text);
        }

        [Fact]
        public void SearchListReturnsEmptyOnANullCreateTime()
        {
            // The second row has a null CreateTime, while the first row is complete.
            Server.Query("select * from Factory where Status = 0", Rows(FactoryColumns,
                Data.Row("F1", "一厂", "z4", "z6", "010", Created, null, 0), Data.Row("F2", "z3", "z1", "z2", "021", null, null, 0)));

            // That single null CreateTime empties the whole result, so the complete row is not
            // returned either.
            Assert.Empty(new FactoryDal().SearchFactoryList("", "", "", "", ""));
        }
    }
}
