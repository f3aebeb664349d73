/*
 * Stores and reads the storehouse code assigned to an area, each through a stored procedure whose
 * parameter array is fetched by procedure name and filled by position.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Common.Data;
using DBHelper = Microsoft.ApplicationBlocks.Data.SqlHelper;
using DBHelperParameterCache = Microsoft.ApplicationBlocks.Data.SqlHelperParameterCache;

namespace Selnotec.ERP.DAL
{
    public class AreaStorehouse : DalBase
    {
        public void Edit(string pAreaID, string pHouseCode)
        {
            sql = "ProcAreaStorehouseInsert";
            // Indexes follow the procedure's declared parameter order: 0 is the area and 1 is the
            // house code.
            SqlParameter[] parms = DBHelperParameterCache.GetSpParameterSet(connString, sql);
            parms[0].Value = pAreaID;
            parms[1].Value = pHouseCode;
            DBHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, parms);
        }

        public string GetStorehouse(string pAreaID)
        {
            sql = "ProcAreaStorehouseGetHousecode";
            SqlParameter[] parms = DBHelperParameterCache.GetSpParameterSet(connString, sql);
            parms[0].Value = pAreaID;
            DBHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, parms);
            // Index 1 is read back after execution, and a database null becomes an empty string.
            return parms[1].Value != DBNull.Value ? parms[1].Value.ToString() : "";
        }
    }
}
