/*
 * Exercises the addressee data access class. Insert and update pass the shared address fields,
 * delete and view take the addressee id, the list takes the user id, and a delivery info log entry
 * is written with an info type. Add and InsertDeliverInfoLog return the ids the procedures hand
 * back through output parameters. View and ListByUserID return open readers that the test
 * disposes. Requests are checked by position in call order.
 */
using System.Data.SqlClient;
using System.Linq;
using Selnotec.ERP.DAL.Customer;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Customer
{
    public class AddresseeTests : StandInTest
    {
        public AddresseeTests(StandInFixture fixture) : base(fixture)
        {
        }

        private const string Fields = "@Addressee nvarchar(50), @City nvarchar(50), @Province nvarchar(50), @Address nvarchar(200), @Postalcode varchar(10), @Phone varchar(50), @MobilePhone varchar(50), @Email varchar(100), @IM varchar(50), @Area nvarchar(50)";

        [Fact]
        public void SavesEditsDeletesLogsAndReadsAddressees()
        {
            Server.Procedure("ProcAddresseeInsert", "@UserID int, " + Fields + ", @AddresseeID int output", call => new Answer { Outputs = { ["@AddresseeID"] = 3001 } });
            Server.Procedure("ProcAddresseeUpdate", "@AddresseeID int, @UserID int, " + Fields, call => Answer.Affected(1));
            Server.Procedure("ProcAddresseeDelete", "@AddresseeID int", call => Answer.Affected(1));
            Server.Procedure("ProcDeliverInfoLogInsert", "@InfoID int, @InfoType varchar(2), @LogID int output", call => new Answer { Outputs = { ["@LogID"] = 77 } });
            Server.Procedure("ProcAddresseeView", "@AddresseeID int", call => Answer.Rows(Data.Table("AddresseeID,Addressee", Data.Row(3001, "张三"))));
            Server.Procedure("ProcAddresseeSelectByUserID", "@UserID int", call => Answer.Rows(Data.Table("AddresseeID,City", Data.Row(3001, "北京"), Data.Row(3002, "上海"))));

            Addressee dal = new Addressee();
            Assert.Equal(3001, dal.Add(1001, "张三", "北京", "北京", "朝阳路1号", "100000", "010-1", "138", "z@x.com", "qq1", "朝阳区"));
            dal.Edit(3001, 1001, "张三", "北京", "北京", "朝阳路2号", "100000", "010-1", "138", "z@x.com", "qq1", "朝阳区");
            dal.Delete(3001);
            // InsertDeliverInfoLog returns the @LogID output, which is 77 here.
            Assert.Equal(77, dal.InsertDeliverInfoLog(3001, "4"));
            using (SqlDataReader reader = dal.View(3001))
            {
                Assert.True(reader.Read());
                Assert.Equal("张三", reader["Addressee"]);
            }
            using (SqlDataReader reader = dal.ListByUserID(1001))
            {
                Assert.Equal(2, Enumerable.Range(0, 3).Count(i => reader.Read()));
            }

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(new object[] { 1001, "张三", "朝阳路1号", "qq1", "朝阳区" }, new[] { "@UserID", "@Addressee", "@Address", "@IM", "@Area" }.Select(n => requests[0][n]));
            Assert.Equal(new object[] { 3001, 1001, "朝阳路2号", "朝阳区" }, new[] { "@AddresseeID", "@UserID", "@Address", "@Area" }.Select(n => requests[1][n]));
            Assert.Equal(3001, requests[2]["@AddresseeID"]);
            Assert.Equal(new object[] { 3001, "4" }, new[] { "@InfoID", "@InfoType" }.Select(n => requests[3][n]));
            Assert.Equal(3001, requests[4]["@AddresseeID"]);
            Assert.Equal(1001, requests[5]["@UserID"]);
        }
    }
}
