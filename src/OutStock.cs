/*
 * Wraps the outbound-stock stored procedures. Each method stores a procedure name in the inherited
 * sp_name field, fills that procedure's parameters by position, runs it, and returns its output
 * parameters or result set. Most methods get their parameter arrays from SqlHelperParameterCache,
 * which looks up a procedure's parameters once per connection string and procedure name. Because
 * values are assigned by index, each index must match the procedure's declared parameter order.
 * Output values can only be read after the call returns, because the procedure writes them during
 * execution.
 */
using System;
using Microsoft.ApplicationBlocks.Data;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL
{
    public class OutStock : DalBase
    {
        /// <summary>
        /// 创建出库单
        /// </summary>
        /// <returns>出库单号</returns>
        public string Add(string pHousecode, byte pOutType, int pExpressCompanyID,int pExpressStationID, string pInputMan) { 
            sp_name = "ProcOutStockInsert2";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sp_name);
            // Indexes 0–4 are inputs. Index 5 is the output that receives the new outbound
            // document code.
            parameters[0].Value = pHousecode;
            parameters[1].Value = pOutType;
            parameters[2].Value = pExpressCompanyID;
            parameters[3].Value = pExpressStationID;
            parameters[4].Value = pInputMan;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sp_name, parameters);
            // The code can only be read once ExecuteNonQuery has returned.
            return parameters[5].Value.ToString();
        }

        /// <summary>
        /// 作废出库单
        /// </summary>
        /// <param name="pOutStockCode">出库单号</param>
        public void Cancel(string pOutStockCode) { 
            sp_name="ProcOutStockCancel";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sp_name);
            parameters[0].Value = pOutStockCode;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sp_name, parameters);        
        }

        public DataSet SearchOutStock(string condition)
        {
            sp_name = "ProcOutStockSearch";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sp_name);
            parameters[0].Value = condition;
            
            // Parameters are discovered through connString, but the query runs on
            // readOnlyConnString. Both databases must therefore expose the same procedure
            // signature.
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, sp_name, parameters);
        }
        /// <summary>
        /// 分页查询出库单
        /// </summary>
        /// <param name="condition">Sql参数</param>
        /// <returns>DataSet</returns>
        public DataSet SearchByPage(string condition,int pageSize,int pageNo,out int records,out int pages) {
            sp_name = "[ProcOutStockSearchEx]";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sp_name);
            parameters[0].Value = condition;
            parameters[1].Value = pageSize;
            parameters[2].Value = pageNo;
            DataSet ds=SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sp_name, parameters);
            // records and pages are output parameters the procedure fills alongside the dataset.
            // Convert.ToInt32 throws if either one comes back as DBNull.
            records = Convert.ToInt32(parameters[3].Value);
            pages = Convert.ToInt32(parameters[4].Value);
            return ds;
        }
        /// <summary>
        /// 统计订单数和商品数
        /// </summary>
        public void StatOrdersAndProducts(string houseCode,DateTime beginTime,DateTime endTime,out int orders,out int products) {
            sp_name = "ProcOutStockStatOrdersAndProducts";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sp_name);
            parameters[0].Value = houseCode;
            parameters[1].Value = beginTime;
            parameters[2].Value = endTime;
            // The call returns no result set. The counts for this house and time range arrive only
            // through output indexes 3 and 4.
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sp_name, parameters);
            orders =Convert.ToInt32( parameters[3].Value);
            products = Convert.ToInt32(parameters[4].Value);
        }

        /// <summary>
        /// 获取拣货单
        /// </summary>
        public string GetBatchPickCode(string houseCode)
        {
            sp_name = "ProcBatchPickCodeGet";
            // Unlike the other methods, these parameters are built by hand, so their names must
            // match the procedure's own. The 50-character size limits how much of the pick code
            // can be read back.
            SqlParameter p3 = new SqlParameter("@batchPickCode", SqlDbType.NVarChar, 50);
            p3.Direction = ParameterDirection.InputOutput;
            SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@housecode", houseCode), p3 };
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, sp_name, parameters);
            return p3.Value.ToString();
        }
    }
}
