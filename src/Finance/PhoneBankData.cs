/*
 * Calls the phone-bank refund procedures: a flag check, a pending-item query, an update, a batch
 * query and a paged search. Each method sets procName and fills the cached parameter set by
 * position with its arguments. It then either executes and reads output values, or returns the
 * procedure's DataSet. Output parameters sit after the inputs and are read only once the call has
 * finished.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

using Selnotec.ERP.Model.Financy;



namespace Selnotec.ERP.DAL.Finance
{
    public class PhoneBankData : DalBase
    {
        /// <summary>
        /// 查询是否有待处理退款单需要审核
        /// </summary> 
        public Boolean PhoneBankQueryByOrder(int index, long formCode)
        {
            procName = "ProcPhoneBankQueryByOrder";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, procName);
            parms[0].Value = index;
            parms[1].Value = formCode;

            // The row count is ignored; the result is the bool output at index 2, and
            // Convert.ToBoolean throws if the procedure leaves it DBNull.
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, procName, parms);
            return Convert.ToBoolean(parms[2].Value);
        }

        /// <summary>
        /// 查询待处理退款单
        /// </summary> 
        public DataSet PhoneBankQueryByFinance(int iIndex, string type)
        {
            procName = "ProcPhoneBankQueryByFinance";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, procName);
            parms[0].Value = iIndex;
            parms[1].Value = type;

            // ExecuteDataset loads every result set into memory before returning, so the DataSet
            // stays usable after the connection is gone.
            DataSet dsRes = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, procName, parms);

            return dsRes;
        }

        /// <summary>
        /// 处理退款单
        /// </summary> 
        public Boolean PhoneBankUpdate(int index, int creditID, string oper, string ip, string failureReason)
        {
            procName = "ProcPhoneBankEdit";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, procName);
            parms[0].Value = index;
            parms[1].Value = creditID;
            parms[2].Value = oper;
            parms[3].Value = ip;
            parms[4].Value = failureReason;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, procName, parms);
            // Success is reported through the output at index 5, not through an exception or the
            // affected-row count.
            return Convert.ToBoolean(parms[5].Value);           
        }

        /// <summary>
        /// 查询退款批次
        /// </summary> 
        public DataSet PhoneBankIOQuery(int index, long formCode)
        {
            procName = "ProcPhoneBankIOQuery";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, procName);
            parms[0].Value = index;
            parms[1].Value = formCode;

            DataSet dsRes = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, procName, parms);
            return dsRes;
        }

        /// <summary>
        /// 分页查询退款数据
        /// </summary> 
        public DataSet PagingByCondition(int iIndex, string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            procName = "ProcPhoneBankByCondition";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, procName);
            parms[0].Value = iIndex;
            parms[1].Value = condition;
            parms[2].Value = pageSize;
            parms[3].Value = pageNo;

            DataSet dsRes = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, procName, parms);
            // The total record and page counts come back as outputs at indexes 4 and 5; they are
            // assigned after ExecuteDataset because the values exist only once the command has
            // run.
            records = Convert.ToInt32(parms[4].Value);
            pages = Convert.ToInt32(parms[5].Value);
            return dsRes;
        }
    }
}
