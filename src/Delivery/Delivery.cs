/*
 * Wraps stored procedures that list, add, update and check delivery companies. Three methods let
 * the parameter cache discover each procedure's parameters and fill them by index, while the
 * insert builds its two parameters by hand with fixed types and sizes. Results come back either as
 * a DataSet or as an integer read from a parameter after execution.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Delivery
{
    public class Delivery:DalBase
    {

        public DataSet GetDeliveryDataSet(string strSqlCondition)
        {
            strSql = "ProcDeliveryCompanySelect";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, strSql);
            // The caller's condition text is passed as the procedure's first parameter; how it
            // filters is decided by the procedure.
            parms[0].Value = strSqlCondition;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, strSql, parms);
        }
        
        

        public void InsertDeliveryCompany(string strDeliveryCompanyName, string strCreateBy)
        {
            strSql = "ProcDeliveryCompanyInsert";
            // Parameters are declared by name here rather than taken from the cache, so these
            // names must match the procedure's.
            SqlParameter[] callParam = new SqlParameter[] { 
                    new SqlParameter("@DeliveryCompanyName",SqlDbType.NVarChar,50), 
                    new SqlParameter("@CreateBy",SqlDbType.NVarChar,20)
                };
            callParam[0].Value = strDeliveryCompanyName;
            callParam[1].Value = strCreateBy;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strSql, callParam);
        }

        //修改快递公司
        public void UpdateDeliveryCompany(int strDeliveryCompanyId,string strUpdateBy)
        {
            strSql = "ProcDeliveryCompanyUpdate";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, strSql);
            parms[0].Value = strDeliveryCompanyId;
            parms[1].Value = strUpdateBy;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strSql, parms);
        }

        //检查快递公司是否使用
        public int CheckDeliveryUsed(int iDeliveryId)
        {
            strSql = "ProcDeliveryIdCheck";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, strSql);
            parms[0].Value = iDeliveryId;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strSql, parms);
            // Index 1 holds the value written back by the procedure; it is parsed from its text
            // form into the returned integer.
            return int.Parse(parms[1].Value.ToString());
        }
    }
}
