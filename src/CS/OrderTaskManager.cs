/*
 * Reads and maintains the link between each department and the employee recorded for it in
 * OrderTaskManager, using inline SQL run through SqlHelper.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.CS
{
    /// <summary>
    /// 资源接口人负责的资源
    /// </summary>
    public class OrderTaskManager : DalBase
    {
        public DataTable ListAll()
        {
            // Starts from Dept with left joins, so every department is listed and one without a
            // link shows a NULL employee name.
            sql = @"select DeptName 部门,EmployeeName 接口人 from Dept d left outer join OrderTaskManager m on d.DeptNO=m.DeptNO left outer join 
Employee e on m.EmployeeNO=e.EmployeeNO";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql).Tables[0];
        }

        /// <summary>
        /// 分配部门组员
        /// </summary>
        /// <param name="deptNO"></param>
        /// <param name="employeeNO"></param>
        public void EditDeptManager(string deptNO, string employeeNO)
        {
            // Both values are copied into local T-SQL variables, which the existence check and
            // both branches below then read.
            sql = @"declare @deptNO varchar(20),@employeeNO varchar(20) set @deptNO=@deptNOValue set @employeeNO=@employeeNOValue ";

            // This is an upsert keyed on DeptNO: a department with no row gets one inserted, and
            // otherwise its employee is replaced, so a second call for the same department updates
            // instead of adding a row.
            sql += @"if not exists(select 0 from OrderTaskManager where DeptNO=@deptNO)  
            insert into OrderTaskManager(DeptNO,EmployeeNO) values(@deptNO,@employeeNO)  
 else update OrderTaskManager set employeeNO=@employeeNO where DeptNO=@deptNO ";
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sql,
                new SqlParameter("@deptNOValue", deptNO ?? string.Empty),
                new SqlParameter("@employeeNOValue", employeeNO ?? string.Empty));
        }

        /// <summary>
        /// 返回部门接口人
        /// </summary>
        /// <param name="deptNO"></param>
        /// <returns></returns>
        public string GetDeptManager(string deptNO)
        {
            sql = "select EmployeeNO from OrderTaskManager where DeptNO=@deptNO";
            object result = SqlHelper.ExecuteScalar(connString, CommandType.Text, sql, new SqlParameter("@deptNO", deptNO ?? string.Empty));
            // ExecuteScalar yields null when the department has no row, and that becomes an empty
            // string; a NULL EmployeeNO comes back as DBNull, whose ToString is also empty.
            return result == null ? "" : result.ToString();
        }
    }
}
