/*
 * Tests the privilege data class. Saving an employee's data grants sends one delete for the
 * employee, privilege and type, followed by one insert per data item. Reading returns the Data
 * column as a list of strings.
 */
using System.Collections.Generic;
using System.Linq;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests
{
    public class PrivilegeTests : StandInTest
    {
        public PrivilegeTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void SavingReplacesTheGrantRowByRowAndReadingListsItsData()
        {
            Server.Query("delete from EmployeeDataPrivilege", call => Answer.Affected(3));
            Server.Query("insert into EmployeeDataPrivilege", call => Answer.Affected(1));
            Server.Query("SELECT Data FROM dbo.EmployeeDataPrivilege", call => Answer.Rows(Data.Table("Data", Data.Row("BJ01"), Data.Row("SH02"))));

            Privilege privilege = new Privilege();
            privilege.SaveEmployeePrivilegeData("E001", "House", 2, new List<string> { "BJ01", "SH02" });
            IList<string> data = privilege.GetPrivilegeData("E001", "House", 2);

            Assert.Equal(new[] { "BJ01", "SH02" }, data);
            Request[] requests = Server.Requests.ToArray();
            Assert.StartsWith("delete", requests[0].Text);
            // The type 2 is sent as the text "2", not as an int.
            Assert.Equal(new object[] { "E001", "House", "2" }, new[] { "@EmployeeNo", "@PrivID", "@Type" }.Select(n => requests[0][n]));
            // The inserts follow the delete in list order, one per item.
            Assert.Equal(new object[] { "BJ01", "SH02" }, requests.Skip(1).Take(2).Select(r => r["@Data"]));
            // Request 3 is the read, after one delete and two inserts.
            Assert.Equal("E001", requests[3]["@EmployeeNo"]);
        }

        [Fact]
        public void AnEmployeeWithoutGrantsGetsAnEmptyListAndNullArgumentsAreSentAsEmptyText()
        {
            // The table has the Data column but no rows.
            Server.Query("SELECT Data FROM dbo.EmployeeDataPrivilege", call => Answer.Rows(Data.Table("Data")));

            Assert.Empty(new Privilege().GetPrivilegeData(null, "House", 1));
            Assert.Equal("", Server.Requests[0]["@EmployeeNo"]);
        }
    }
}
