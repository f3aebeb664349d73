/*
 * Writes pre-refund log entries through ProcPreRefundLogEdit, either inside a caller's transaction
 * or on a shared connection. Both public methods build a fresh named parameter array from the
 * model. They differ only in which connection or transaction they execute on.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Model.Financy;
using Selnotec.ERP.Common;
namespace Selnotec.ERP.DAL.Finance
{
    public class PreRefundLog : DalBase
    {
        /// <summary>
        /// 增加预退款日志
        /// </summary>
        /// <param name="modelRefundLog"></param>
        public void Add(Selnotec.ERP.Model.Financy.RefundLog modelRefundLog, SqlTransaction tran)
        {
            procName = "ProcPreRefundLogEdit";
            SqlParameter[] prams = GetRefundLogParms(modelRefundLog);
            // Passing the transaction makes the log entry commit or roll back together with the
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
        /// 增加预退款日志
        /// </summary>
        /// <param name="modelRefundLog"></param>
        public void AddWithoutUnitWork(Selnotec.ERP.Model.Financy.RefundLog modelRefundLog)
        {
            procName = "ProcPreRefundLogEdit";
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
            // Parameters are matched by name, not position. A new array is built on each call
            // because a SqlParameter can belong to only one command's collection at a time.
            SqlParameter[] prams ={
			    new SqlParameter("@RefundID",modelRefundLog.RefundID),
				new SqlParameter("@Operater",modelRefundLog.Operater),
                new SqlParameter("@IP",modelRefundLog.IP),
				new SqlParameter("@LogTxt",modelRefundLog.LogTxt)
			};
            return prams;
        }

    }
}
