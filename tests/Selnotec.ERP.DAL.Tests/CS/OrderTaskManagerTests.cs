/*
 * Checks the department contact class: listing departments with their contact, assigning a contact
 * through a single batch, and reading a department's contact back. On the write and lookup paths,
 * nulls become empty strings.
 */
using System;
using System.Linq;
using Selnotec.ERP.DAL.CS;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.CS
{
    public class OrderTaskManagerTests : StandInTest
    {
        public OrderTaskManagerTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void DepartmentContactsAreListedAssignedAndLookedUp()
        {
            Server.Query("select DeptName 部门,EmployeeName 接口人 from Dept d", call => Answer.Rows(Data.Table("部门,接口人", Data.Row("客服部", "张三"), Data.Row("物流部", null))));
            Server.Query("if not exists(select 0 from OrderTaskManager where DeptNO=@deptNO)", call => Answer.Affected(1));
            // Only department D01 has a contact. Any other value, including the empty string sent
            // for a null department, gets no row.
            Server.Query("select EmployeeNO from OrderTaskManager where DeptNO=@deptNO", call => "D01".Equals(call["@deptNO"]) ? Answer.Scalar("E001") : Answer.Empty);
            var dal = new OrderTaskManager();

            var list = dal.ListAll();
            dal.EditDeptManager("D01", null);

            // The list keeps a missing contact as DBNull.Value. Only the single lookup turns it
            // into an empty string.
            Assert.Equal(new object[] { "张三", DBNull.Value }, list.Rows.Cast<System.Data.DataRow>().Select(r => r["接口人"]));
            Assert.Equal(new[] { "E001", "" }, new[] { dal.GetDeptManager("D01"), dal.GetDeptManager(null) });
            Request edit = Server.Requests[1];
            // The edit is one batch that declares its own variables from parameters and runs an
            // if-not-exists check on the department.
            Assert.StartsWith("declare @deptNO varchar(20),@employeeNO varchar(20) set @deptNO=@deptNOValue", edit.Text);
            // A null employee number is sent as an empty string.
            Assert.Equal(new object[] { "D01", "" }, edit.Parameters.Select(p => p.Value));
            Assert.Equal("", Server.Requests[3]["@deptNO"]);
        }
    }
}
