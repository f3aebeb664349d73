using System.Data.SqlClient;
using System.Linq;
using Selnotec.ERP.DAL.Order.AfterSales;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order.AfterSales
{
    public class PhoneLogTypeTests : StandInTest
    {
        public PhoneLogTypeTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void CategoriesAreAddedChangedReadAndDeletedThroughTheirProcedures()
        {
            // The insert returns 15 through its output parameter, and Add must hand that value
            // back as its result.
            Server.Procedure("ProcPhoneLogTypeInsert", "@TypeName nvarchar(50), @Desp nvarchar(500), @ParentID int, @TypeID int output", call => new Answer { Outputs = { ["@TypeID"] = 15 } });
            Server.Procedure("ProcPhoneLogTypeUpdate", "@TypeID int, @TypeName nvarchar(50), @IsExpire bit", call => Answer.Affected(1));
            Server.Procedure("ProcPhoneLogTypeUpdateDesp", "@TypeID int, @Desp nvarchar(500)", call => Answer.Affected(1));
            // The answer is built from the id received, so "说明" + 15 gives "说明15". This shows that
            // GetDesp passes its argument through unchanged.
            Server.Procedure("ProcPhoneLogTypeGetDesp", "@TypeID int", call => Answer.Scalar("说明" + call["@TypeID"]));
            Server.Procedure("ProcPhoneLogTypeDelete", "@TypeID int, @Result bit output", call => new Answer { Outputs = { ["@Result"] = true } });
            Server.Procedure("ProcPhoneLogTypeSelectAll", "", call => Answer.Rows(Data.Table("TypeID,TypeName", Data.Row(15, "退货"), Data.Row(16, "换货"))));
            // This answer is keyed on a piece of the SQL text and not on a procedure name, so
            // ListValid is expected to send plain SQL.
            Server.Query("FROM PhoneLogType where IsExpire=0", call => Answer.Rows(Data.Table("TypeID,TypeName,ParentID", Data.Row(15, "退货", 0))));
            Server.Procedure("ProcPhoneLogTypeRename", "@TypeID int, @TypeName nvarchar(50)", call => Answer.Affected(1));
            Server.Procedure("ProcPhoneLogTypeSelectByTypeName", "@TypeName nvarchar(50)", call => Data.One("TypeID", 16));
            Server.Procedure("ProcPhoneLogTypeView", "@TypeID int", call => Answer.Rows(Data.Table("TypeID,TypeName", Data.Row(15, "退货"))));
            Server.Procedure("ProcPhoneLogTypeUpdateParentID", "@TypeID int, @ParentID int", call => Answer.Affected(1));

            PhoneLogType type = new PhoneLogType();
            Assert.Equal(15, type.Add("退货", "退货问题", 0));
            type.Edit(15, "退货类", true);
            type.EditDesp(15, "新说明");
            Assert.Equal("说明15", type.GetDesp(15));
            Assert.True(type.Del(16));
            Assert.Equal(2, type.ListAll().Tables[0].Rows.Count);
            // ParentID comes back as the int 0 and not as a string, so the comparison with 0
            // holds.
            Assert.Equal(0, type.ListValid().Tables[0].Rows[0]["ParentID"]);
            type.Rename(15, "退款");
            Assert.Equal(16, type.Search("换").Tables[0].Rows[0]["TypeID"]);
            using (SqlDataReader reader = type.View(15))
            {
                Assert.True(reader.Read());
                Assert.Equal("退货", reader["TypeName"]);
            }
            type.UpdateParent(16, 15);

            // Requests are recorded in call order: 0 Add, 1 Edit, 2 EditDesp, 3 GetDesp, 4 Del, 5
            // ListAll, 6 ListValid, 7 Rename, 8 Search, 9 View, 10 UpdateParent. Adding or moving
            // a call shifts every index after it.
            Request[] r = Server.Requests.ToArray();
            // Add's values are read by name because the output @TypeID is also in its parameter
            // list.
            Assert.Equal(new object[] { "退货", "退货问题", 0 }, new[] { "@TypeName", "@Desp", "@ParentID" }.Select(n => r[0][n]));
            // These values are compared by position, so Edit must add @TypeID, @TypeName and
            // @IsExpire in that order.
            Assert.Equal(new object[] { 15, "退货类", true }, r[1].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { 15, "新说明" }, r[2].Parameters.Select(p => p.Value));
            Assert.Equal(16, r[4]["@TypeID"]);
            Assert.Equal(new object[] { 15, "退款" }, r[7].Parameters.Select(p => p.Value));
            // The search word is sent as @TypeName exactly as given, with nothing added to it.
            Assert.Equal("换", r[8]["@TypeName"]);
            Assert.Equal(new object[] { 16, 15 }, r[10].Parameters.Select(p => p.Value));
        }
    }
}
