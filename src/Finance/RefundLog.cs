/*
 * Writes and reads refund log entries via ProcRefundLogEdit and ProcRefundLogQuery. Three Add
 * variants share one named parameter builder and differ only in where they execute. The choices
 * are a new connection from connString, a caller's transaction (falling back to
 * DBConn.CurrentConnection), or the inherited CurrentConnection. QueryByRefundID returns the
 * procedure's log rows for one refund as a DataSet.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Model.Financy;

namespace Selnotec.ERP.DAL.Finance
{
    public class RefundLog : DalBase
    {
        public RefundLog() { }

        public void Add(Selnotec.ERP.Model.Financy.RefundLog modelRefundLog)
        {
            procName = "ProcRefundLogEdit";
            SqlParameter[] prams = GetRefundLogParms(modelRefundLog);
            // Runs on a connection opened from connString, so it does not join a transaction the
            // caller holds on another connection.
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, procName, prams);
        }

        /// <summary>
        /// 增加退款日志
        /// </summary>
        /// <param name="modelRefundLog"></param>
        public void Add(Selnotec.ERP.Model.Financy.RefundLog modelRefundLog, SqlTransaction tran)
        {
            procName = "ProcRefundLogEdit";
            SqlParameter[] prams = GetRefundLogParms(modelRefundLog);
            // Passing the transaction makes the entry commit or roll back together with the
            // caller's other statements.
            if (tran != null)
            {
                SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, procName, prams);
            }
            else
            {
                SqlHelper.ExecuteNonQuery(DBConn.CurrentConnection, CommandType.StoredProcedure, procName, prams);
            }
        }

        /// <summary>
        /// 增加退款日志
        /// </summary>
        /// <param name="modelRefundLog"></param>
        public void AddWithoutUnitWork(Selnotec.ERP.Model.Financy.RefundLog modelRefundLog)
        {
            procName = "ProcRefundLogEdit";
            SqlParameter[] prams = GetRefundLogParms(modelRefundLog);
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, procName, prams);
        }

        /// <summary>
        /// 获取参数对象
        /// </summary>
        /// <param name="modelRefundLog"></param>
        /// <returns></returns>
        private SqlParameter[] GetRefundLogParms(Selnotec.ERP.Model.Financy.RefundLog modelRefundLog)
        {
            // Built by name rather than from SqlHelperParameterCache, so the order of these four
            // entries does not matter, but each name must match a parameter of the procedure.
            SqlParameter[] prams ={
			    new SqlParameter("@RefundID",modelRefundLog.RefundID),
				new SqlParameter("@Operater",modelRefundLog.Operater),
                new SqlParameter("@IP",modelRefundLog.IP),
				new SqlParameter("@LogTxt",modelRefundLog.LogTxt)
			};
            return prams;
        }


        public DataSet QueryByRefundID(int RefundID)
        {
            procName = "ProcRefundLogQuery";
            SqlParameter[] prams = SqlHelperParameterCache.GetSpParameterSet(connString, procName);
            prams[0].Value = RefundID;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, procName, prams);
        }
    }
}
