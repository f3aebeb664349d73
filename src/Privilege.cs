/*
 * Stores per-employee data privileges as rows of EmployeeDataPrivilege keyed by employee number,
 * privilege id and type, one row per granted data value. GetPrivilegeData reads those values back
 * as strings, and SaveEmployeePrivilegeData replaces the whole set for one key by deleting it and
 * reinserting each value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.Common;
using Selnotec.ERP.Model;

namespace Selnotec.ERP.DAL
{
    /// <summary>
    /// 这个类的功能包括：
    /// 1、根据权限规则，权限类型等信息获取响应数据
    /// 2、为用户保存权限规则及权限类型信息
    /// </summary>
    public class Privilege : DalBase
    {
        /// <summary>
        /// 获取某个员工的某一数据权限的授权信息
        /// 每行是一条授权信息
        /// </summary>
        /// <param name="employeeNo"></param>
        /// <param name="privId"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public IList<string> GetPrivilegeData(string employeeNo, string privId, int type)
        {
           
            // Stays empty when no rows match, so callers get an empty list rather than null.
            IList<string> Re = new List<string>();

            sql =
            " SELECT Data FROM dbo.EmployeeDataPrivilege" +
            " where EmployeeNo=@EmployeeNo and PrivID=@PrivID and Type=@Type";
            // The int type is sent in its string form, the same way SaveEmployeePrivilegeData
            // writes it.
            DataTable dt = SqlHelper.ExecuteDataset(connString, CommandType.Text, sql,
                CreateParameter("@EmployeeNo", employeeNo),
                CreateParameter("@PrivID", privId),
                CreateParameter("@Type", type.ToString())).Tables[0];
            foreach (DataRow row in dt.Rows)
            {
                Re.Add(row["Data"].ToString());
            }
            return Re;
        }

        /// <summary>
        /// 保存员工的数据授权信息
        /// 这里理由员工采用的加角色的授权方式
        /// 所以一但授权就会覆盖以前的所有角色信息
        /// </summary>
        /// <param name="employeeNo"></param>
        /// <param name="privId"></param>
        /// <param name="type"></param>
        /// <param name="privList"></param>
        public void SaveEmployeePrivilegeData(string employeeNo, string privId, int type, IList<string> privList)
        {
            // Deleting first makes the save a full replacement: values absent from privList are
            // removed, and an empty list clears the key entirely.
            sql =
             "delete from EmployeeDataPrivilege" +
             " where EmployeeNo=@EmployeeNo and PrivID=@PrivID and type=@Type";
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sql,
                CreateParameter("@EmployeeNo", employeeNo),
                CreateParameter("@PrivID", privId),
                CreateParameter("@Type", type.ToString()));
            // Each value becomes its own row, inserted by a separate call on connString in list
            // order.
            foreach (string item in privList)
            {
                sql =
                "insert into EmployeeDataPrivilege(EmployeeNo,PrivId,Data,Type)" +
                "values(@EmployeeNo,@PrivId,@Data,@Type)";
                SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sql,
                    CreateParameter("@EmployeeNo", employeeNo),
                    CreateParameter("@PrivId", privId),
                    CreateParameter("@Data", item),
                    CreateParameter("@Type", type.ToString()));
            }
        }

        private static SqlParameter CreateParameter(string name, object value)
        {
            // Nulls become empty strings, so a null employee number matches rows whose EmployeeNo
            // is empty instead of matching none.
            return new SqlParameter(name, value ?? string.Empty);
        }

    }
}
